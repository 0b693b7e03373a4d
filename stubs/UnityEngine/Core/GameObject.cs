// Stand-in for UnityEngine.GameObject: components, active state, tag, layer, scene membership.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		private readonly List<Component> _components = new List<Component>();
		private Transform _transform;
		private bool _activeSelf = true;
		private string _tag = "Untagged";
		internal int _sceneHandle;
		internal bool _isAsset;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, true)
		{
		}

		// Creates the object with its Transform; registered (and so findable and in a scene) only when asked.
		internal GameObject(string name, bool register)
		{
			this.name = name;
			_transform = new Transform();
			_transform.AttachTo(this);
			_components.Add(_transform);
			if (register)
			{
				Register();
			}
		}

		internal void Register()
		{
			_sceneHandle = SceneManagement.SceneManager.CreationSceneHandle;
			EngineLoop.GameObjects.Add(this);
		}

		internal List<Component> ComponentList
		{
			get { return _components; }
		}

		public Transform transform
		{
			get { return _transform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		/// <summary>
		/// Any int is accepted here; Unity accepts only layers 0 to 31 and logs an error otherwise.
		/// </summary>
		public int layer { get; set; }

		public bool isStatic { get; set; }

		public string tag
		{
			get { return _tag; }
			// Any string is stored here; Unity throws when the tag is not one defined in the
			// project.
			set { _tag = value; }
		}

		public bool CompareTag(string tag)
		{
			return _tag == tag;
		}

		internal void SetSceneRecursive(int handle)
		{
			_sceneHandle = handle;
			foreach (Transform child in _transform.Children)
			{
				child.gameObject.SetSceneRecursive(handle);
			}
		}

		public bool activeSelf
		{
			get { return _activeSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (!_activeSelf || _destroyed || _isAsset)
				{
					return false;
				}
				Transform p = _transform.parent;
				return ReferenceEquals(p, null) || p.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (_activeSelf == value || _destroyed)
			{
				return;
			}
			bool wasActive = activeInHierarchy;
			_activeSelf = value;
			Lifecycle.HierarchyChanged(this, wasActive);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			Component c = AddComponentSilently(componentType);
			if (c != null)
			{
				Lifecycle.Activate(c);
			}
			return c;
		}

		// Adds a component (and what it requires) without running its messages.
		internal Component AddComponentSilently(Type componentType)
		{
			if (componentType == typeof(Transform))
			{
				return _transform;
			}
			if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
			{
				Debug.LogError("Cannot add component of type " + componentType.Name + " to " + name);
				return null;
			}
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
				{
					if (t != null && !t.IsAbstract && GetComponent(t) == null)
					{
						AddComponent(t);
					}
				}
			}
			return AttachNew(componentType);
		}

		// A component of that exact type, attached without what it requires and without messages (for Instantiate).
		internal Component AttachNew(Type componentType)
		{
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.AttachTo(this);
			_components.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				EngineLoop.Behaviours.Add(mb);
			}
			return c;
		}

		internal void RemoveComponent(Component c)
		{
			_components.Remove(c);
		}

		public T GetComponent<T>()
		{
			foreach (Component c in _components)
			{
				if (c is T && !c._destroyed)
				{
					return (T)(object)c;
				}
			}
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in _components)
			{
				if (type.IsInstanceOfType(c) && !c._destroyed)
				{
					return c;
				}
			}
			return null;
		}

		private void CollectComponents<T>(List<T> found, bool children, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy)
			{
				return;
			}
			foreach (Component c in _components)
			{
				if (c is T && !c._destroyed)
				{
					found.Add((T)(object)c);
				}
			}
			if (children)
			{
				foreach (Transform child in _transform.Children.ToArray())
				{
					child.gameObject.CollectComponents(found, true, includeInactive);
				}
			}
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			T[] all = GetComponentsInChildren<T>(includeInactive);
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			CollectComponents(found, true, includeInactive);
			return found.ToArray();
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = _transform; !ReferenceEquals(t, null); t = t.parent)
			{
				if (!t.gameObject.activeInHierarchy)
				{
					continue;
				}
				T c = t.gameObject.GetComponent<T>();
				if (c != null)
				{
					return c;
				}
			}
			return default(T);
		}

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component c in _components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null)
				{
					continue;
				}
				MethodInfo m = Lifecycle.FindMessage(mb.GetType(), methodName, value);
				if (m == null)
				{
					continue;
				}
				received = true;
				Lifecycle.Invoke(mb, m, m.GetParameters().Length == 1 ? new[] { value } : null);
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		// The code makes cubes only: a mesh, a renderer and a box collider, as the engine's cube has.
		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			go.AddComponent<MeshFilter>();
			go.AddComponent<MeshRenderer>();
			go.AddComponent<BoxCollider>();
			return go;
		}

		internal override void DestroyNow()
		{
			Lifecycle.DestroyGameObject(this);
		}
	}
}
