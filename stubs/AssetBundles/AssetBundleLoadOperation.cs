// Stands in for the AssetBundle Manager sample's AssetBundleLoadOperation: a load that a coroutine can yield on until it is done.
using System.Collections;

namespace AssetBundles
{
	public abstract class AssetBundleLoadOperation : IEnumerator
	{
		public object Current
		{
			get { return null; }
		}

		/// <summary>
		/// Keeps a yielding coroutine waiting while the load runs.
		/// </summary>
		public bool MoveNext()
		{
			return !IsDone();
		}

		public void Reset()
		{
		}

		public abstract bool IsDone();
	}
}
