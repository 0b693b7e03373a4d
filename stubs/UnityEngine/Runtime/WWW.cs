// Stand-in for UnityEngine.WWW: a web request that this engine does not make; it is done at once.
namespace UnityEngine
{
	public class WWW : CustomYieldInstruction
	{
		public WWW(string url)
		{
		}

		public bool isDone
		{
			get { return true; }
		}

		public override bool keepWaiting
		{
			get { return !isDone; }
		}

		// Nothing was downloaded, so the texture keeps what it holds.
		public void LoadImageIntoTexture(Texture2D texture)
		{
		}
	}
}
