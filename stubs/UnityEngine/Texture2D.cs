// Stand-in for Unity's Texture and Texture2D: a real pixel array (row 0 at the bottom, as in Unity), PNG in and out.
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		Color[] pixels;

		public Texture2D() : this(1, 1) { }
		/// <summary>
		/// The format and mipmap arguments are ignored here, while Unity uses them to choose the
		/// texture's storage and mip chain.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format = TextureFormat.RGBA32, bool mipmap = true) => Resize(width, height);

		void Resize(int w, int h)
		{
			width = w;
			height = h;
			pixels = new Color[w * h];
		}

		// Out-of-range coordinates are clamped to the edge.
		public Color GetPixel(int x, int y) => pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];
		public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color; }
		public Color[] GetPixels() => (Color[])pixels.Clone();
		public void SetPixels(Color[] colors) => Array.Copy(colors, pixels, pixels.Length);

		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			var block = new Color[blockWidth * blockHeight];
			// Nothing checks that the block lies inside the texture, so a block past the right
			// edge reads the next row, where Unity reports the rectangle as out of bounds.
			for (int j = 0; j < blockHeight; j++) Array.Copy(pixels, (y + j) * width + x, block, j * blockWidth, blockWidth);
			return block;
		}

		// Nothing to upload: the pixel array is the texture.
		public void Apply() { }

		// 8-bit RGBA PNG of the pixels.
		public byte[] EncodeToPNG()
		{
			var idat = new MemoryStream();
			using (var z = new ZLibStream(idat, CompressionLevel.Fastest, true))
				for (int y = height - 1; y >= 0; y--)
				{
					z.WriteByte(0);
					for (int x = 0; x < width; x++)
					{
						Color c = pixels[y * width + x];
						z.Write(new[] { Byte(c.r), Byte(c.g), Byte(c.b), Byte(c.a) });
					}
				}
			var ihdr = new byte[13];
			BinaryPrimitives.WriteInt32BigEndian(ihdr, width);
			BinaryPrimitives.WriteInt32BigEndian(ihdr.AsSpan(4), height);
			ihdr[8] = 8;
			ihdr[9] = 6;
			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			Chunk(png, "IHDR", ihdr);
			Chunk(png, "IDAT", idat.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static byte Byte(float v) => (byte)Math.Round(Math.Clamp(v, 0f, 1f) * 255);

		static void Chunk(Stream s, string type, byte[] data)
		{
			var b = new byte[data.Length + 12];
			BinaryPrimitives.WriteInt32BigEndian(b, data.Length);
			Encoding.ASCII.GetBytes(type, 0, 4, b, 4);
			data.CopyTo(b, 8);
			uint crc = ~0u;
			for (int i = 4; i < data.Length + 8; i++)
			{
				crc ^= b[i];
				for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320u & (uint)-(int)(crc & 1));
			}
			BinaryPrimitives.WriteUInt32BigEndian(b.AsSpan(data.Length + 8), ~crc);
			s.Write(b);
		}

		// Reads an 8-bit RGB or RGBA PNG (not interlaced) and takes its size; other data leaves the texture as it was.
		public bool LoadImage(byte[] data)
		{
			// JPG data returns false here, while Unity's LoadImage decodes JPG as well.
			if (data == null || data.Length < 33 || Encoding.ASCII.GetString(data, 1, 3) != "PNG") return false;
			int w = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16)), h = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20));
			int bpp = data[25] == 6 ? 4 : data[25] == 2 ? 3 : 0;
			if (data[24] != 8 || bpp == 0 || data[28] != 0) return false;
			var idat = new MemoryStream();
			for (int p = 8; p + 12 <= data.Length; p += BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(p)) + 12)
				if (Encoding.ASCII.GetString(data, p + 4, 4) == "IDAT") idat.Write(data, p + 8, BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(p)));
			idat.Position = 0;
			var raw = new MemoryStream();
			using (var z = new ZLibStream(idat, CompressionMode.Decompress)) z.CopyTo(raw);
			byte[] r = raw.ToArray();
			int stride = w * bpp;
			byte[] prev = new byte[stride], cur = new byte[stride];
			Resize(w, h);
			for (int y = 0; y < h; y++)
			{
				int filter = r[y * (stride + 1)];
				Array.Copy(r, y * (stride + 1) + 1, cur, 0, stride);
				for (int i = 0; i < stride; i++)
				{
					int a = i >= bpp ? cur[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
					int pa = Math.Abs(b - c), pb = Math.Abs(a - c), pc = Math.Abs(a + b - 2 * c);
					cur[i] += (byte)(filter == 1 ? a : filter == 2 ? b : filter == 3 ? (a + b) / 2
						: filter == 4 ? (pa <= pb && pa <= pc ? a : pb <= pc ? b : c) : 0);
				}
				for (int x = 0; x < w; x++)
					pixels[(h - 1 - y) * w + x] = new Color(cur[x * bpp] / 255f, cur[x * bpp + 1] / 255f, cur[x * bpp + 2] / 255f, bpp == 4 ? cur[x * bpp + 3] / 255f : 1);
				(prev, cur) = (cur, prev);
			}
			return true;
		}
	}
}
