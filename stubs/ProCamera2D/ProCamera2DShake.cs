// Stands in for ProCamera2D's ProCamera2DShake: camera shakes that offset the camera's transform while they run.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
	[Serializable]
	public class ShakePreset
	{
		public Vector2 Strength = new Vector2(10f, 10f);
		public float Duration = 0.5f;
		public int Vibrato = 10;
		public float Smoothness = 0.1f;
		public float InitialAngle = -1f;
		public Vector3 Rotation;
		public float IgnoreTimeScaleThreshold = 0.01f;
	}

	public class ProCamera2DShake : MonoBehaviour
	{
		private class ActiveShake
		{
			public float Duration;
			public float Elapsed;
			public Vector2 Strength;
			public int Vibrato;
			public float Smoothness;
			public float Angle;
			public Vector3 Rotation;
			public float IgnoreTimeScaleThreshold;
		}

		private static ProCamera2DShake _instance;

		/// <summary>
		/// The shake on the scene's camera, found on first use.
		/// </summary>
		public static ProCamera2DShake Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = FindObjectOfType<ProCamera2DShake>();
				}
				return _instance;
			}
		}

		public List<ShakePreset> ShakePresets = new List<ShakePreset>();

		private readonly List<ActiveShake> _shakes = new List<ActiveShake>();
		// What the shakes added to the transform last frame, taken off again before the next offset goes on.
		private Vector3 _appliedOffset;
		private Vector3 _appliedRotation;

		private void Awake()
		{
			_instance = this;
		}

		/// <summary>
		/// Strength is the largest offset on each axis; the camera swings vibrato times over the duration, dying away.
		/// A negative initial angle picks a random start direction.
		/// </summary>
		public void Shake(float duration, Vector2 strength, int vibrato = 10, float smoothness = 0.1f, float initialAngle = -1f, Vector3 rotation = default(Vector3), float ignoreTimeScaleThreshold = 0.01f)
		{
			if (duration <= 0f)
			{
				return;
			}
			_shakes.Add(new ActiveShake
			{
				Duration = duration,
				Strength = strength,
				Vibrato = Mathf.Max(1, vibrato),
				Smoothness = smoothness,
				Angle = initialAngle < 0f ? UnityEngine.Random.Range(0f, 360f) : initialAngle,
				Rotation = rotation,
				IgnoreTimeScaleThreshold = ignoreTimeScaleThreshold
			});
		}

		public void ShakeUsingPreset(int presetIndex)
		{
			if (presetIndex < 0 || presetIndex >= ShakePresets.Count)
			{
				Debug.LogWarning("ProCamera2DShake: no shake preset " + presetIndex);
				return;
			}
			ShakePreset preset = ShakePresets[presetIndex];
			Shake(preset.Duration, preset.Strength, preset.Vibrato, preset.Smoothness, preset.InitialAngle, preset.Rotation, preset.IgnoreTimeScaleThreshold);
		}

		public void StopShaking()
		{
			_shakes.Clear();
			ApplyOffset(Vector3.zero, Vector3.zero);
		}

		/// <summary>
		/// The squared strength of the strongest running shake, to compare with a new strength's sqrMagnitude.
		/// </summary>
		public float GetMaxShakeMagnitude()
		{
			float max = 0f;
			for (int i = 0; i < _shakes.Count; i++)
			{
				max = Mathf.Max(max, _shakes[i].Strength.sqrMagnitude);
			}
			return max;
		}

		private void LateUpdate()
		{
			if (_shakes.Count == 0)
			{
				return;
			}
			Vector3 offset = Vector3.zero;
			Vector3 rotation = Vector3.zero;
			for (int i = _shakes.Count - 1; i >= 0; i--)
			{
				ActiveShake shake = _shakes[i];
				shake.Elapsed += Time.timeScale < shake.IgnoreTimeScaleThreshold ? Time.unscaledDeltaTime : Time.deltaTime;
				if (shake.Elapsed >= shake.Duration)
				{
					_shakes.RemoveAt(i);
					continue;
				}
				float progress = shake.Elapsed / shake.Duration;
				// Smoothness rounds off the start so the camera does not jump to full strength.
				float fadeIn = shake.Smoothness > 0f ? Mathf.Clamp01(shake.Elapsed / shake.Smoothness) : 1f;
				float amplitude = (1f - progress) * fadeIn;
				float swing = Mathf.Sin(progress * shake.Vibrato * Mathf.PI * 2f);
				float angle = shake.Angle * Mathf.Deg2Rad;
				offset += new Vector3(Mathf.Cos(angle) * shake.Strength.x, Mathf.Sin(angle) * shake.Strength.y, 0f) * (amplitude * swing);
				rotation += shake.Rotation * (amplitude * swing);
			}
			ApplyOffset(offset, rotation);
		}

		private void ApplyOffset(Vector3 offset, Vector3 rotation)
		{
			transform.localPosition += offset - _appliedOffset;
			transform.localEulerAngles += rotation - _appliedRotation;
			_appliedOffset = offset;
			_appliedRotation = rotation;
		}
	}
}
