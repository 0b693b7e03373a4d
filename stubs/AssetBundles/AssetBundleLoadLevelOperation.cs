// Stands in for the AssetBundle Manager sample's AssetBundleLoadLevelOperation: the load of a scene, done by the scene manager.
using UnityEngine;

namespace AssetBundles
{
	public class AssetBundleLoadLevelOperation : AssetBundleLoadOperation
	{
		private readonly AsyncOperation _operation;

		internal AssetBundleLoadLevelOperation(AsyncOperation operation)
		{
			_operation = operation;
		}

		public override bool IsDone()
		{
			return _operation == null || _operation.isDone;
		}
	}
}
