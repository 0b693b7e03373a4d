// Stands in for the AssetBundle Manager sample's AssetBundleManager: loads the asset <asset> of bundle <bundle> from
// assets/<bundle>/<asset>.json (its fields as JSON) and scenes through the scene manager.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace AssetBundles
{
	public static class AssetBundleManager
	{
		private const string AssetsPathSetting = "GAME_ASSETS_PATH";
		// The engine's serializer goes no deeper than this into nested classes.
		private const int MaxDepth = 10;

		private class LoadedBundle
		{
			public bool Persistent;
			public readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>();
		}

		private static readonly Dictionary<string, LoadedBundle> _loadedBundles = new Dictionary<string, LoadedBundle>();
		private static string _assetsPath;

		/// <summary>
		/// The folder the bundles live in: the setting GAME_ASSETS_PATH, else the nearest assets/ folder above the
		/// program or the working directory.
		/// </summary>
		private static string AssetsPath
		{
			get
			{
				if (_assetsPath == null)
				{
					_assetsPath = FindAssetsPath();
				}
				return _assetsPath;
			}
		}

		/// <summary>
		/// Finds the bundles' folder; logs an error when there is none.
		/// </summary>
		public static AssetBundleLoadManifestOperation Initialize()
		{
			_assetsPath = FindAssetsPath();
			if (!Directory.Exists(_assetsPath))
			{
				Debug.LogError("AssetBundleManager: no asset bundle folder at " + _assetsPath + " (set " + AssetsPathSetting + ")");
			}
			return new AssetBundleLoadManifestOperation();
		}

		/// <summary>
		/// Loads the asset as the given type; a second load of it from a bundle still loaded gives the same object.
		/// A persistent bundle stays loaded when asked to unload. Priority and async pace the loading of real
		/// bundles; files here are read at once, so the operation is done when it is returned.
		/// </summary>
		public static AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, Type type, bool persistent = false, int priority = 0, bool async = true)
		{
			LoadedBundle bundle;
			if (!_loadedBundles.TryGetValue(assetBundleName, out bundle))
			{
				bundle = new LoadedBundle();
				_loadedBundles.Add(assetBundleName, bundle);
			}
			bundle.Persistent |= persistent;
			Object asset;
			if (!bundle.Assets.TryGetValue(assetName, out asset) || asset == null)
			{
				asset = LoadAsset(assetBundleName, assetName, type);
				if (asset != null)
				{
					bundle.Assets[assetName] = asset;
				}
			}
			return new AssetBundleLoadAssetOperation(asset);
		}

		/// <summary>
		/// Loads the scene named levelName; this repo holds no scene content, so the scene manager makes it.
		/// </summary>
		public static AssetBundleLoadOperation LoadLevelAsync(string assetBundleName, string levelName, bool isAdditive)
		{
			AsyncOperation operation = SceneManager.LoadSceneAsync(levelName, isAdditive ? LoadSceneMode.Additive : LoadSceneMode.Single);
			return new AssetBundleLoadLevelOperation(operation);
		}

		/// <summary>
		/// Forgets a bundle that is not persistent; with unloadAllLoadedObjects its loaded assets are destroyed too.
		/// </summary>
		public static void UnloadAssetBundle(string assetBundleName, bool unloadAllLoadedObjects = false)
		{
			LoadedBundle bundle;
			if (!_loadedBundles.TryGetValue(assetBundleName, out bundle) || bundle.Persistent)
			{
				return;
			}
			_loadedBundles.Remove(assetBundleName);
			if (unloadAllLoadedObjects)
			{
				foreach (Object asset in bundle.Assets.Values)
				{
					if (asset != null)
					{
						Object.Destroy(asset);
					}
				}
			}
		}

		private static Object LoadAsset(string assetBundleName, string assetName, Type type)
		{
			string path = Path.Combine(Path.Combine(AssetsPath, assetBundleName.Replace('/', Path.DirectorySeparatorChar)), assetName + ".json");
			if (!File.Exists(path))
			{
				Debug.LogError("AssetBundleManager: there is no asset '" + assetName + "' in bundle '" + assetBundleName + "' (" + path + ")");
				return null;
			}
			string json = File.ReadAllText(path);
			Object asset;
			if (type == typeof(GameObject))
			{
				// A prefab: an object of its name that outlives scene changes, as assets do.
				GameObject prefab = new GameObject(assetName);
				Object.DontDestroyOnLoad(prefab);
				return prefab;
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type))
			{
				asset = ScriptableObject.CreateInstance(type);
			}
			else
			{
				asset = (Object)Activator.CreateInstance(type);
			}
			try
			{
				JsonUtility.FromJsonOverwrite(json, asset);
				ReadHeldAssets(asset, JObject.Parse(json), 0);
			}
			catch (Exception e)
			{
				Debug.LogError("AssetBundleManager: cannot read asset '" + assetName + "' of bundle '" + assetBundleName + "' as " + type.Name + ": " + e.Message);
				return null;
			}
			asset.name = assetName;
			return asset;
		}

		/// <summary>
		/// The asset's fields that the engine's JSON cannot fill: an object the asset holds (a store item, say, or a blank
		/// stand-in for art) is written inline as its own fields (and "name"); arrays, lists and serializable classes left
		/// out of the JSON are made empty, as the engine's serializer does for a loaded asset.
		/// </summary>
		private static void ReadHeldAssets(object target, JObject data, int depth)
		{
			foreach (FieldInfo field in SerializationRules.SerializedFields(target.GetType()))
			{
				JToken token = data != null ? data[field.Name] : null;
				Type type = field.FieldType;
				if (IsHeldAsset(type))
				{
					if (token is JObject)
					{
						field.SetValue(target, ReadInlineAsset(type, (JObject)token, depth));
					}
					continue;
				}
				bool isList = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
				if (type.IsArray || isList)
				{
					Type elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
					JArray items = token as JArray;
					System.Collections.IList list = (System.Collections.IList)field.GetValue(target);
					if (IsHeldAsset(elementType) && items != null)
					{
						list = type.IsArray ? (System.Collections.IList)Array.CreateInstance(elementType, items.Count) : (System.Collections.IList)Activator.CreateInstance(type);
						for (int i = 0; i < items.Count; i++)
						{
							object item = items[i] is JObject ? ReadInlineAsset(elementType, (JObject)items[i], depth) : null;
							if (type.IsArray)
							{
								list[i] = item;
							}
							else
							{
								list.Add(item);
							}
						}
					}
					else if (list == null)
					{
						list = type.IsArray ? (System.Collections.IList)Array.CreateInstance(elementType, 0) : (System.Collections.IList)Activator.CreateInstance(type);
					}
					else if (IsPlainClass(elementType) && depth < MaxDepth)
					{
						for (int i = 0; i < list.Count; i++)
						{
							if (list[i] != null)
							{
								ReadHeldAssets(list[i], items != null && i < items.Count ? items[i] as JObject : null, depth + 1);
							}
						}
					}
					field.SetValue(target, list);
				}
				else if (IsPlainClass(type) && depth < MaxDepth)
				{
					object value = field.GetValue(target);
					if (value == null)
					{
						value = Activator.CreateInstance(type, true);
						field.SetValue(target, value);
					}
					ReadHeldAssets(value, token as JObject, depth + 1);
				}
			}
		}

		private static Object ReadInlineAsset(Type type, JObject data, int depth)
		{
			Object asset = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : (Object)Activator.CreateInstance(type);
			JsonUtility.FromJsonOverwrite(data.ToString(), asset);
			ReadHeldAssets(asset, data, depth + 1);
			JToken name = data["name"];
			asset.name = name != null ? (string)name : type.Name;
			return asset;
		}

		// A ScriptableObject, or an engine object with nothing to build it from (a shader variant collection, say).
		private static bool IsHeldAsset(Type type)
		{
			return typeof(ScriptableObject).IsAssignableFrom(type)
				|| (typeof(Object).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject) && type.GetConstructor(Type.EmptyTypes) != null);
		}

		private static bool IsPlainClass(Type type)
		{
			return type.IsClass && type != typeof(string) && !typeof(Object).IsAssignableFrom(type) && SerializationRules.IsSerializableType(type, false)
				&& type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
		}

		// The engine's data folder: the setting GAME_ASSETS_PATH, else the nearest assets/ above the program or the working directory.
		private static string FindAssetsPath()
		{
			return Path.GetFullPath(Application.dataPath);
		}
	}
}
