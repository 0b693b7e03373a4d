// Stand-in for UnityEngine.AnimationCurve and Keyframe: keys evaluated by cubic Hermite interpolation.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Keyframe
	{
		[SerializeField]
		private float _time;
		[SerializeField]
		private float _value;
		[SerializeField]
		private float _inTangent;
		[SerializeField]
		private float _outTangent;

		public float time { get { return _time; } set { _time = value; } }
		public float value { get { return _value; } set { _value = value; } }
		public float inTangent { get { return _inTangent; } set { _inTangent = value; } }
		public float outTangent { get { return _outTangent; } set { _outTangent = value; } }
	}

	[Serializable]
	public class AnimationCurve
	{
		[SerializeField]
		private Keyframe[] _keys;

		public AnimationCurve()
		{
			_keys = new Keyframe[0];
		}

		/// <summary>
		/// Values outside the keys are always held at the first or last key here; Unity follows the
		/// curve's preWrapMode and postWrapMode, which can also loop or ping-pong.
		/// </summary>
		public float Evaluate(float time)
		{
			if (_keys.Length == 0)
			{
				return 0f;
			}
			if (time <= _keys[0].time)
			{
				return _keys[0].value;
			}
			Keyframe last = _keys[_keys.Length - 1];
			if (time >= last.time)
			{
				return last.value;
			}
			int i = 1;
			while (_keys[i].time < time)
			{
				i++;
			}
			Keyframe k0 = _keys[i - 1];
			Keyframe k1 = _keys[i];
			float dt = k1.time - k0.time;
			if (dt <= 0f)
			{
				return k1.value;
			}
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
			{
				return k0.value;
			}
			float s = (time - k0.time) / dt;
			float s2 = s * s;
			float s3 = s2 * s;
			float h00 = 2f * s3 - 3f * s2 + 1f;
			float h10 = s3 - 2f * s2 + s;
			float h01 = -2f * s3 + 3f * s2;
			float h11 = s3 - s2;
			return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
		}
	}
}
