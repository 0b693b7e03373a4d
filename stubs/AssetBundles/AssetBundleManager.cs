// Stands in for the AssetBundle Manager sample's AssetBundleManager: loads the asset <asset> of bundle <bundle> from
// assets/<bundle>/<asset>.json (its fields as JSON) and scenes through the scene manager.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
		private static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();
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
			string path = AssetPath(assetBundleName, assetName);
			if (!File.Exists(path))
			{
				Debug.LogError("AssetBundleManager: there is no asset '" + assetName + "' in bundle '" + assetBundleName + "' (" + path + ")");
				return null;
			}
			try
			{
				JObject data = ReadJson(path);
				Object asset = IsSceneObject(type) ? BuildPrefab(type, data, assetName) : ReadInlineAsset(type, data, 0, null);
				asset.name = assetName;
				return asset;
			}
			catch (Exception e)
			{
				Debug.LogError("AssetBundleManager: cannot read asset '" + assetName + "' of bundle '" + assetBundleName + "' as " + type.Name + ": " + e.Message);
				return null;
			}
		}

		private static string AssetPath(string assetBundleName, string assetName)
		{
			return Path.Combine(Path.Combine(AssetsPath, assetBundleName.Replace('/', Path.DirectorySeparatorChar)), assetName + ".json");
		}

		/// <summary>
		/// The asset file's JSON, where an object that names a "base" ("bundle/asset") is that asset's JSON with the
		/// object's own keys over it, and its "components" and "children" added to the base's, as a prefab variant is (a
		/// component with "replaces" takes the place of the base's component of that type).
		/// </summary>
		private static JObject ReadJson(string path)
		{
			return (JObject)WithBases(JToken.Parse(File.ReadAllText(path)));
		}

		private static JToken WithBases(JToken token)
		{
			JObject data = token as JObject;
			if (data == null)
			{
				JArray items = token as JArray;
				for (int i = 0; items != null && i < items.Count; i++)
				{
					items[i] = WithBases(items[i]);
				}
				return token;
			}
			foreach (JProperty property in new List<JProperty>(data.Properties()))
			{
				property.Value = WithBases(property.Value);
			}
			JToken baseName = data["base"];
			if (baseName == null)
			{
				return data;
			}
			JObject merged = ReadJson(Path.Combine(AssetsPath, ((string)baseName).Replace('/', Path.DirectorySeparatorChar) + ".json"));
			data.Remove("base");
			MergeInto(merged, data);
			return merged;
		}

		/// <summary>
		/// A variant's fields over its base's, as a prefab variant or an asset built on another overrides them: an object
		/// merges into the base's object of that name; in an array of objects, an item with the "name" of a base item (a
		/// child, a move) merges into it and other items are added, and a component that names the base's component it
		/// takes the place of ("replaces": its type), as a class of its own derived from that one, keeps that component's
		/// place and fields, others being added; any other value replaces the base's.
		/// </summary>
		private static void MergeInto(JObject merged, JObject data)
		{
			foreach (JProperty property in data.Properties())
			{
				JArray added = property.Value as JArray;
				JArray own = merged[property.Name] as JArray;
				JObject addedObject = property.Value as JObject;
				JObject ownObject = merged[property.Name] as JObject;
				if (addedObject != null && ownObject != null)
				{
					MergeInto(ownObject, addedObject);
				}
				else if (added != null && own != null && (property.Name == "components" || added.Count > 0 && added.All(item => item is JObject && item["name"] != null)))
				{
					foreach (JObject item in added)
					{
						string key = property.Name == "components" ? "replaces" : "name";
						string match = key == "replaces" ? "type" : "name";
						JObject replaced = item[key] == null ? null : own.OfType<JObject>().FirstOrDefault(part => (string)part[match] == (string)item[key]);
						if (replaced == null)
						{
							own.Add(item);
							continue;
						}
						MergeInto(replaced, item);
						replaced.Remove("replaces");
					}
				}
				else
				{
					merged[property.Name] = property.Value;
				}
			}
		}

		/// <summary>
		/// A prefab from its JSON: a GameObject ("name", "active", "layer", "tag", "position", "rotation" as Euler angles,
		/// "scale") with its "components" (each its "type" and serialized fields) and "children" (objects of the same
		/// form). A field that holds an object of the prefab itself writes { "ref": "Child/Grandchild" } ("" for the
		/// root). The prefab is an asset: it is in no scene, and Instantiate makes live copies. Asked for as a component,
		/// the root gets that component where it has none, so { "name": "X" } is a blank placeholder.
		/// </summary>
		private static Object BuildPrefab(Type type, JObject data, string name)
		{
			GameObject root = EngineLoop.CreatePrefab(data["name"] != null ? (string)data["name"] : name);
			List<Action> links = new List<Action>();
			if (type != typeof(GameObject) && !typeof(Transform).IsAssignableFrom(type))
			{
				root.AddComponent(type);
			}
			BuildObject(root, data, root, links);
			foreach (Action link in links)
			{
				link();
			}
			return type == typeof(GameObject) ? (Object)root : root.GetComponent(type);
		}

		private static void BuildObject(GameObject go, JObject data, GameObject root, List<Action> links)
		{
			go.layer = data["layer"] != null ? (int)data["layer"] : 0;
			if (data["tag"] != null)
			{
				go.tag = (string)data["tag"];
			}
			Transform t = go.transform;
			t.localPosition = data["position"] != null ? data["position"].ToObject<Vector3>() : Vector3.zero;
			t.localEulerAngles = data["rotation"] != null ? data["rotation"].ToObject<Vector3>() : Vector3.zero;
			t.localScale = data["scale"] != null ? data["scale"].ToObject<Vector3>() : Vector3.one;
			foreach (JToken child in data["children"] ?? new JArray())
			{
				GameObject childObject = new GameObject((string)child["name"], false);
				childObject.transform.SetParent(t, false);
				BuildObject(childObject, (JObject)child, root, links);
			}
			List<Component> read = new List<Component>();
			foreach (JToken item in data["components"] ?? new JArray())
			{
				JObject fields = (JObject)item;
				Type componentType = FindType((string)fields["type"]);
				// What a component requires is added with it; a listed one fills that one.
				Component component = go.GetComponent(componentType);
				if (component == null || component.GetType() != componentType)
				{
					component = go.AddComponent(componentType);
				}
				Read(component, fields, 0, root, links);
				read.Add(component);
			}
			// The others (added as required, or as the placeholder's own) get the defaults a loaded prefab has.
			foreach (Component component in go.ComponentList.ToArray())
			{
				if (!read.Contains(component) && !(component is Transform))
				{
					ReadHeldAssets(component, null, 0, root, links);
				}
			}
			if (data["active"] != null && !(bool)data["active"])
			{
				go.SetActive(false);
			}
		}

		// A serialized object's fields from JSON; an engine object's settable properties too (an engine object among them, as a
		// field holds one), as its inspector shows them.
		private static void Read(object target, JObject data, int depth, GameObject root, List<Action> links)
		{
			JsonUtility.FromJsonOverwrite(data.ToString(), target);
			if (target.GetType().Assembly == typeof(Object).Assembly)
			{
				foreach (JProperty property in data.Properties())
				{
					PropertyInfo info = target.GetType().GetProperty(property.Name, BindingFlags.Instance | BindingFlags.Public);
					if (info != null && info.CanWrite && info.DeclaringType != typeof(Object) && !typeof(Object).IsAssignableFrom(info.PropertyType))
					{
						info.SetValue(target, property.Value.ToObject(info.PropertyType));
					}
					else if (info != null && info.CanWrite && property.Value is JObject)
					{
						ReadReference(info.PropertyType, (JObject)property.Value, depth, root, links, delegate (Object value) { info.SetValue(target, value); });
					}
					else if (info == null && target is Material && property.Name.StartsWith("_"))
					{
						// A material's float properties (its shader's, named as "_VertexOffset" is), as the asset saves them.
						((Material)target).SetFloat(property.Name, (float)property.Value);
					}
				}
			}
			ReadHeldAssets(target, data, depth, root, links);
		}

		/// <summary>
		/// The asset's fields that the engine's JSON cannot fill: an object the asset holds (a store item, say, or a blank
		/// stand-in for art) is written inline as its own fields (and "name", and "type" where the field's type is a
		/// base class); a prefab or a component of one as a prefab (see BuildPrefab); another asset of a bundle, shared,
		/// as { "bundle": ..., "asset": ... }. Arrays, lists and serializable classes left out of the JSON are made
		/// empty, as the engine's serializer does for a loaded asset.
		/// </summary>
		private static void ReadHeldAssets(object target, JObject data, int depth, GameObject root, List<Action> links)
		{
			foreach (FieldInfo field in SerializationRules.SerializedFields(target.GetType()))
			{
				JToken token = data != null ? data[field.Name] : null;
				Type type = field.FieldType;
				if (typeof(Object).IsAssignableFrom(type))
				{
					if (token is JObject)
					{
						ReadReference(type, (JObject)token, depth, root, links, delegate (Object value) { field.SetValue(target, value); });
					}
					continue;
				}
				bool isList = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
				if (type.IsArray || isList)
				{
					Type elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
					JArray items = token as JArray;
					System.Collections.IList list = (System.Collections.IList)field.GetValue(target);
					if (typeof(Object).IsAssignableFrom(elementType) && items != null)
					{
						list = type.IsArray ? (System.Collections.IList)Array.CreateInstance(elementType, items.Count) : (System.Collections.IList)Activator.CreateInstance(type);
						for (int i = 0; i < items.Count; i++)
						{
							if (!type.IsArray)
							{
								list.Add(null);
							}
							if (items[i] is JObject)
							{
								int index = i;
								System.Collections.IList held = list;
								ReadReference(elementType, (JObject)items[i], depth, root, links, delegate (Object value) { held[index] = value; });
							}
						}
					}
					else if (list == null)
					{
						list = type.IsArray ? (System.Collections.IList)Array.CreateInstance(elementType, 0) : (System.Collections.IList)Activator.CreateInstance(type);
					}
					else if ((IsPlainClass(elementType) || IsPlainStruct(elementType)) && depth < MaxDepth)
					{
						for (int i = 0; i < list.Count; i++)
						{
							object element = list[i];
							if (element != null)
							{
								ReadHeldAssets(element, items != null && i < items.Count ? items[i] as JObject : null, depth + 1, root, links);
								if (elementType.IsValueType)
								{
									// A struct is read as a copy, put back once the prefab's own objects are linked into it.
									int index = i;
									System.Collections.IList held = list;
									list[i] = element;
									links.Add(delegate { held[index] = element; });
								}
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
					ReadHeldAssets(value, token as JObject, depth + 1, root, links);
				}
			}
		}

		// An engine object written in a field: an object of the prefab being built, another bundle's asset, a prefab or
		// a held asset (inline).
		private static void ReadReference(Type type, JObject data, int depth, GameObject root, List<Action> links, Action<Object> set)
		{
			if (data["ref"] != null)
			{
				string path = (string)data["ref"];
				links.Add(delegate { set(FindInPrefab(root, path, type)); });
			}
			else if (data["bundle"] != null)
			{
				Type assetType = data["type"] != null ? FindType((string)data["type"]) : type;
				set(LoadAssetAsync((string)data["bundle"], (string)data["asset"], assetType).GetAsset<Object>());
			}
			else if (IsSceneObject(type))
			{
				set(BuildPrefab(type, data, type.Name));
			}
			else if (data["type"] != null || IsHeldAsset(type))
			{
				set(ReadInlineAsset(data["type"] != null ? FindType((string)data["type"]) : type, data, depth, root));
			}
		}

		private static Object ReadInlineAsset(Type type, JObject data, int depth, GameObject root)
		{
			if (IsSceneObject(type))
			{
				return BuildPrefab(type, data, type.Name);
			}
			Object asset = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : (Object)Activator.CreateInstance(type, true);
			List<Action> links = new List<Action>();
			Read(asset, data, depth + 1, root, links);
			foreach (Action link in links)
			{
				link();
			}
			JToken name = data["name"];
			asset.name = name != null ? (string)name : type.Name;
			return asset;
		}

		private static Object FindInPrefab(GameObject root, string path, Type type)
		{
			Transform found = root.transform;
			foreach (string part in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
			{
				Transform next = null;
				for (int i = 0; i < found.childCount && next == null; i++)
				{
					if (found.GetChild(i).name == part)
					{
						next = found.GetChild(i);
					}
				}
				if (next == null)
				{
					throw new ArgumentException("no object '" + path + "' in prefab '" + root.name + "'");
				}
				found = next;
			}
			return type == typeof(GameObject) ? (Object)found.gameObject : found.GetComponent(type);
		}

		// A type of the game or of the stand-ins by its name.
		private static Type FindType(string name)
		{
			Type found;
			if (!_types.TryGetValue(name, out found))
			{
				foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
				{
					found = assembly.GetType(name) ?? assembly.GetType("UnityEngine." + name);
					if (found != null)
					{
						break;
					}
				}
				if (found == null)
				{
					throw new ArgumentException("no type '" + name + "'");
				}
				_types[name] = found;
			}
			return found;
		}

		// A GameObject, or a component of one: made as a prefab.
		private static bool IsSceneObject(Type type)
		{
			return type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type);
		}

		// A ScriptableObject, or an engine object with nothing to build it from (a shader variant collection, say).
		private static bool IsHeldAsset(Type type)
		{
			return typeof(ScriptableObject).IsAssignableFrom(type)
				|| (typeof(Object).IsAssignableFrom(type) && !IsSceneObject(type) && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null);
		}

		// A struct of the game's own, as a move's custom parameter is, that may hold engine objects.
		private static bool IsPlainStruct(Type type)
		{
			return type.IsValueType && !type.IsPrimitive && !type.IsEnum && type.Assembly != typeof(Object).Assembly && SerializationRules.IsSerializableType(type, false);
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
