// Stand-in for UnityEngine.Texture2D: keeps its size and format; LoadImage keeps the PNG or JPEG bytes and takes the
// image's size from their header (an 8x8 texture and false when they are no image, as Unity); EncodeToPNG gives PNG
// bytes back, or encodes a transparent image of the texture's size (no pixels are kept); PackTextures lays textures out
// in rows in a power-of-two atlas (scaled down to fit maximumAtlasSize) and returns their UV rects. Nothing is drawn.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public class Texture2D : Texture
	{
		private byte[] _image;

		public TextureFormat format;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			mWidth = width;
			mHeight = height;
			this.format = format;
		}

		public bool LoadImage(byte[] data)
		{
			int w;
			int h;
			if (!ImageSize(data, out w, out h))
			{
				mWidth = mHeight = 8;
				_image = null;
				return false;
			}
			mWidth = w;
			mHeight = h;
			_image = (byte[])data.Clone();
			return true;
		}

		public byte[] EncodeToPNG()
		{
			if (_image != null && _image[0] == 0x89)
			{
				return (byte[])_image.Clone();
			}
			byte[] raw = new byte[mHeight * (1 + mWidth * 4)];
			MemoryStream idat = new MemoryStream();
			using (ZLibStream z = new ZLibStream(idat, CompressionLevel.Optimal, true))
			{
				z.Write(raw, 0, raw.Length);
			}
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
			byte[] ihdr = new byte[13];
			PutBE(ihdr, 0, mWidth);
			PutBE(ihdr, 4, mHeight);
			ihdr[8] = 8;
			ihdr[9] = 6;
			Chunk(png, "IHDR", ihdr);
			Chunk(png, "IDAT", idat.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize)
		{
			Rect[] rects = new Rect[textures.Length];
			for (float scale = 1f; scale > 1e-4f; scale *= 0.5f)
			{
				for (int size = 1; size <= maximumAtlasSize; size *= 2)
				{
					if (Shelve(textures, padding, scale, size, rects))
					{
						mWidth = mHeight = size;
						_image = null;
						for (int i = 0; i < rects.Length; i++)
						{
							rects[i] = new Rect(rects[i].x / size, rects[i].y / size, rects[i].width / size, rects[i].height / size);
						}
						return rects;
					}
				}
			}
			return rects;
		}

		// Rows of textures, tallest first, in a size x size square; false when they do not fit.
		private static bool Shelve(Texture2D[] textures, int padding, float scale, int size, Rect[] rects)
		{
			int[] order = new int[textures.Length];
			for (int i = 0; i < order.Length; i++)
			{
				order[i] = i;
			}
			Array.Sort(order, (a, b) => Height(textures[b]).CompareTo(Height(textures[a])));
			int x = 0;
			int y = 0;
			int rowHeight = 0;
			foreach (int i in order)
			{
				int w = textures[i] != null ? Math.Max(1, (int)(textures[i].width * scale)) : 0;
				int h = textures[i] != null ? Math.Max(1, (int)(textures[i].height * scale)) : 0;
				if (x + w > size)
				{
					x = 0;
					y += rowHeight + padding;
					rowHeight = 0;
				}
				if (x + w > size || y + h > size)
				{
					return false;
				}
				rects[i] = new Rect(x, y, w, h);
				x += w + padding;
				rowHeight = Math.Max(rowHeight, h);
			}
			return true;
		}

		private static int Height(Texture2D t)
		{
			return t != null ? t.height : 0;
		}

		private static bool ImageSize(byte[] d, out int w, out int h)
		{
			w = h = 0;
			if (d == null)
			{
				return false;
			}
			if (d.Length >= 24 && d[0] == 0x89 && d[1] == 0x50 && d[2] == 0x4E && d[3] == 0x47)
			{
				w = GetBE(d, 16, 4);
				h = GetBE(d, 20, 4);
				return w > 0 && h > 0;
			}
			if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8)
			{
				return false;
			}
			int i = 2;
			while (i + 9 < d.Length && d[i] == 0xFF)
			{
				int m = d[i + 1];
				if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
				{
					h = GetBE(d, i + 5, 2);
					w = GetBE(d, i + 7, 2);
					return w > 0 && h > 0;
				}
				i += m == 0xFF ? 1 : 2 + GetBE(d, i + 2, 2);
			}
			return false;
		}

		private static int GetBE(byte[] d, int at, int count)
		{
			int v = 0;
			for (int i = 0; i < count; i++)
			{
				v = (v << 8) | d[at + i];
			}
			return v;
		}

		private static void PutBE(byte[] d, int at, int v)
		{
			d[at] = (byte)(v >> 24);
			d[at + 1] = (byte)(v >> 16);
			d[at + 2] = (byte)(v >> 8);
			d[at + 3] = (byte)v;
		}

		private static void Chunk(Stream s, string type, byte[] data)
		{
			byte[] buf = new byte[12 + data.Length];
			PutBE(buf, 0, data.Length);
			for (int i = 0; i < 4; i++)
			{
				buf[4 + i] = (byte)type[i];
			}
			Array.Copy(data, 0, buf, 8, data.Length);
			PutBE(buf, 8 + data.Length, (int)Crc32.Compute(buf, 4, 4 + data.Length));
			s.Write(buf, 0, buf.Length);
		}
	}
}
