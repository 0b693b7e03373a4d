// Stand-in for UnityEngine.Animation (legacy): clips kept by name, states that play on game time; no poses are computed.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animation : Behaviour, IEnumerable
	{
		private List<AnimationState> _states = new List<AnimationState>();

		public AnimationClip clip { get; set; }
		public WrapMode wrapMode { get; set; }

		// A name without a clip gets a blank placeholder clip (this repo holds no art).
		public AnimationState this[string name]
		{
			get { return GetState(name); }
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			AnimationState state = States.Find(s => s.name == newName);
			if (state != null)
			{
				States.Remove(state);
			}
			States.Add(new AnimationState(this, clip, newName));
		}

		public bool Play()
		{
			return Play(PlayMode.StopSameLayer);
		}

		public bool Play(PlayMode mode)
		{
			if (clip == null)
			{
				return false;
			}
			return Play(clip.name, mode);
		}

		public bool Play(string animation)
		{
			return Play(animation, PlayMode.StopSameLayer);
		}

		public bool Play(string animation, PlayMode mode)
		{
			AnimationState target = GetState(animation);
			foreach (AnimationState state in States)
			{
				if (state != target && (mode == PlayMode.StopAll || state.layer == target.layer))
				{
					state.Stop();
				}
			}
			target.Start();
			return true;
		}

		// Fades are not blended: the clip starts at once.
		public void CrossFade(string animation, float fadeLength)
		{
			Play(animation, PlayMode.StopSameLayer);
		}

		public bool IsPlaying(string name)
		{
			AnimationState state = States.Find(s => s.name == name);
			return state != null && state.playing;
		}

		public void Stop()
		{
			foreach (AnimationState state in States)
			{
				state.Stop();
			}
		}

		public void Stop(string name)
		{
			AnimationState state = States.Find(s => s.name == name);
			if (state != null)
			{
				state.Stop();
			}
		}

		public void Rewind()
		{
			foreach (AnimationState state in States)
			{
				state.time = 0f;
			}
		}

		// No pose is applied here.
		public void Sample()
		{
		}

		public IEnumerator GetEnumerator()
		{
			return States.ToArray().GetEnumerator();
		}

		// States of a copied component still belong to the original: take copies of them first.
		private List<AnimationState> States
		{
			get
			{
				if (_states.Count > 0 && _states[0].owner != this)
				{
					_states = _states.ConvertAll(s => s.CopyFor(this));
				}
				return _states;
			}
		}

		private AnimationState GetState(string name)
		{
			AnimationState state = States.Find(s => s.name == name);
			if (state == null)
			{
				AnimationClip found = clip != null && clip.name == name ? clip : new AnimationClip { name = name };
				state = new AnimationState(this, found, name);
				state.wrapMode = wrapMode;
				States.Add(state);
			}
			return state;
		}
	}

	// Stand-in for UnityEngine.AnimationState: one clip's playback; time runs on game time while enabled.
	public class AnimationState
	{
		private float _time;
		private float _stamp;
		private bool _enabled;
		private WrapMode _wrapMode;

		internal AnimationState(Animation owner, AnimationClip clip, string name)
		{
			this.owner = owner;
			this.clip = clip;
			this.name = name;
			speed = 1f;
			_wrapMode = clip != null ? clip.wrapMode : WrapMode.Default;
		}

		internal Animation owner { get; private set; }
		public AnimationClip clip { get; private set; }
		public string name { get; set; }
		public float speed { get; set; }
		public int layer { get; set; }
		public WrapMode wrapMode { get { return _wrapMode; } set { _wrapMode = value; } }
		public float length { get { return clip != null ? clip.length : 0f; } }

		public bool enabled
		{
			get { return _enabled; }
			set
			{
				_time = time;
				_stamp = Time.time;
				_enabled = value;
			}
		}

		public float time
		{
			get { return _enabled ? _time + (Time.time - _stamp) * speed : _time; }
			set
			{
				_time = value;
				_stamp = Time.time;
			}
		}

		public float normalizedTime
		{
			get { return length > 0f ? time / length : 0f; }
			set { time = value * length; }
		}

		internal bool playing
		{
			get
			{
				if (!_enabled)
				{
					return false;
				}
				if (_wrapMode == WrapMode.Loop || _wrapMode == WrapMode.PingPong || _wrapMode == WrapMode.ClampForever)
				{
					return true;
				}
				return time < length;
			}
		}

		internal AnimationState CopyFor(Animation newOwner)
		{
			AnimationState copy = (AnimationState)MemberwiseClone();
			copy.owner = newOwner;
			return copy;
		}

		internal void Start()
		{
			time = 0f;
			enabled = true;
		}

		internal void Stop()
		{
			enabled = false;
			time = 0f;
		}

		public static implicit operator bool(AnimationState state)
		{
			return state != null;
		}
	}

	// Stand-in for UnityEngine.AnimationClip: a clip asset (blank: this repo holds no art).
	public class AnimationClip : Object
	{
		public float length { get; set; }
		public WrapMode wrapMode { get; set; }
	}

	// Stand-in for UnityEngine.AnimationEvent: the argument of an animation event message.
	public class AnimationEvent
	{
	}
}
