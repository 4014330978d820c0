// Stand-in of the engine's API (no engine runs here, and nothing is drawn): Texture, Texture2D holding
// its pixels (set, read, packed, encoded to PNG and JPG), RenderTexture holding what is blitted into it.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine {
	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
	public enum RenderTextureFormat { ARGB32 = 0, RGB565 = 4, Default = 7 }
	public enum TextureWrapMode { Clamp = 1 }
	public enum FilterMode { Bilinear = 1 }

	public class Texture : Object {
		internal int m_Width, m_Height;
		internal Color[] m_Pixels = new Color[0];
		public virtual int width { get => m_Width; set => m_Width = value; }
		public virtual int height { get => m_Height; set => m_Height = value; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; }
		internal void Allocate(int w, int h) { m_Width = w; m_Height = h; m_Pixels = new Color[Math.Max(0, w * h)]; }
		internal override Object CloneAsset() {
			var copy = (Texture)MemberwiseClone();
			copy.m_Pixels = (Color[])m_Pixels.Clone();
			return copy;
		}
	}

	public class Texture2D : Texture {
		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }
		/// <summary>
		/// format and mipmap are ignored: every texture keeps full Color values and no mip levels.
		/// Unlike Unity, an RGB24 or Alpha8 texture still holds all four channels, and miplevel
		/// arguments select nothing.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { Allocate(width, height); }

		int Wrap(int v, int size) => wrapMode == TextureWrapMode.Clamp ? Mathf.Clamp(v, 0, size - 1) : ((v % size) + size) % size;
		public Color GetPixel(int x, int y) => m_Width == 0 || m_Height == 0 ? Color.clear : m_Pixels[Wrap(y, m_Height) * m_Width + Wrap(x, m_Width)];
		public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < m_Width && y < m_Height) m_Pixels[y * m_Width + x] = color; }
		public Color GetPixelBilinear(float u, float v) {
			float x = u * m_Width - 0.5f, y = v * m_Height - 0.5f;
			int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y);
			float fx = x - x0, fy = y - y0;
			return Color.Lerp(Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx), Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx), fy);
		}
		public Color[] GetPixels() => (Color[])m_Pixels.Clone();
		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight, int miplevel) {
			var block = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++) block[j * blockWidth + i] = GetPixel(x + i, y + j);
			return block;
		}
		public void SetPixels(Color[] colors) => SetPixels(colors, 0);
		public void SetPixels(Color[] colors, int miplevel) => SetPixels(0, 0, m_Width, m_Height, colors, miplevel);
		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors, int miplevel) {
			if (colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
		}
		public void Apply() { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
		public bool Resize(int width, int height) { Allocate(width, height); return true; }

		// Copies from RenderTexture.active, or from the screen, which is never drawn and reads black.
		public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, true);
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) {
			RenderTexture from = RenderTexture.active;
			for (int j = 0; j < (int)source.height; j++)
				for (int i = 0; i < (int)source.width; i++) {
					int sx = (int)source.x + i, sy = (int)source.y + j;
					Color c = from != null && sx < from.width && sy < from.height ? from.m_Pixels[sy * from.width + sx] : Color.black;
					SetPixel(destX + i, destY + j, c);
				}
		}

		// Packs the textures side by side in rows, as large as needed up to maximumAtlasSize; returns their UV rects.
		public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize) {
			int size = 1;
			Vector2[] places;
			while (!Place(textures, padding, size, out places) && size < maximumAtlasSize) size *= 2;
			// If the textures still do not fit at maximumAtlasSize, this stub keeps them at full
			// size, and SetPixel drops the pixels that fall outside. Unity instead scales the
			// textures down so that they fit.
			Allocate(size, size);
			var rects = new Rect[textures.Length];
			for (int i = 0; i < textures.Length; i++) {
				Texture2D t = textures[i];
				for (int y = 0; y < t.height; y++)
					for (int x = 0; x < t.width; x++) SetPixel((int)places[i].x + x, (int)places[i].y + y, t.GetPixel(x, y));
				rects[i] = new Rect(places[i].x / size, places[i].y / size, (float)t.width / size, (float)t.height / size);
			}
			return rects;
		}
		static bool Place(Texture2D[] textures, int padding, int size, out Vector2[] places) {
			places = new Vector2[textures.Length];
			int x = 0, y = 0, row = 0;
			for (int i = 0; i < textures.Length; i++) {
				if (x + textures[i].width > size) { x = 0; y += row + padding; row = 0; }
				places[i] = new Vector2(x, y);
				x += textures[i].width + padding;
				row = Math.Max(row, textures[i].height);
				if (textures[i].width > size || y + textures[i].height > size) return false;
			}
			return true;
		}

		public byte[] EncodeToPNG() => ImageCodec.EncodePng(m_Width, m_Height, m_Pixels);
		public byte[] EncodeToJPG() => EncodeToJPG(75);
		public byte[] EncodeToJPG(int quality) => ImageCodec.EncodeJpg(m_Width, m_Height, m_Pixels, quality);
	}

	public class RenderTexture : Texture {
		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
		/// <summary>
		/// depth and format are ignored, so there is no depth buffer, and pixels are held as Color
		/// values whatever the format.
		/// </summary>
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { Allocate(width, height); }
		public static RenderTexture active { get; set; }
		public bool generateMips { get; set; } = true;
		public bool isPowerOfTwo { get; set; }
		public override int width { get => m_Width; set => Allocate(value, m_Height); }
		public override int height { get => m_Height; set => Allocate(m_Width, value); }
	}

	// PNG (8-bit RGBA) and baseline JPG writing.
	internal static class ImageCodec {
		static readonly uint[] crcTable = MakeCrcTable();
		static uint[] MakeCrcTable() {
			var t = new uint[256];
			for (uint n = 0; n < 256; n++) { uint c = n; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1; t[n] = c; }
			return t;
		}
		static uint Crc(byte[] data, int start, int count) {
			uint c = 0xFFFFFFFF;
			for (int i = start; i < start + count; i++) c = crcTable[(c ^ data[i]) & 0xFF] ^ (c >> 8);
			return c ^ 0xFFFFFFFF;
		}
		static void BigEndian(Stream s, uint v) { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }
		static void Chunk(Stream s, string type, byte[] data) {
			BigEndian(s, (uint)data.Length);
			var all = new byte[4 + data.Length];
			for (int i = 0; i < 4; i++) all[i] = (byte)type[i];
			Array.Copy(data, 0, all, 4, data.Length);
			s.Write(all, 0, all.Length);
			BigEndian(s, Crc(all, 0, all.Length));
		}

		internal static byte[] EncodePng(int width, int height, Color[] pixels) {
			var raw = new MemoryStream();
			using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
				for (int y = height - 1; y >= 0; y--) {
					z.WriteByte(0);
					for (int x = 0; x < width; x++) { Color32 c = pixels[y * width + x]; z.WriteByte(c.r); z.WriteByte(c.g); z.WriteByte(c.b); z.WriteByte(c.a); }
				}
			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			var header = new MemoryStream();
			BigEndian(header, (uint)width); BigEndian(header, (uint)height);
			header.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
			Chunk(png, "IHDR", header.ToArray());
			Chunk(png, "IDAT", raw.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		// --- Baseline JPG (4:4:4, the standard tables) ---
		static readonly byte[] zigzag = {
			0, 1, 8, 16, 9, 2, 3, 10, 17, 24, 32, 25, 18, 11, 4, 5, 12, 19, 26, 33, 40, 48, 41, 34, 27, 20, 13, 6, 7, 14, 21, 28,
			35, 42, 49, 56, 57, 50, 43, 36, 29, 22, 15, 23, 30, 37, 44, 51, 58, 59, 52, 45, 38, 31, 39, 46, 53, 60, 61, 54, 47, 55, 62, 63 };
		static readonly byte[] lumaQ = {
			16, 11, 10, 16, 24, 40, 51, 61, 12, 12, 14, 19, 26, 58, 60, 55, 14, 13, 16, 24, 40, 57, 69, 56, 14, 17, 22, 29, 51, 87, 80, 62,
			18, 22, 37, 56, 68, 109, 103, 77, 24, 35, 55, 64, 81, 104, 113, 92, 49, 64, 78, 87, 103, 121, 120, 101, 72, 92, 95, 98, 112, 100, 103, 99 };
		static readonly byte[] chromaQ = {
			17, 18, 24, 47, 99, 99, 99, 99, 18, 21, 26, 66, 99, 99, 99, 99, 24, 26, 56, 99, 99, 99, 99, 99, 47, 66, 99, 99, 99, 99, 99, 99,
			99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99 };
		static readonly byte[] dcLumaBits = { 0, 1, 5, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0, 0, 0 };
		static readonly byte[] dcChromaBits = { 0, 3, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0 };
		static readonly byte[] dcValues = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };
		static readonly byte[] acLumaBits = { 0, 2, 1, 3, 3, 2, 4, 3, 5, 5, 4, 4, 0, 0, 1, 0x7d };
		static readonly byte[] acChromaBits = { 0, 2, 1, 2, 4, 4, 3, 4, 7, 5, 4, 4, 0, 1, 2, 0x77 };
		static readonly byte[] acLumaValues = {
			0x01, 0x02, 0x03, 0x00, 0x04, 0x11, 0x05, 0x12, 0x21, 0x31, 0x41, 0x06, 0x13, 0x51, 0x61, 0x07, 0x22, 0x71, 0x14, 0x32, 0x81, 0x91, 0xa1, 0x08,
			0x23, 0x42, 0xb1, 0xc1, 0x15, 0x52, 0xd1, 0xf0, 0x24, 0x33, 0x62, 0x72, 0x82, 0x09, 0x0a, 0x16, 0x17, 0x18, 0x19, 0x1a, 0x25, 0x26, 0x27, 0x28,
			0x29, 0x2a, 0x34, 0x35, 0x36, 0x37, 0x38, 0x39, 0x3a, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48, 0x49, 0x4a, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58, 0x59,
			0x5a, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68, 0x69, 0x6a, 0x73, 0x74, 0x75, 0x76, 0x77, 0x78, 0x79, 0x7a, 0x83, 0x84, 0x85, 0x86, 0x87, 0x88, 0x89,
			0x8a, 0x92, 0x93, 0x94, 0x95, 0x96, 0x97, 0x98, 0x99, 0x9a, 0xa2, 0xa3, 0xa4, 0xa5, 0xa6, 0xa7, 0xa8, 0xa9, 0xaa, 0xb2, 0xb3, 0xb4, 0xb5, 0xb6,
			0xb7, 0xb8, 0xb9, 0xba, 0xc2, 0xc3, 0xc4, 0xc5, 0xc6, 0xc7, 0xc8, 0xc9, 0xca, 0xd2, 0xd3, 0xd4, 0xd5, 0xd6, 0xd7, 0xd8, 0xd9, 0xda, 0xe1, 0xe2,
			0xe3, 0xe4, 0xe5, 0xe6, 0xe7, 0xe8, 0xe9, 0xea, 0xf1, 0xf2, 0xf3, 0xf4, 0xf5, 0xf6, 0xf7, 0xf8, 0xf9, 0xfa };
		static readonly byte[] acChromaValues = {
			0x00, 0x01, 0x02, 0x03, 0x11, 0x04, 0x05, 0x21, 0x31, 0x06, 0x12, 0x41, 0x51, 0x07, 0x61, 0x71, 0x13, 0x22, 0x32, 0x81, 0x08, 0x14, 0x42, 0x91,
			0xa1, 0xb1, 0xc1, 0x09, 0x23, 0x33, 0x52, 0xf0, 0x15, 0x62, 0x72, 0xd1, 0x0a, 0x16, 0x24, 0x34, 0xe1, 0x25, 0xf1, 0x17, 0x18, 0x19, 0x1a, 0x26,
			0x27, 0x28, 0x29, 0x2a, 0x35, 0x36, 0x37, 0x38, 0x39, 0x3a, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48, 0x49, 0x4a, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58,
			0x59, 0x5a, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68, 0x69, 0x6a, 0x73, 0x74, 0x75, 0x76, 0x77, 0x78, 0x79, 0x7a, 0x82, 0x83, 0x84, 0x85, 0x86, 0x87,
			0x88, 0x89, 0x8a, 0x92, 0x93, 0x94, 0x95, 0x96, 0x97, 0x98, 0x99, 0x9a, 0xa2, 0xa3, 0xa4, 0xa5, 0xa6, 0xa7, 0xa8, 0xa9, 0xaa, 0xb2, 0xb3, 0xb4,
			0xb5, 0xb6, 0xb7, 0xb8, 0xb9, 0xba, 0xc2, 0xc3, 0xc4, 0xc5, 0xc6, 0xc7, 0xc8, 0xc9, 0xca, 0xd2, 0xd3, 0xd4, 0xd5, 0xd6, 0xd7, 0xd8, 0xd9, 0xda,
			0xe2, 0xe3, 0xe4, 0xe5, 0xe6, 0xe7, 0xe8, 0xe9, 0xea, 0xf2, 0xf3, 0xf4, 0xf5, 0xf6, 0xf7, 0xf8, 0xf9, 0xfa };

		// Code (low 16 bits) and length (high bits) of each symbol of a Huffman table.
		static int[] Codes(byte[] bits, byte[] values) {
			var table = new int[256];
			int code = 0, k = 0;
			for (int len = 1; len <= 16; len++) {
				for (int i = 0; i < bits[len - 1]; i++) table[values[k++]] = len << 16 | code++;
				code <<= 1;
			}
			return table;
		}

		sealed class BitWriter {
			public readonly MemoryStream Out = new MemoryStream();
			int buffer, count;
			public void Write(int code, int length) {
				for (int i = length - 1; i >= 0; i--) {
					buffer = buffer << 1 | ((code >> i) & 1);
					if (++count == 8) { Out.WriteByte((byte)buffer); if (buffer == 0xFF) Out.WriteByte(0); buffer = count = 0; }
				}
			}
			public void Flush() { while (count != 0) Write(1, 1); }
		}

		internal static byte[] EncodeJpg(int width, int height, Color[] pixels, int quality) {
			quality = Mathf.Clamp(quality, 1, 100);
			int scale = quality < 50 ? 5000 / quality : 200 - quality * 2;
			var qt = new byte[2][];
			var source = new[] { lumaQ, chromaQ };
			for (int t = 0; t < 2; t++) {
				qt[t] = new byte[64];
				for (int i = 0; i < 64; i++) qt[t][i] = (byte)Mathf.Clamp((source[t][i] * scale + 50) / 100, 1, 255);
			}
			var s = new MemoryStream();
			void Marker(int m, byte[] body) { s.WriteByte(0xFF); s.WriteByte((byte)m); s.WriteByte((byte)((body.Length + 2) >> 8)); s.WriteByte((byte)(body.Length + 2)); s.Write(body, 0, body.Length); }
			s.WriteByte(0xFF); s.WriteByte(0xD8);
			Marker(0xE0, new byte[] { 0x4A, 0x46, 0x49, 0x46, 0, 1, 1, 0, 0, 1, 0, 1, 0, 0 });
			for (int t = 0; t < 2; t++) {
				var body = new byte[65];
				body[0] = (byte)t;
				for (int i = 0; i < 64; i++) body[1 + i] = qt[t][zigzag[i]];
				Marker(0xDB, body);
			}
			Marker(0xC0, new byte[] { 8, (byte)(height >> 8), (byte)height, (byte)(width >> 8), (byte)width, 3, 1, 0x11, 0, 2, 0x11, 1, 3, 0x11, 1 });
			void Huffman(int cls, byte[] bits, byte[] values) { var b = new List<byte> { (byte)cls }; b.AddRange(bits); b.AddRange(values); Marker(0xC4, b.ToArray()); }
			Huffman(0x00, dcLumaBits, dcValues); Huffman(0x10, acLumaBits, acLumaValues);
			Huffman(0x01, dcChromaBits, dcValues); Huffman(0x11, acChromaBits, acChromaValues);
			Marker(0xDA, new byte[] { 3, 1, 0x00, 2, 0x11, 3, 0x11, 0, 63, 0 });

			int[][] dc = { Codes(dcLumaBits, dcValues), Codes(dcChromaBits, dcValues) };
			int[][] ac = { Codes(acLumaBits, acLumaValues), Codes(acChromaBits, acChromaValues) };
			var w = new BitWriter();
			var previous = new int[3];
			var block = new float[3][];
			for (int c = 0; c < 3; c++) block[c] = new float[64];
			for (int by = 0; by < height; by += 8)
				for (int bx = 0; bx < width; bx += 8) {
					for (int y = 0; y < 8; y++)
						for (int x = 0; x < 8; x++) {
							// The image's first row is the texture's top row.
							int px = Math.Min(bx + x, width - 1), py = height - 1 - Math.Min(by + y, height - 1);
							Color32 p = pixels[py * width + px];
							block[0][y * 8 + x] = 0.299f * p.r + 0.587f * p.g + 0.114f * p.b - 128f;
							block[1][y * 8 + x] = -0.168736f * p.r - 0.331264f * p.g + 0.5f * p.b;
							block[2][y * 8 + x] = 0.5f * p.r - 0.418688f * p.g - 0.081312f * p.b;
						}
					for (int c = 0; c < 3; c++) {
						int t = c == 0 ? 0 : 1;
						int[] q = Quantize(block[c], qt[t]);
						int diff = q[0] - previous[c];
						previous[c] = q[0];
						WriteValue(w, dc[t], 0, diff);
						int run = 0;
						for (int i = 1; i < 64; i++) {
							int v = q[zigzag[i]];
							if (v == 0) { run++; continue; }
							while (run > 15) { w.Write(ac[t][0xF0] & 0xFFFF, ac[t][0xF0] >> 16); run -= 16; }
							WriteValue(w, ac[t], run, v);
							run = 0;
						}
						if (run > 0) w.Write(ac[t][0] & 0xFFFF, ac[t][0] >> 16);
					}
				}
			w.Flush();
			w.Out.WriteTo(s);
			s.WriteByte(0xFF); s.WriteByte(0xD9);
			return s.ToArray();
		}
		static void WriteValue(BitWriter w, int[] table, int run, int v) {
			int size = 0;
			for (int a = Math.Abs(v); a > 0; a >>= 1) size++;
			int code = table[run << 4 | size];
			w.Write(code & 0xFFFF, code >> 16);
			if (size > 0) w.Write(v < 0 ? v + (1 << size) - 1 : v, size);
		}
		static int[] Quantize(float[] b, byte[] q) {
			var result = new int[64];
			for (int v = 0; v < 8; v++)
				for (int u = 0; u < 8; u++) {
					double sum = 0;
					for (int y = 0; y < 8; y++)
						for (int x = 0; x < 8; x++)
							sum += b[y * 8 + x] * Math.Cos((2 * x + 1) * u * Math.PI / 16) * Math.Cos((2 * y + 1) * v * Math.PI / 16);
					double cu = u == 0 ? Math.Sqrt(0.5) : 1, cv = v == 0 ? Math.Sqrt(0.5) : 1;
					result[v * 8 + u] = (int)Math.Round(0.25 * cu * cv * sum / q[v * 8 + u]);
				}
			return result;
		}
	}
}
