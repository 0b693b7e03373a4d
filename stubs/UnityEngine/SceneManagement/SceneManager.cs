// Stand-in for UnityEngine.SceneManagement.SceneManager: the loaded scenes, loads and unloads; scene content comes from registered builders.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		internal sealed class SceneData
		{
			public int Handle;
			public string Name;
			public bool Loaded;
		}

		private sealed class PendingLoad
		{
			public string Name;
			public LoadSceneMode Mode;
			public bool Unload;
			public AsyncOperation Operation;
		}

		internal const int DontDestroyOnLoadHandle = -1;

		private static readonly SceneData _dontDestroyOnLoad = new SceneData { Handle = DontDestroyOnLoadHandle, Name = "DontDestroyOnLoad", Loaded = true };
		private static readonly List<SceneData> _loaded = new List<SceneData>();
		private static readonly List<PendingLoad> _pending = new List<PendingLoad>();
		private static readonly Dictionary<string, Action<Scene>> _builders = new Dictionary<string, Action<Scene>>();
		private static int _nextHandle;
		private static int _activeHandle;
		private static int _buildingHandle;

		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		// Stand-in only: the start registers what creates a scene's objects; it runs when that scene loads.
		// Objects made by it get Awake and OnEnable after it returns, as a loaded scene's objects do.
		public static void RegisterSceneContent(string sceneName, Action<Scene> createObjects)
		{
			_builders[sceneName] = createObjects;
		}

		public static int sceneCount
		{
			get { return _loaded.Count; }
		}

		public static Scene GetSceneAt(int index)
		{
			if (index < 0 || index >= _loaded.Count)
			{
				throw new ArgumentException("Invalid scene index " + index + " (" + _loaded.Count + " scenes loaded)");
			}
			return new Scene(_loaded[index].Handle);
		}

		private static Scene GetSceneByName(string name)
		{
			foreach (SceneData data in _loaded)
			{
				if (data.Name == name)
				{
					return new Scene(data.Handle);
				}
			}
			return new Scene(0);
		}

		// Loads at the start of the next frame, as the engine does.
		public static void LoadScene(string sceneName)
		{
			LoadScene(sceneName, LoadSceneMode.Single);
		}

		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			_pending.Add(new PendingLoad { Name = sceneName, Mode = mode, Operation = new AsyncOperation() });
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			AsyncOperation op = new AsyncOperation();
			_pending.Add(new PendingLoad { Name = sceneName, Mode = mode, Operation = op });
			return op;
		}

		public static AsyncOperation UnloadSceneAsync(string sceneName)
		{
			Scene scene = GetSceneByName(sceneName);
			if (!scene.isLoaded || _loaded.Count <= 1)
			{
				Debug.LogWarning("Cannot unload scene '" + scene.name + "': not loaded, or the only loaded scene.");
				return null;
			}
			AsyncOperation op = new AsyncOperation();
			_pending.Add(new PendingLoad { Name = scene.name, Unload = true, Operation = op });
			return op;
		}

		public static Scene GetActiveScene()
		{
			return new Scene(_activeHandle);
		}

		// Moves a root object, with its children, from its scene to the given one, with which it is then unloaded.
		public static void MoveGameObjectToScene(GameObject go, Scene scene)
		{
			go.SetSceneRecursive(scene.handle);
		}

		internal static SceneData DataOf(int handle)
		{
			if (handle == DontDestroyOnLoadHandle)
			{
				return _dontDestroyOnLoad;
			}
			foreach (SceneData data in _loaded)
			{
				if (data.Handle == handle)
				{
					return data;
				}
			}
			return null;
		}

		// The scene a new GameObject goes to: the one being built, else the active one (an empty "Untitled" scene if none is loaded).
		internal static int CreationSceneHandle
		{
			get
			{
				if (_buildingHandle != 0)
				{
					return _buildingHandle;
				}
				if (_loaded.Count == 0)
				{
					_activeHandle = Add("Untitled").Handle;
				}
				return _activeHandle;
			}
		}

		private static SceneData Add(string name)
		{
			SceneData data = new SceneData { Handle = ++_nextHandle, Name = name, Loaded = true };
			_loaded.Add(data);
			return data;
		}

		// Called by the frame loop at the start of a frame: does the loads and unloads asked for since the last one.
		internal static void ProcessPending()
		{
			PendingLoad[] ready = _pending.ToArray();
			_pending.Clear();
			foreach (PendingLoad p in ready)
			{
				if (p.Unload)
				{
					SceneData data = DataOf(GetSceneByName(p.Name).handle);
					if (data != null)
					{
						Unload(data);
					}
				}
				else
				{
					Load(p.Name, p.Mode);
				}
				p.Operation.Complete();
			}
		}

		private static void Load(string name, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single)
			{
				foreach (SceneData old in _loaded.ToArray())
				{
					Unload(old);
				}
			}
			SceneData data = Add(name);
			if (mode == LoadSceneMode.Single || DataOf(_activeHandle) == null)
			{
				_activeHandle = data.Handle;
			}
			Scene scene = new Scene(data.Handle);
			Action<Scene> builder;
			if (_builders.TryGetValue(name, out builder))
			{
				int outer = _buildingHandle;
				int firstCreated = EngineLoop.GameObjects.Count;
				_buildingHandle = data.Handle;
				Lifecycle.Suspended++;
				try
				{
					builder(scene);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
				finally
				{
					Lifecycle.Suspended--;
					_buildingHandle = outer;
				}
				List<GameObject> created = EngineLoop.GameObjects.GetRange(firstCreated, EngineLoop.GameObjects.Count - firstCreated);
				foreach (GameObject go in created)
				{
					Lifecycle.ActivateTree(go);
				}
			}
			else
			{
				Debug.LogWarning("Scene '" + name + "' loads empty: this repo holds no scene content.");
			}
			Action<Scene, LoadSceneMode> handler = sceneLoaded;
			if (handler != null)
			{
				handler(scene, mode);
			}
		}

		private static void Unload(SceneData data)
		{
			Scene scene = new Scene(data.Handle);
			foreach (GameObject root in scene.GetRootGameObjects())
			{
				root.DestroyNow();
			}
			data.Loaded = false;
			_loaded.Remove(data);
			if (_activeHandle == data.Handle)
			{
				_activeHandle = _loaded.Count > 0 ? _loaded[0].Handle : 0;
			}
		}
	}
}
