/*
 * Keeps one instance per subclass type. Once the entry point exists, the first Awake registers
 * itself and runs Initialize; any later instance disables and destroys its own component.
 */
using UnityEngine;

public abstract class ManagerBase<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T _instance;

	private bool _initialized = false;

	protected virtual void Awake()
	{
		__DoInitialize();
	}

	protected void __DoInitialize()
	{
		if (!EntryPoint.Instance)
		{
			return;
		}

		if (_instance)
		{
			enabled = false;
			Destroy(this);
		}
		else
		{
			_instance = this as T;

			Initialize();
			
			_initialized = true;
		}
	}

	protected abstract void Initialize();

	public static T Instance
	{
		get
		{
			return _instance;
		}
	}

	public bool Initialized
	{
		get
		{
			return _initialized;
		}
	}
}
