// Stand-in for Steamworks.NET's SteamUtils: image lookups; this stand-in holds no images.
namespace Steamworks
{
	public static class SteamUtils
	{
		public static bool GetImageSize(int iImage, out uint pnWidth, out uint pnHeight)
		{
			pnWidth = 0;
			pnHeight = 0;
			return false;
		}

		public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize)
		{
			return false;
		}
	}
}
