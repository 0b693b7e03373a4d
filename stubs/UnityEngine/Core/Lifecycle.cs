// Stand-in engine internals: finds and calls the messages of scripts (Awake, OnEnable, Start, ...), as the engine does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	// The messages one script type answers, found by name at any access level.
	internal sealed class MessageTable
	{
		private static readonly Dictionary<Type, MessageTable> _cache = new Dictionary<Type, MessageTable>();

		public MethodInfo Awake;
		public MethodInfo OnEnable;
		public MethodInfo Start;
		public MethodInfo Update;
		public MethodInfo LateUpdate;
		public MethodInfo FixedUpdate;
		public MethodInfo OnDisable;
		public MethodInfo OnDestroy;
		public MethodInfo OnApplicationQuit;

		public static MessageTable For(Type type)
		{
			MessageTable table;
			if (!_cache.TryGetValue(type, out table))
			{
				table = new MessageTable();
				table.Awake = Lifecycle.FindMethod(type, "Awake", 0);
				table.OnEnable = Lifecycle.FindMethod(type, "OnEnable", 0);
				table.Start = Lifecycle.FindMethod(type, "Start", 0);
				table.Update = Lifecycle.FindMethod(type, "Update", 0);
				table.LateUpdate = Lifecycle.FindMethod(type, "LateUpdate", 0);
				table.FixedUpdate = Lifecycle.FindMethod(type, "FixedUpdate", 0);
				table.OnDisable = Lifecycle.FindMethod(type, "OnDisable", 0);
				table.OnDestroy = Lifecycle.FindMethod(type, "OnDestroy", 0);
				table.OnApplicationQuit = Lifecycle.FindMethod(type, "OnApplicationQuit", 0);
				_cache[type] = table;
			}
			return table;
		}
	}

	internal static class Lifecycle
	{
		// While above zero (a scene being built, a clone being made) Awake and OnEnable wait; the builder activates after.
		public static int Suspended;

		private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		// A method of the script's classes (below MonoBehaviour) with that name and parameter count.
		public static MethodInfo FindMethod(Type type, string name, int parameterCount)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(AnyInstance))
				{
					if (m.Name == name && m.GetParameters().Length == parameterCount && !m.IsGenericMethodDefinition)
					{
						return m;
					}
				}
			}
			return null;
		}

		// A message for SendMessage/StartCoroutine/Invoke: one taking the value if given, else one with no parameter.
		public static MethodInfo FindMessage(Type type, string name, object value)
		{
			MethodInfo m1 = null;
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(AnyInstance))
				{
					if (m.Name != name || m.IsGenericMethodDefinition)
					{
						continue;
					}
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 0 && value == null)
					{
						return m;
					}
					if (ps.Length == 1 && m1 == null && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value)))
					{
						m1 = m;
					}
				}
			}
			if (m1 == null && value != null)
			{
				return FindMethod(type, name, 0);
			}
			return m1;
		}

		// Calls a message; an exception is logged and ends only this call.
		public static object Invoke(MonoBehaviour target, MethodInfo method, object[] args)
		{
			try
			{
				return method.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e, target);
			}
			catch (Exception e)
			{
				Debug.LogException(e, target);
			}
			return null;
		}

		public static void Call(MonoBehaviour target, MethodInfo method)
		{
			if (method != null)
			{
				Invoke(target, method, null);
			}
		}

		// After AddComponent: Awake and OnEnable when the object is active.
		public static void Activate(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null || Suspended > 0 || !c.gameObject.activeInHierarchy)
			{
				return;
			}
			AwakeAndEnable(mb);
		}

		private static void AwakeAndEnable(MonoBehaviour mb)
		{
			if (!mb._awoken)
			{
				mb._awoken = true;
				Call(mb, mb.Messages.Awake);
			}
			if (mb.enabled && !mb._enableState && !mb._destroyed && mb.gameObject.activeInHierarchy)
			{
				mb._enableState = true;
				Call(mb, mb.Messages.OnEnable);
			}
		}

		private static void Disable(MonoBehaviour mb)
		{
			if (mb._enableState)
			{
				mb._enableState = false;
				Call(mb, mb.Messages.OnDisable);
			}
		}

		// After SetActive or a change of parent: messages for the objects whose activeInHierarchy changed.
		public static void HierarchyChanged(GameObject go, bool wasActive)
		{
			bool nowActive = go.activeInHierarchy;
			if (wasActive == nowActive)
			{
				return;
			}
			if (nowActive)
			{
				ActivateTree(go);
			}
			else
			{
				DeactivateTree(go);
			}
		}

		public static void ActivateTree(GameObject go)
		{
			if (Suspended > 0 || !go.activeInHierarchy)
			{
				return;
			}
			foreach (Component c in go.ComponentList.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && !mb._destroyed)
				{
					AwakeAndEnable(mb);
				}
			}
			foreach (Transform child in go.transform.Children.ToArray())
			{
				ActivateTree(child.gameObject);
			}
		}

		private static void DeactivateTree(GameObject go)
		{
			foreach (Component c in go.ComponentList.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null)
				{
					Disable(mb);
					Coroutines.StopWhere(mb, r => true);
				}
			}
			foreach (Transform child in go.transform.Children.ToArray())
			{
				if (child.gameObject.activeSelf)
				{
					DeactivateTree(child.gameObject);
				}
			}
		}

		public static void EnabledChanged(Behaviour b)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb == null || mb.IsDead || !mb.gameObject.activeInHierarchy)
			{
				return;
			}
			if (mb.enabled)
			{
				if (Suspended == 0)
				{
					AwakeAndEnable(mb);
				}
			}
			else
			{
				Disable(mb);
			}
		}

		public static void DestroyComponent(Component c)
		{
			if (c._destroyed)
			{
				return;
			}
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				Disable(mb);
				if (mb._awoken)
				{
					Call(mb, mb.Messages.OnDestroy);
				}
				Coroutines.StopWhere(mb, r => true);
				EngineLoop.Behaviours.Remove(mb);
			}
			c._destroyed = true;
			if (!ReferenceEquals(c.gameObject, null))
			{
				c.gameObject.RemoveComponent(c);
			}
		}

		public static void DestroyGameObject(GameObject go)
		{
			if (go._destroyed)
			{
				return;
			}
			Transform parent = go.transform.parent;
			DestroyTree(go);
			if (!ReferenceEquals(parent, null))
			{
				parent.Children.Remove(go.transform);
			}
		}

		private static void DestroyTree(GameObject go)
		{
			foreach (Component c in go.ComponentList.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && !mb._destroyed)
				{
					Disable(mb);
				}
			}
			foreach (Component c in go.ComponentList.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && !mb._destroyed)
				{
					if (mb._awoken)
					{
						Call(mb, mb.Messages.OnDestroy);
					}
					Coroutines.StopWhere(mb, r => true);
					EngineLoop.Behaviours.Remove(mb);
				}
			}
			foreach (Transform child in go.transform.Children.ToArray())
			{
				DestroyTree(child.gameObject);
			}
			foreach (Component c in go.ComponentList)
			{
				c._destroyed = true;
			}
			go._destroyed = true;
			EngineLoop.GameObjects.Remove(go);
		}
	}
}
