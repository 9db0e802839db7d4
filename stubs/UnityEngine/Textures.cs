// Stand-in for the Unity engine: textures keep their size and pixels; Graphics.Blit draws nothing.
using System;

namespace UnityEngine
{
	public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public class Texture : Object
	{
		protected int m_Width;
		protected int m_Height;

		public virtual int width { get { return m_Width; } }
		public virtual int height { get { return m_Height; } }
	}

	public class Texture2D : Texture
	{
		Color[] m_Pixels = new Color[0];
		readonly TextureFormat m_Format;

		// For loaders that create assets by type.
		internal Texture2D() { }

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			m_Width = width;
			m_Height = height;
			m_Format = textureFormat;
			m_Pixels = new Color[width * height];
		}

		public TextureFormat format { get { return m_Format; } }

		/// <summary>Copies the colours row by row from the bottom-left pixel.</summary>
		public void SetPixels(Color[] colors)
		{
			Array.Copy(colors, m_Pixels, Math.Min(colors.Length, m_Pixels.Length));
		}

		public Color[] GetPixels() { return (Color[])m_Pixels.Clone(); }

		public void Apply() { }

		/// <summary>Reads the screen, where nothing is drawn: the area gets the main camera's background colour (black without one).</summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			Camera cam = Camera.main;
			Color fill = cam != null ? cam.backgroundColor : new Color(0f, 0f, 0f, 1f);
			fill.a = 1f;
			int w = (int)source.width, h = (int)source.height;
			for (int y = destY; y < Math.Min(destY + h, m_Height); y++)
			{
				for (int x = destX; x < Math.Min(destX + w, m_Width); x++)
				{
					if (x >= 0 && y >= 0) m_Pixels[y * m_Width + x] = fill;
				}
			}
		}

		/// <summary>Not JPEG: the stand-in's own plain encoding, "RGB24" + width + height (int32 LE) + 3 bytes per pixel.</summary>
		public byte[] EncodeToJPG()
		{
			byte[] bytes = new byte[5 + 8 + m_Pixels.Length * 3];
			System.Text.Encoding.ASCII.GetBytes("RGB24").CopyTo(bytes, 0);
			BitConverter.GetBytes(m_Width).CopyTo(bytes, 5);
			BitConverter.GetBytes(m_Height).CopyTo(bytes, 9);
			for (int i = 0; i < m_Pixels.Length; i++)
			{
				bytes[13 + i * 3] = ToByte(m_Pixels[i].r);
				bytes[14 + i * 3] = ToByte(m_Pixels[i].g);
				bytes[15 + i * 3] = ToByte(m_Pixels[i].b);
			}
			return bytes;
		}

		static byte ToByte(float v) { return (byte)Math.Round(Math.Max(0f, Math.Min(1f, v)) * 255f); }
	}

	public class RenderTexture : Texture
	{
		internal RenderTexture() { }

		public RenderTexture(int width, int height, int depth)
		{
			m_Width = width;
			m_Height = height;
		}
	}

	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) { }
	}
}
