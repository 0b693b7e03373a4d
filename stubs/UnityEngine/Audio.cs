// Stand-in for UnityEngine.AudioSource and AudioClip: play state kept on unscaled time; no sound is made.
namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		private bool _playing;
		private float _startTime;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

		// Playing until the clip has run its length at this pitch, or for ever when looping.
		public bool isPlaying
		{
			get
			{
				if (!_playing || clip == null)
				{
					return false;
				}
				if (loop)
				{
					return true;
				}
				float duration = pitch != 0f ? clip.length / Mathf.Abs(pitch) : float.PositiveInfinity;
				return Time.unscaledTime - _startTime < duration;
			}
		}

		public void Play()
		{
			_playing = true;
			_startTime = Time.unscaledTime;
		}

		public void Stop()
		{
			_playing = false;
		}
	}

	// A sound asset (blank: this repo holds no audio).
	public class AudioClip : Object
	{
		public float length { get; set; }
	}
}

namespace UnityEngine.Audio
{
	using System.Collections.Generic;

	// Stand-in for UnityEngine.Audio.AudioMixer: exposed parameters kept by name.
	public class AudioMixer : Object
	{
		private readonly Dictionary<string, float> _parameters = new Dictionary<string, float>();

		public bool SetFloat(string name, float value)
		{
			_parameters[name] = value;
			return true;
		}

		public bool GetFloat(string name, out float value)
		{
			return _parameters.TryGetValue(name, out value);
		}
	}

	public class AudioMixerGroup : Object
	{
		public AudioMixer audioMixer { get; set; }
	}

	public class AudioMixerSnapshot : Object
	{
		public AudioMixer audioMixer { get; set; }

		// No sound is mixed here, so there is nothing to blend to.
		public void TransitionTo(float timeToReach)
		{
		}
	}
}
