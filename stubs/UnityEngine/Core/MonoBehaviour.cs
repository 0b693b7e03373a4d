// Stand-in for UnityEngine.MonoBehaviour: messages, coroutines and Invoke for game scripts.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool _awoken;
		internal bool _enableState;
		internal bool _started;
		private MessageTable _messages;

		internal MessageTable Messages
		{
			get
			{
				if (_messages == null)
				{
					_messages = MessageTable.For(GetType());
				}
				return _messages;
			}
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null)
			{
				Debug.LogError("StartCoroutine: routine is null");
				return null;
			}
			return StartCoroutineCore(routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = Lifecycle.FindMessage(GetType(), methodName, value);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			IEnumerator routine = Lifecycle.Invoke(this, m, m.GetParameters().Length == 1 ? new[] { value } : null) as IEnumerator;
			return routine == null ? null : StartCoroutineCore(routine, methodName);
		}

		private Coroutine StartCoroutineCore(IEnumerator routine, string methodName)
		{
			if (IsDead || !gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			return Coroutines.Start(this, routine, methodName);
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null && routine.Owner == this)
			{
				Coroutines.Stop(routine);
			}
		}

		public void StopCoroutine(string methodName)
		{
			Coroutines.StopWhere(this, c => c.MethodName == methodName);
		}

		public void StopAllCoroutines()
		{
			Coroutines.StopWhere(this, c => true);
		}

		/// <summary>
		/// Unlike Unity's MonoBehaviour, this one has no InvokeRepeating, CancelInvoke or
		/// IsInvoking, so a scheduled call can only be dropped by destroying the target before it
		/// is due.
		/// </summary>
		public void Invoke(string methodName, float time)
		{
			MethodInfo m = Lifecycle.FindMessage(GetType(), methodName, null);
			if (m == null || m.GetParameters().Length != 0)
			{
				Debug.LogError("Trying to Invoke method: " + GetType().Name + "." + methodName + " couldn't be called.");
				return;
			}
			EngineLoop.ScheduleInvoke(this, m, time);
		}
	}
}
