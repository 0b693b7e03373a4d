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
			return Update();
		}

		public void Reset()
		{
		}

		/// <summary>
		/// Advances the load; true while it still runs.
		/// </summary>
		public virtual bool Update()
		{
			return !IsDone();
		}

		public abstract bool IsDone();
	}
}
