// Stand-in for UnityEngine.SceneManagement.Scene: a handle to a loaded scene.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		private readonly int _handle;

		internal Scene(int handle)
		{
			_handle = handle;
		}

		internal int handle
		{
			get { return _handle; }
		}

		public string name
		{
			get
			{
				SceneManager.SceneData data = SceneManager.DataOf(_handle);
				return data == null ? null : data.Name;
			}
		}

		public bool isLoaded
		{
			get
			{
				SceneManager.SceneData data = SceneManager.DataOf(_handle);
				return data != null && data.Loaded;
			}
		}

		public GameObject[] GetRootGameObjects()
		{
			List<GameObject> roots = new List<GameObject>();
			foreach (GameObject go in EngineLoop.GameObjects)
			{
				if (!go._destroyed && go._sceneHandle == _handle && ReferenceEquals(go.transform.parent, null))
				{
					roots.Add(go);
				}
			}
			return roots.ToArray();
		}
	}
}
