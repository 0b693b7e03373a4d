/*
 * Gives each MonoBehaviour type T one shared instance. Instance returns the registered component,
 * or searches the scene, or creates a GameObject kept across scene loads. Awake registers the
 * first component and removes later duplicates. OnDestroy clears the reference and sets a flag, so
 * Instance then returns null instead of recreating one.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	/// <summary>
	/// Static fields exist once per closed generic type, so each T has its own lock, instance and
	/// teardown flag.
	/// </summary>
	private static object _lock = new object();

	protected static T _instance;
	private static bool _isDestroying;

	public static T Instance
	{
		get
		{
		    if (_isDestroying)
		    {
		        Debug.LogWarning(
		            "[Singleton] Instance '" + typeof(T) +
		            "' is being destroyed!");
		        return null;
		    }
			lock (_lock)
			{
				if (_instance == null)
				{
					// Search for existing instance.
					_instance = (T)FindObjectOfType(typeof(T));

					// Check if there is more than one instance of Singleton already.
					if (FindObjectsOfType(typeof(T)).Length > 1)
					{
						Debug.LogError("[Singleton] Something went really wrong - there should never be more than 1 singleton!", _instance);
						return _instance;
					}

					// No existing instance: create one.
					if (_instance == null)
					{
						GameObject singleton = new GameObject();
						_instance = singleton.AddComponent<T>();
						singleton.name = "(singleton) " + typeof(T).ToString();
						DontDestroyOnLoad(singleton);

						LOG("[Singleton] An instance of " + typeof(T) + " is needed in the scene, so '" + singleton +  "' was created with DontDestroyOnLoad.");
					}
					else
					{
						LOG("[Singleton] Using instance already created: " + _instance.gameObject.name);
					}
				}

				return _instance;
			}
		}
	}
    
    protected virtual void Awake() 
    { 
        // Reset here so that a new instance appearing after an earlier OnDestroy makes Instance
        // usable again.
        _isDestroying = false;

        if (_instance == null)
        {
            _instance = this as T;
        }
        else if (_instance != this)
        {
            Debug.LogWarning("[Singleton] there should never me more than 1 singleton! " + this.gameObject, this);
            this.enabled = false;
            Destroy(this);
            return;
        }
    }

    protected virtual void OnDestroy()
    {
        if (_instance == this)
        {
            _isDestroying = true;
            _instance = null;
        }
    }

    public static void LOG(string message)
    {
        PlatformHelper.LOG("[Singleton]: " + message);
    }

}
