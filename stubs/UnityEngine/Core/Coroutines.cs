// Stand-in engine internals: runs coroutines and resumes each when what it yielded is over.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class Coroutines
	{
		private static readonly List<Coroutine> _running = new List<Coroutine>();

		public static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			Coroutine co = new Coroutine(owner, routine, methodName);
			_running.Add(co);
			Advance(co);
			return co;
		}

		public static void Stop(Coroutine co)
		{
			co.Done = true;
			_running.Remove(co);
		}

		public static void StopWhere(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			for (int i = _running.Count - 1; i >= 0; i--)
			{
				Coroutine co = _running[i];
				if (co.Owner == (object)owner && match(co))
				{
					co.Done = true;
					_running.RemoveAt(i);
				}
			}
		}

		// Runs the coroutine up to its next yield and notes what it waits for.
		private static void Advance(Coroutine co)
		{
			int finishedNested = 0;
			while (!co.Done)
			{
				IEnumerator top = co.Stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e, co.Owner);
					Stop(co);
					return;
				}
				if (co.Done)
				{
					return;
				}
				if (!moved)
				{
					co.Stack.Pop();
					if (co.Stack.Count == 0)
					{
						Stop(co);
						ResumeWaitersOf(co);
						return;
					}
					if (++finishedNested > 10000)
					{
						// A loop over routines that end at once would never yield: it goes on next frame.
						co.Waiting = null;
						co.YieldedFrame = Time.frameCount;
						return;
					}
					continue;
				}
				object current = top.Current;
				co.YieldedFrame = Time.frameCount;
				co.Waiting = current;
				WaitForSeconds wfs = current as WaitForSeconds;
				if (wfs != null)
				{
					co.ResumeAt = Time.TimeExact + wfs.Seconds;
					return;
				}
				if (current is CustomYieldInstruction)
				{
					return;
				}
				IEnumerator nested = current as IEnumerator;
				if (nested != null)
				{
					co.Waiting = null;
					co.Stack.Push(nested);
					continue;
				}
				return;
			}
		}

		// A coroutine that yielded this one goes on as soon as it ends.
		private static void ResumeWaitersOf(Coroutine finished)
		{
			foreach (Coroutine co in _running.ToArray())
			{
				if (!co.Done && ReferenceEquals(co.Waiting, finished) && co.YieldedFrame < Time.frameCount
					&& !co.Owner.IsDead && co.Owner.gameObject.activeInHierarchy)
				{
					Advance(co);
				}
			}
		}

		private enum Phase
		{
			Fixed,
			AfterUpdate,
			EndOfFrame
		}

		private static bool Ready(Coroutine co, Phase phase)
		{
			object w = co.Waiting;
			if (w is WaitForFixedUpdate)
			{
				return phase == Phase.Fixed;
			}
			if (w is WaitForEndOfFrame)
			{
				return phase == Phase.EndOfFrame;
			}
			if (phase != Phase.AfterUpdate || co.YieldedFrame >= Time.frameCount)
			{
				return false;
			}
			if (w is WaitForSeconds)
			{
				return Time.TimeExact >= co.ResumeAt;
			}
			Coroutine inner = w as Coroutine;
			if (inner != null)
			{
				return inner.Done;
			}
			CustomYieldInstruction custom = w as CustomYieldInstruction;
			if (custom != null)
			{
				return !custom.keepWaiting;
			}
			AsyncOperation op = w as AsyncOperation;
			if (op != null)
			{
				return op.isDone;
			}
			return true;
		}

		private static void Resume(Phase phase)
		{
			foreach (Coroutine co in _running.ToArray())
			{
				if (co.Done)
				{
					continue;
				}
				if (co.Owner.IsDead || !co.Owner.gameObject.activeInHierarchy)
				{
					Stop(co);
					continue;
				}
				if (Ready(co, phase))
				{
					Advance(co);
				}
			}
		}

		public static void ResumeFixed()
		{
			Resume(Phase.Fixed);
		}

		public static void ResumeAfterUpdate()
		{
			Resume(Phase.AfterUpdate);
		}

		public static void ResumeEndOfFrame()
		{
			Resume(Phase.EndOfFrame);
		}
	}
}
