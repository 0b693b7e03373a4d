// Stand-in for UnityEngine.Resources: loads assets/Resources/<path>.json into the requested type; anything else is missing.
using System;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static class Resources
	{
		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
		}

		// Null, as for a missing resource, unless a JSON file holds the fields of a type that can be made from it.
		public static Object Load(string path, Type systemTypeInstance)
		{
			string file = Path.Combine(AssetsFolder.Path, "Resources", path + ".json");
			if (!File.Exists(file) || systemTypeInstance.IsAbstract || typeof(Component).IsAssignableFrom(systemTypeInstance))
			{
				return null;
			}
			Object asset;
			if (typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance))
			{
				asset = ScriptableObject.CreateInstance(systemTypeInstance);
			}
			else if (systemTypeInstance.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				asset = (Object)Activator.CreateInstance(systemTypeInstance, true);
			}
			else
			{
				return null;
			}
			JsonUtility.FromJsonOverwrite(File.ReadAllText(file), asset);
			asset.name = Path.GetFileName(path);
			return asset;
		}
	}
}
