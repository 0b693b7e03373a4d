// Stand-in for UnityEngine.ScriptableObject: a data asset object.
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public ScriptableObject()
		{
			// With new, this object gets no Awake, no OnEnable and no warning; Unity warns and
			// expects CreateInstance.
			EngineLoop.ScriptableObjects.Add(this);
		}

		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}

		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			CallMessage(so, "Awake");
			CallMessage(so, "OnEnable");
			return so;
		}

		internal static void CallMessage(ScriptableObject so, string message)
		{
			System.Reflection.MethodInfo m = Lifecycle.FindMethod(so.GetType(), message, 0);
			if (m == null)
			{
				return;
			}
			try
			{
				m.Invoke(so, null);
			}
			catch (System.Reflection.TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e, so);
			}
		}

		internal override void DestroyNow()
		{
			if (_destroyed)
			{
				return;
			}
			CallMessage(this, "OnDisable");
			CallMessage(this, "OnDestroy");
			_destroyed = true;
			EngineLoop.ScriptableObjects.Remove(this);
		}
	}
}
