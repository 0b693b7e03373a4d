// Stands in for the AssetBundle Manager sample's AssetBundleLoadAssetOperation: the load of one asset from a bundle.
using UnityEngine;

namespace AssetBundles
{
	public class AssetBundleLoadAssetOperation : AssetBundleLoadOperation
	{
		private readonly Object _asset;

		internal AssetBundleLoadAssetOperation(Object asset)
		{
			_asset = asset;
		}

		public override bool IsDone()
		{
			return true;
		}

		/// <summary>
		/// The loaded asset; null when it failed to load or is not a T.
		/// </summary>
		public T GetAsset<T>() where T : Object
		{
			return _asset as T;
		}
	}
}
