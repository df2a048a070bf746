/* Stands in for Unity's textures, sprites, materials, shaders and image effects as data holders.
 * Texture2D keeps the PNG/JPG bytes it loads (reading only the size from them) and encodes a blank
 * PNG of its size when it holds none; it keeps the pixels set one by one and reads them back (the
 * nearest one for a bilinear read, clear where none was set); Sprite.Create refuses a rect
 * past its texture; materials keep the values set; Graphics.Blit draws nothing. */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class Shader : Object
    {
        public bool isSupported => true;
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public Material(Shader shader) { this.shader = shader; }
        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public void SetFloat(string name, float value) { values[name] = value; }
        public void SetVector(string name, Vector4 value) { values[name] = value; }
        public void SetColor(string name, Color value) { values[name] = value; }
        public void SetTexture(string name, Texture value) { values[name] = value; }
        public float GetFloat(string name) => values.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public Vector4 GetVector(string name) => values.TryGetValue(name, out var v) && v is Vector4 f ? f : default;
        public Color GetColor(string name) => values.TryGetValue(name, out var v) && v is Color f ? f : default;
        public Texture GetTexture(string name) => values.TryGetValue(name, out var v) ? v as Texture : null;
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public class Texture2D : Texture
    {
        private byte[] image;
        private Color[] pixels;

        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        /// <summary>Changes the size; the former content is dropped.</summary>
        public bool Resize(int width, int height) { this.width = width; this.height = height; image = null; pixels = null; return true; }

        public void SetPixel(int x, int y, Color color)
        {
            if (pixels == null) pixels = new Color[width * height];
            pixels[y * width + x] = color;
        }

        public Color GetPixelBilinear(float u, float v) =>
            pixels == null ? default : pixels[Mathf.Clamp((int)(v * height), 0, height - 1) * width + Mathf.Clamp((int)(u * width), 0, width - 1)];

        public void Apply() { }

        /// <summary>Keeps PNG or JPG bytes and takes the image's size; false for anything else.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 24) return false;
            if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
                return Take(data, BigEndian(data, 16, 4), BigEndian(data, 20, 4));
            if (data[0] != 0xFF || data[1] != 0xD8) return false;
            for (int i = 2; i + 9 < data.Length && data[i] == 0xFF; i += 2 + BigEndian(data, i + 2, 2))
            {
                int m = data[i + 1];
                if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                    return Take(data, BigEndian(data, i + 7, 2), BigEndian(data, i + 5, 2));
            }
            return false;
        }

        /// <summary>The bytes loaded when they were a PNG, else a blank PNG of this size.</summary>
        public byte[] EncodeToPNG()
        {
            if (image != null && image[0] == 0x89) return (byte[])image.Clone();
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
                for (int y = 0; y < height; y++) z.Write(new byte[1 + 4 * width], 0, 1 + 4 * width);
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            var ihdr = new byte[13];
            WriteBigEndian(ihdr, 0, width); WriteBigEndian(ihdr, 4, height);
            ihdr[8] = 8; ihdr[9] = 6;
            Chunk(png, "IHDR", ihdr); Chunk(png, "IDAT", raw.ToArray()); Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private bool Take(byte[] data, int w, int h) { image = (byte[])data.Clone(); pixels = null; width = w; height = h; return true; }

        private static int BigEndian(byte[] b, int at, int n) { int v = 0; for (int i = 0; i < n; i++) v = (v << 8) | b[at + i]; return v; }

        private static void WriteBigEndian(byte[] b, int at, int v) { for (int i = 0; i < 4; i++) b[at + i] = (byte)(v >> (24 - 8 * i)); }

        private static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            WriteBigEndian(head, 0, data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8); s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= i < 8 ? head[i] : data[i - 8];
                for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
            }
            var tail = new byte[4];
            WriteBigEndian(tail, 0, (int)~crc);
            s.Write(tail, 0, 4);
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        /// <summary>As Unity does, refuses a rect that reaches past the texture.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            if (rect.x + rect.width > texture.width || rect.y + rect.height > texture.height)
                throw new System.ArgumentException($"Could not create sprite {rect} from a {texture.width}x{texture.height} texture.");
            return new Sprite { texture = texture };
        }
    }
}
