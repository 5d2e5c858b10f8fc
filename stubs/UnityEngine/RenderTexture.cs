// Stand-in for Unity's RenderTexture (the engine is not served by any registry): holds its size and a cleared pixel buffer; nothing renders into it.

namespace UnityEngine
{
	public class RenderTexture : Texture
	{
		private Color[] _pixels;

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
		{
			this.width = width;
			this.height = height;
			_pixels = new Color[width * height];
		}

		public static RenderTexture active { get; set; }

		public int antiAliasing { get; set; } = 1;

		internal Color GetPixel(int x, int y) => x >= 0 && y >= 0 && x < width && y < height ? _pixels[y * width + x] : default(Color);
	}
}
