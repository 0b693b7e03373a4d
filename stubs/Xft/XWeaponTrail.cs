// Stands in for Xft's XWeaponTrail: a weapon trail that is switched on, faded out or off; here it keeps that state.
using UnityEngine;

namespace Xft
{
	public class XWeaponTrail : MonoBehaviour
	{
		private bool _activated;
		private bool _fading;
		private float _fadeTime;
		private float _fadeElapsed;

		/// <summary>
		/// Forgets the trail drawn so far.
		/// </summary>
		public void Init()
		{
			_fading = false;
			_fadeElapsed = 0f;
		}

		public void Activate()
		{
			Init();
			_activated = true;
		}

		public void Deactivate()
		{
			_activated = false;
			_fading = false;
		}

		/// <summary>
		/// Fades the trail out over fadeTime seconds, then switches it off.
		/// </summary>
		public void StopSmoothly(float fadeTime)
		{
			_fading = true;
			_fadeTime = fadeTime;
			_fadeElapsed = 0f;
		}

		private void Update()
		{
			if (!_activated || !_fading)
			{
				return;
			}
			_fadeElapsed += Time.deltaTime;
			if (_fadeElapsed >= _fadeTime)
			{
				Deactivate();
			}
		}
	}
}
