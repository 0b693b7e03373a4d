using System.Collections;
using System.Collections.Generic;
using AssetBundles;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Loads the game's content through the asset bundle manager: menu and gameplay scenes (bundle
/// "scenes/name", or straight from the build), stages ("stages/level") and each character's menu,
/// gameplay and common bundles ("characters/id/type", holding an AssetBundleInfo named after the
/// character). Keeps which bundles it loaded so that they can be unloaded by character or stage.
/// </summary>
public class AssetBundleLoader : Singleton<AssetBundleLoader>
{
	/// <summary>
	/// A scene of the build loaded without a bundle, seen as a bundle operation by the callers.
	/// </summary>
	private class BuiltInSceneLoadOperation : AssetBundleLoadOperation
	{
		private readonly AsyncOperation _operation;

		public BuiltInSceneLoadOperation(AsyncOperation operation)
		{
			_operation = operation;
		}

		public override bool Update()
		{
			return !IsDone();
		}

		public override bool IsDone()
		{
			return _operation == null || _operation.isDone;
		}
	}

	private readonly HashSet<string> _loadedBundles = new HashSet<string>();

	/// <summary>
	/// Loads the manifest; run it as a coroutine before loading anything.
	/// </summary>
	public IEnumerator Initialize()
	{
		AssetBundleLoadOperation operation = AssetBundleManager.Initialize();
		while (operation != null && !operation.IsDone())
		{
			yield return null;
		}
	}

	/// <summary>
	/// Loads a scene from its bundle, or with fromBuild one that the build holds itself.
	/// </summary>
	public AssetBundleLoadOperation LoadSceneAsync(string sceneName, LoadSceneMode mode, bool fromBuild = false)
	{
		if (fromBuild)
		{
			return new BuiltInSceneLoadOperation(SceneManager.LoadSceneAsync(sceneName, mode));
		}

		return LoadLevel("scenes/" + sceneName.ToLowerInvariant(), sceneName, mode);
	}

	public AssetBundleLoadOperation LoadStageAsync(string level, LoadSceneMode mode)
	{
		return LoadLevel(StageBundleName(level), level, mode);
	}

	public void UnloadStageAssetBundle(string level)
	{
		Unload(StageBundleName(level));
	}

	/// <summary>
	/// Loads one of a character's bundles and its AssetBundleInfo, with the given load priority.
	/// </summary>
	public AssetBundleLoadAssetOperation LoadCharacterAssetBundle(string characterId, CharacterAssetBundleType bundleType, int priority = 0)
	{
		string bundleName = CharacterBundleName(characterId, bundleType);
		_loadedBundles.Add(bundleName);
		return AssetBundleManager.LoadAssetAsync(bundleName, characterId, typeof(AssetBundleInfo), false, priority);
	}

	/// <summary>
	/// Unloads every bundle of the character that this loader loaded.
	/// </summary>
	public void UnloadCharacterAssetBundle(string characterId)
	{
		string prefix = "characters/" + characterId.ToLowerInvariant() + "/";
		List<string> bundles = new List<string>();
		foreach (string bundleName in _loadedBundles)
		{
			if (bundleName.StartsWith(prefix))
			{
				bundles.Add(bundleName);
			}
		}

		for (int i = 0; i < bundles.Count; i++)
		{
			Unload(bundles[i]);
		}
	}

	AssetBundleLoadOperation LoadLevel(string bundleName, string levelName, LoadSceneMode mode)
	{
		_loadedBundles.Add(bundleName);
		return AssetBundleManager.LoadLevelAsync(bundleName, levelName, mode == LoadSceneMode.Additive);
	}

	void Unload(string bundleName)
	{
		if (_loadedBundles.Remove(bundleName))
		{
			AssetBundleManager.UnloadAssetBundle(bundleName, true);
		}
	}

	static string StageBundleName(string level)
	{
		return "stages/" + level.ToLowerInvariant();
	}

	static string CharacterBundleName(string characterId, CharacterAssetBundleType bundleType)
	{
		return "characters/" + characterId.ToLowerInvariant() + "/" + bundleType.ToString().ToLowerInvariant();
	}
}
