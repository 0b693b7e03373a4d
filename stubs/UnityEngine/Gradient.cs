// Stand-in for UnityEngine.Gradient and its keys: colour and alpha keys blended linearly.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct GradientColorKey
	{
		public Color color;
		public float time;

		public GradientColorKey(Color col, float time)
		{
			color = col;
			this.time = time;
		}
	}

	[Serializable]
	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;

		public GradientAlphaKey(float alpha, float time)
		{
			this.alpha = alpha;
			this.time = time;
		}
	}

	[Serializable]
	public class Gradient
	{
		[SerializeField]
		private GradientColorKey[] _colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		[SerializeField]
		private GradientAlphaKey[] _alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		public GradientColorKey[] colorKeys
		{
			get { return (GradientColorKey[])_colorKeys.Clone(); }
			set
			{
				_colorKeys = (GradientColorKey[])value.Clone();
				Array.Sort(_colorKeys, (a, b) => a.time.CompareTo(b.time));
			}
		}

		public GradientAlphaKey[] alphaKeys
		{
			get { return (GradientAlphaKey[])_alphaKeys.Clone(); }
			set
			{
				_alphaKeys = (GradientAlphaKey[])value.Clone();
				Array.Sort(_alphaKeys, (a, b) => a.time.CompareTo(b.time));
			}
		}

		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
		{
			this.colorKeys = colorKeys;
			this.alphaKeys = alphaKeys;
		}

		/// <summary>
		/// Keys are always blended linearly here. Unity's Gradient also has a mode property that
		/// can switch to Fixed, which holds each key's value up to the next key.
		/// </summary>
		public Color Evaluate(float time)
		{
			Color c = Color.white;
			int n = _colorKeys.Length;
			if (n > 0)
			{
				if (time <= _colorKeys[0].time)
				{
					c = _colorKeys[0].color;
				}
				else if (time >= _colorKeys[n - 1].time)
				{
					c = _colorKeys[n - 1].color;
				}
				else
				{
					int i = 1;
					while (_colorKeys[i].time < time)
					{
						i++;
					}
					GradientColorKey k0 = _colorKeys[i - 1];
					GradientColorKey k1 = _colorKeys[i];
					c = Color.Lerp(k0.color, k1.color, (time - k0.time) / (k1.time - k0.time));
				}
			}
			c.a = 1f;
			int m = _alphaKeys.Length;
			if (m > 0)
			{
				if (time <= _alphaKeys[0].time)
				{
					c.a = _alphaKeys[0].alpha;
				}
				else if (time >= _alphaKeys[m - 1].time)
				{
					c.a = _alphaKeys[m - 1].alpha;
				}
				else
				{
					int i = 1;
					while (_alphaKeys[i].time < time)
					{
						i++;
					}
					GradientAlphaKey k0 = _alphaKeys[i - 1];
					GradientAlphaKey k1 = _alphaKeys[i];
					c.a = Mathf.Lerp(k0.alpha, k1.alpha, (time - k0.time) / (k1.time - k0.time));
				}
			}
			return c;
		}
	}
}
