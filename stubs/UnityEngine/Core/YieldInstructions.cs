// Stand-in for the engine's coroutine types: Coroutine, YieldInstruction and the Wait* instructions.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour Owner;
		internal readonly string MethodName;
		internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
		internal object Waiting;
		internal double ResumeAt;
		internal int YieldedFrame;
		internal bool Done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			Owner = owner;
			MethodName = methodName;
			Stack.Push(routine);
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float Seconds;

		public WaitForSeconds(float seconds)
		{
			Seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			return keepWaiting;
		}

		public virtual void Reset()
		{
		}
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		private float _waitUntil = -1f;

		public WaitForSecondsRealtime(float time)
		{
			waitTime = time;
		}

		public float waitTime { get; set; }

		public override bool keepWaiting
		{
			get
			{
				if (_waitUntil < 0f)
				{
					_waitUntil = Time.realtimeSinceStartup + waitTime;
				}
				if (Time.realtimeSinceStartup < _waitUntil)
				{
					return true;
				}
				_waitUntil = -1f;
				return false;
			}
		}

		public override void Reset()
		{
			_waitUntil = -1f;
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; private set; }

		/// <summary>
		/// Here isDone becomes true only when Complete is called. Unity's AsyncOperation also
		/// reports progress and raises a completed event, which this stub lacks.
		/// </summary>
		internal void Complete()
		{
			isDone = true;
		}
	}
}
