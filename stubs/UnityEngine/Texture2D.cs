// Stand-in for UnityEngine.Texture2D (Unity 4): a texture that keeps its pixels (row 0 at the bottom) in memory.
// EncodeToPNG writes a real PNG file image of them and LoadImage reads one back (8-bit PNGs, as EncodeToPNG writes).
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum TextureFormat
	{
		Alpha8 = 1,
		RGB24 = 3,
		ARGB32 = 5
	}

	public class Texture2D : Texture
	{
		internal TextureFormat format;
		internal bool mipmap;
		internal Color[] pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			texWidth = width;
			texHeight = height;
			this.format = format;
			this.mipmap = mipmap;
			pixels = new Color[width * height];
		}

		internal void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= texWidth || y >= texHeight) return;
			pixels[y * texWidth + x] = Stored(color);
		}

		// An array longer than the texture fills it from its start; a shorter one is refused.
		public void SetPixels(Color[] colors)
		{
			if (colors == null || colors.Length < pixels.Length)
				throw new ArgumentException("Texture2D.SetPixels: size of data to be filled was larger than the size of data available in the source array (" + texWidth + "x" + texHeight + ")");
			for (int i = 0; i < pixels.Length; i++) pixels[i] = Stored(colors[i]);
		}

		public void SetPixels32(Color32[] colors)
		{
			if (colors == null || colors.Length != pixels.Length)
				throw new ArgumentException("Texture2D.SetPixels32: array size does not match the texture (" + texWidth + "x" + texHeight + ")");
			for (int i = 0; i < colors.Length; i++) pixels[i] = Stored((Color)colors[i]);
		}

		// An Alpha8 texture keeps only alpha; its colour channels read as white.
		Color Stored(Color c)
		{
			if (format == TextureFormat.Alpha8) return new Color(1f, 1f, 1f, c.a);
			if (format == TextureFormat.RGB24) return new Color(c.r, c.g, c.b, 1f);
			return c;
		}

		/// <summary>
		/// Pixels are stored as soon as they are set, so Apply has nothing to upload here. Unlike
		/// Unity, it builds no mipmaps, and updateMipmaps is ignored.
		/// </summary>
		public void Apply() { }

		public void Apply(bool updateMipmaps) { }

		// Copies from the active RenderTexture (or the screen, on which nothing is drawn: black).
		public void ReadPixels(Rect source, int destX, int destY)
		{
			RenderTexture rt = RenderTexture.active;
			int sx = (int)source.x, sy = (int)source.y, w = (int)source.width, h = (int)source.height;
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
				{
					Color c = rt != null ? rt.PixelAt(sx + x, sy + y) : new Color(0f, 0f, 0f, 1f);
					SetPixel(destX + x, destY + y, c);
				}
		}

		public byte[] EncodeToPNG()
		{
			bool alpha = format != TextureFormat.RGB24;
			int channels = alpha ? 4 : 3;
			int stride = texWidth * channels + 1;
			byte[] raw = new byte[stride * texHeight];
			for (int row = 0; row < texHeight; row++)
			{
				int y = texHeight - 1 - row;
				int o = row * stride;
				raw[o++] = 0;
				for (int x = 0; x < texWidth; x++)
				{
					Color c = pixels[y * texWidth + x];
					raw[o++] = ToByte(c.r);
					raw[o++] = ToByte(c.g);
					raw[o++] = ToByte(c.b);
					if (alpha) raw[o++] = ToByte(c.a);
				}
			}
			MemoryStream z = new MemoryStream();
			using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw, 0, raw.Length);

			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			byte[] ihdr = new byte[13];
			PutInt(ihdr, 0, texWidth);
			PutInt(ihdr, 4, texHeight);
			ihdr[8] = 8;
			ihdr[9] = (byte)(alpha ? 6 : 2);
			WriteChunk(png, "IHDR", ihdr);
			WriteChunk(png, "IDAT", z.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		// Reads an 8-bit, non-interlaced greyscale, RGB, grey+alpha or RGBA PNG; the texture takes its size.
		public bool LoadImage(byte[] data)
		{
			// Unity's LoadImage also decodes JPG, palette, 16-bit and interlaced PNGs. In this
			// stub, any of those returns false and leaves the texture as it was.
			try
			{
				if (data == null || data.Length < 8 || data[0] != 137 || data[1] != 80 || data[2] != 78 || data[3] != 71) return false;
				int pos = 8, w = 0, h = 0, colorType = 0, bitDepth = 0, interlace = 0;
				MemoryStream idat = new MemoryStream();
				while (pos + 8 <= data.Length)
				{
					int len = GetInt(data, pos);
					string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
					int start = pos + 8;
					if (type == "IHDR")
					{
						w = GetInt(data, start);
						h = GetInt(data, start + 4);
						bitDepth = data[start + 8];
						colorType = data[start + 9];
						interlace = data[start + 12];
					}
					else if (type == "IDAT") idat.Write(data, start, len);
					else if (type == "IEND") break;
					pos = start + len + 4;
				}
				int channels = colorType == 0 ? 1 : colorType == 2 ? 3 : colorType == 4 ? 2 : colorType == 6 ? 4 : 0;
				if (bitDepth != 8 || channels == 0 || interlace != 0 || w <= 0 || h <= 0) return false;
				idat.Position = 0;
				MemoryStream rawStream = new MemoryStream();
				using (ZLibStream zs = new ZLibStream(idat, CompressionMode.Decompress)) zs.CopyTo(rawStream);
				byte[] raw = rawStream.ToArray();
				int stride = w * channels;
				if (raw.Length < (stride + 1) * h) return false;
				byte[] prev = new byte[stride];
				byte[] cur = new byte[stride];
				Color[] result = new Color[w * h];
				for (int row = 0; row < h; row++)
				{
					int o = row * (stride + 1);
					byte filter = raw[o];
					for (int i = 0; i < stride; i++)
					{
						int a = i >= channels ? cur[i - channels] : 0;
						int b = prev[i];
						int c = i >= channels ? prev[i - channels] : 0;
						int x = raw[o + 1 + i];
						switch (filter)
						{
							case 1: x += a; break;
							case 2: x += b; break;
							case 3: x += (a + b) / 2; break;
							case 4: x += Paeth(a, b, c); break;
						}
						cur[i] = (byte)x;
					}
					int y = h - 1 - row;
					for (int px = 0; px < w; px++)
					{
						int q = px * channels;
						float r, g, bl, al = 1f;
						if (channels <= 2) { r = g = bl = cur[q] / 255f; if (channels == 2) al = cur[q + 1] / 255f; }
						else { r = cur[q] / 255f; g = cur[q + 1] / 255f; bl = cur[q + 2] / 255f; if (channels == 4) al = cur[q + 3] / 255f; }
						result[y * w + px] = new Color(r, g, bl, al);
					}
					byte[] t = prev; prev = cur; cur = t;
				}
				// Only the size and pixels change, and format and mipmap stay as constructed.
				// Unity, by contrast, switches a texture loaded from PNG to ARGB32. Loaded colours
				// skip Stored, so an RGB24 texture keeps the file's alpha in pixels until
				// EncodeToPNG drops it.
				texWidth = w;
				texHeight = h;
				pixels = result;
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		static int Paeth(int a, int b, int c)
		{
			int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
			if (pa <= pb && pa <= pc) return a;
			return pb <= pc ? b : c;
		}

		static byte ToByte(float f)
		{
			return (byte)Math.Clamp((int)Math.Round(f * 255f), 0, 255);
		}

		static void PutInt(byte[] b, int o, int v)
		{
			b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v;
		}

		static int GetInt(byte[] b, int o)
		{
			return (b[o] << 24) | (b[o + 1] << 16) | (b[o + 2] << 8) | b[o + 3];
		}

		static void WriteChunk(Stream s, string type, byte[] body)
		{
			byte[] head = new byte[8];
			PutInt(head, 0, body.Length);
			byte[] typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
			Array.Copy(typeBytes, 0, head, 4, 4);
			s.Write(head, 0, 8);
			s.Write(body, 0, body.Length);
			uint crc = Crc32(typeBytes, 0xFFFFFFFFu);
			crc = Crc32(body, crc) ^ 0xFFFFFFFFu;
			byte[] tail = new byte[4];
			PutInt(tail, 0, (int)crc);
			s.Write(tail, 0, 4);
		}

		static uint[] crcTable;

		static uint Crc32(byte[] data, uint crc)
		{
			if (crcTable == null)
			{
				uint[] table = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					table[n] = c;
				}
				crcTable = table;
			}
			foreach (byte b in data) crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
			return crc;
		}
	}
}
