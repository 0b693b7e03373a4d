// Stand-in for UnityEngine.Object: name, instance id, destroyed-as-null, Destroy, Instantiate, Find.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
	public class Object
	{
		private static int _nextInstanceId;

		private int _instanceId;
		private string _name = string.Empty;
		internal bool _destroyed;

		public Object()
		{
			// IDs here count up from 1 for every object; Unity gives objects made at runtime
			// negative IDs.
			_instanceId = Interlocked.Increment(ref _nextInstanceId);
		}

		// For a copy made without a constructor.
		internal void TakeNewInstanceId()
		{
			_instanceId = Interlocked.Increment(ref _nextInstanceId);
		}

		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		internal virtual string GetName()
		{
			return _name;
		}

		internal virtual void SetName(string value)
		{
			_name = value ?? string.Empty;
		}

		public int GetInstanceID()
		{
			return _instanceId;
		}

		// True for a destroyed object, and for a component that never got a GameObject (made with new).
		internal virtual bool IsDead
		{
			get { return _destroyed; }
		}

		private static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o.IsDead;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = IsNull(a);
			bool bNull = IsNull(b);
			if (aNull || bNull)
			{
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return !IsNull(o);
		}

		public override bool Equals(object other)
		{
			if (other != null && !(other is Object))
			{
				return false;
			}
			return this == (Object)other;
		}

		public override int GetHashCode()
		{
			return _instanceId;
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj))
			{
				return;
			}
			EngineLoop.ScheduleDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			DestroyImmediate(obj, false);
		}

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (IsNull(obj))
			{
				return;
			}
			// allowDestroyingAssets is ignored, so a prefab made by EngineLoop.CreatePrefab is
			// destroyed too; Unity refuses to destroy an asset unless that flag is true.
			obj.DestroyNow();
		}

		// Runs the object's own teardown and marks it destroyed.
		internal virtual void DestroyNow()
		{
			_destroyed = true;
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			Component c = target as Component;
			if (c != null)
			{
				go = c.gameObject;
			}
			if (IsNull(go))
			{
				return;
			}
			Transform root = go.transform.root;
			if (root.gameObject._isAsset)
			{
				return;
			}
			if (root != go.transform)
			{
				Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
			}
			root.gameObject.SetSceneRecursive(SceneManagement.SceneManager.DontDestroyOnLoadHandle);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)Instantiate((Object)original, parent, false);
		}

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			return (T)Instantiate((Object)original, parent, worldPositionStays);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Instantiate((Object)original, position, rotation);
		}

		public static Object Instantiate(Object original)
		{
			return Cloner.Clone(original, null, false, null, null);
		}

		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
		{
			return Cloner.Clone(original, parent, instantiateInWorldSpace, null, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Cloner.Clone(original, null, true, position, rotation);
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object FindObjectOfType(Type type)
		{
			foreach (Object o in EnumerateLoaded(type))
			{
				return o;
			}
			return null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> found = new List<T>();
			foreach (Object o in EnumerateLoaded(typeof(T)))
			{
				found.Add((T)o);
			}
			return found.ToArray();
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			return new List<Object>(EnumerateLoaded(type)).ToArray();
		}

		// Active loaded objects of a type: GameObjects and their components (active in hierarchy), and live ScriptableObjects.
		private static IEnumerable<Object> EnumerateLoaded(Type type)
		{
			foreach (GameObject go in EngineLoop.GameObjects.ToArray())
			{
				if (go._destroyed || !go.activeInHierarchy)
				{
					continue;
				}
				if (type.IsInstanceOfType(go))
				{
					yield return go;
				}
				foreach (Component c in go.ComponentList)
				{
					if (!c._destroyed && type.IsInstanceOfType(c))
					{
						yield return c;
					}
				}
			}
			if (type.IsAssignableFrom(typeof(ScriptableObject)) || typeof(ScriptableObject).IsAssignableFrom(type))
			{
				foreach (ScriptableObject so in EngineLoop.ScriptableObjects.ToArray())
				{
					if (!so._destroyed && type.IsInstanceOfType(so))
					{
						yield return so;
					}
				}
			}
		}
	}
}
