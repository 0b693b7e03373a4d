// Stand-in for UnityEngine.WWW: a web request that this engine does not make; it is done at once, with an error.
namespace UnityEngine
{
	public class WWW : CustomYieldInstruction
	{
		public WWW(string url)
		{
			this.url = url;
			error = "No web requests in this engine stand-in: " + url;
		}

		public string url { get; private set; }

		public string error { get; private set; }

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
