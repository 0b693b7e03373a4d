// Stand-in for UnityEngine.Screen, Resolution and Cursor: a display that keeps the mode it is set to; nothing is shown.
namespace UnityEngine
{
	public struct Resolution
	{
		public int width { get; set; }

		public int height { get; set; }

		public int refreshRate { get; set; }

		public override string ToString()
		{
			return width + " x " + height + " @ " + refreshRate + "Hz";
		}
	}

	public static class Screen
	{
		private static Resolution _desktop = new Resolution { width = 1920, height = 1080, refreshRate = 60 };
		private static int _width = 1920;
		private static int _height = 1080;

		public static int width
		{
			get { return _width; }
		}

		public static int height
		{
			get { return _height; }
		}

		// Unknown without a display, which the engine reports as 0.
		public static float dpi
		{
			get { return 0f; }
		}

		public static bool fullScreen { get; set; } = true;

		public static Resolution currentResolution
		{
			get { return _desktop; }
		}

		public static Resolution[] resolutions
		{
			get { return new[] { _desktop }; }
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			_width = width;
			_height = height;
			fullScreen = fullscreen;
		}
	}

	public static class Cursor
	{
		public static bool visible { get; set; } = true;
	}
}
