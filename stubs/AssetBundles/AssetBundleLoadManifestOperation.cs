// Stands in for the AssetBundle Manager sample's AssetBundleLoadManifestOperation: here, finding the folder that holds the bundles.
namespace AssetBundles
{
	public class AssetBundleLoadManifestOperation : AssetBundleLoadOperation
	{
		public override bool IsDone()
		{
			return true;
		}
	}
}
