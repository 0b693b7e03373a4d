// Stand-in for UnityEngine.Texture, Texture2D and RenderTexture: sizes and pixels kept in memory, no GPU.
namespace UnityEngine
{
	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
		private Color[] _pixels;

		// A blank placeholder, as made for missing art.
		private Texture2D()
			: this(0, 0)
		{
		}

		public Texture2D(int width, int height)
			: this(width, height, TextureFormat.RGBA32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			base.width = width;
			base.height = height;
			_pixels = new Color[width * height];
		}

		public Color GetPixel(int x, int y)
		{
			return _pixels.Length > 0 ? _pixels[Index(x, y)] : Color.clear;
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (_pixels.Length > 0)
			{
				_pixels[Index(x, y)] = color;
			}
		}

		// Raw RGBA32 bytes, row by row from the bottom.
		public void LoadRawTextureData(byte[] data)
		{
			if (data.Length < _pixels.Length * 4)
			{
				throw new System.ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
			}
			for (int i = 0; i < _pixels.Length; i++)
			{
				_pixels[i] = new Color32(data[i * 4], data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3]);
			}
		}

		// Uploads to the GPU in the engine; nothing to do here.
		public void Apply()
		{
		}

		// Coordinates clamp to the edge, as the default wrap mode does.
		private int Index(int x, int y)
		{
			x = Mathf.Clamp(x, 0, width - 1);
			y = Mathf.Clamp(y, 0, height - 1);
			return y * width + x;
		}
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth)
			: this(width, height, depth, RenderTextureFormat.Default)
		{
		}

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			base.width = width;
			base.height = height;
		}

		public bool Create()
		{
			return true;
		}

		public void Release()
		{
		}
	}

	// Stand-in for UnityEngine.Graphics: there is no GPU, so draws do nothing.
	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest, Material mat)
		{
		}
	}
}
