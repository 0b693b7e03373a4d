// Stand-in for UnityEngine.Component: a part of a GameObject.
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		private GameObject _gameObject;

		internal void AttachTo(GameObject go)
		{
			_gameObject = go;
		}

		internal override bool IsDead
		{
			get { return _destroyed || ReferenceEquals(_gameObject, null); }
		}

		public GameObject gameObject
		{
			get { return _gameObject; }
		}

		public Transform transform
		{
			get { return _gameObject.transform; }
		}

		internal override string GetName()
		{
			return ReferenceEquals(_gameObject, null) ? string.Empty : _gameObject.name;
		}

		internal override void SetName(string value)
		{
			if (!ReferenceEquals(_gameObject, null))
			{
				_gameObject.name = value;
			}
		}

		public T GetComponent<T>()
		{
			return _gameObject.GetComponent<T>();
		}

		public Component GetComponent(Type type)
		{
			return _gameObject.GetComponent(type);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return _gameObject.GetComponentInChildren<T>(includeInactive);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return _gameObject.GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return _gameObject.GetComponentsInChildren<T>(includeInactive);
		}

		public T GetComponentInParent<T>()
		{
			return _gameObject.GetComponentInParent<T>();
		}

		public void SendMessage(string methodName)
		{
			_gameObject.SendMessage(methodName);
		}

		internal override void DestroyNow()
		{
			if (this is Transform)
			{
				Debug.LogError("Destroying the Transform component is not permitted; destroy the GameObject instead.");
				return;
			}
			Lifecycle.DestroyComponent(this);
		}
	}
}
