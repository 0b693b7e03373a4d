// Stand-in for UnityEngine.Animator (Mecanim): keeps parameters and the playing state; no poses are computed.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		private readonly Dictionary<int, float> _floats = new Dictionary<int, float>();
		private readonly Dictionary<int, bool> _bools = new Dictionary<int, bool>();
		private readonly Dictionary<int, bool> _triggers = new Dictionary<int, bool>();
		private int _stateHash;
		private float _normalizedTime;

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		public float speed { get; set; } = 1f;

		// No root motion is computed: the animated root never moves.
		public Vector3 deltaPosition { get { return Vector3.zero; } }

		// Name hash as used for states and parameters (CRC-32 of the name).
		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFFu;
			foreach (char ch in name)
			{
				crc ^= (byte)ch;
				for (int k = 0; k < 8; k++)
				{
					crc = (crc & 1u) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
				}
			}
			return (int)~crc;
		}

		public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
		public void SetFloat(int id, float value) { _floats[id] = value; }

		public float GetFloat(int id)
		{
			float value;
			return _floats.TryGetValue(id, out value) ? value : 0f;
		}

		public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
		public void SetBool(int id, bool value) { _bools[id] = value; }

		public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
		public void SetTrigger(int id) { _triggers[id] = true; }

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			Play(StringToHash(stateName), layer, normalizedTime);
		}

		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			if (float.IsNegativeInfinity(normalizedTime))
			{
				if (stateNameHash != _stateHash)
				{
					_normalizedTime = 0f;
				}
			}
			else
			{
				_normalizedTime = normalizedTime;
			}
			_stateHash = stateNameHash;
		}

		public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f)
		{
			_stateHash = stateHashName;
			_normalizedTime = fixedTimeOffset / StateLength(stateHashName);
		}

		public void StopPlayback()
		{
		}

		// Advances the current state by deltaTime seconds (scaled by speed).
		public void Update(float deltaTime)
		{
			_normalizedTime += deltaTime * speed / StateLength(_stateHash);
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo(_stateHash, _normalizedTime, StateLength(_stateHash), 1f);
		}

		// Transitions complete at once, so there is never a next state.
		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo();
		}

		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
		{
			AnimationClip clip = FindClip(_stateHash);
			return clip == null ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo(clip, 1f) };
		}

		private AnimationClip FindClip(int stateHash)
		{
			if (runtimeAnimatorController == null)
			{
				return null;
			}
			foreach (AnimationClip clip in runtimeAnimatorController.animationClips)
			{
				if (clip != null && StringToHash(clip.name) == stateHash)
				{
					return clip;
				}
			}
			return null;
		}

		// A state without a known clip lasts one second.
		private float StateLength(int stateHash)
		{
			AnimationClip clip = FindClip(stateHash);
			return clip != null && clip.length > 0f ? clip.length : 1f;
		}
	}

	// Stand-in for UnityEngine.AnimatorStateInfo: a snapshot of an Animator's state.
	public struct AnimatorStateInfo
	{
		private readonly int _hash;
		private readonly float _length;
		private readonly float _speed;

		public AnimatorStateInfo(int hash, float normalizedTime, float length, float speed)
		{
			_hash = hash;
			_length = length;
			_speed = speed;
		}

		public int shortNameHash { get { return _hash; } }
		public float length { get { return _length; } }
		public float speed { get { return _speed; } }
	}

	// Stand-in for UnityEngine.AnimatorClipInfo: a clip and its blend weight.
	public struct AnimatorClipInfo
	{
		private readonly AnimationClip _clip;
		private readonly float _weight;

		public AnimatorClipInfo(AnimationClip clip, float weight)
		{
			_clip = clip;
			_weight = weight;
		}

		public AnimationClip clip { get { return _clip; } }
		public float weight { get { return _weight; } }
	}

	// Stand-in for UnityEngine.RuntimeAnimatorController: a controller asset holding its clips.
	public class RuntimeAnimatorController : Object
	{
		public AnimationClip[] animationClips = new AnimationClip[0];
	}

	// Stand-in for UnityEngine.StateMachineBehaviour: state callbacks that game scripts override.
	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}

		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}
	}
}
