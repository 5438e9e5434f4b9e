// Stand-in for Unity's asset types: Texture, Texture2D (real PNG bytes), Sprite, Material.
namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        byte[] pixels;     // RGBA, 4 bytes a pixel, row 0 at the top
        byte[] loadedPng;  // the file given to LoadImage, when it was a PNG; its pixels are not decoded here

        internal Texture2D() : this(2, 2) { }
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new byte[width * height * 4];
        }

        // Reads the image's size from a PNG or JPEG header; the texture takes that size.
        public bool LoadImage(byte[] data)
        {
            int w, h;
            if (!ReadSize(data, out w, out h)) return false;
            width = w;
            height = h;
            pixels = new byte[w * h * 4];
            // A PNG is kept as given, and EncodeToPNG returns those same bytes; Unity decodes the
            // pixels and re-encodes them, so its output can differ from the input.
            loadedPng = IsPng(data) ? (byte[])data.Clone() : null;
            return true;
        }

        // A loaded PNG comes back as it was read; otherwise the texture's pixels are written as an RGBA PNG.
        public byte[] EncodeToPNG()
        {
            if (loadedPng != null) return (byte[])loadedPng.Clone();
            // A JPEG loaded here encodes as an all-zero RGBA image of its size. For example,
            // 640×480 gives 480 rows, each a filter byte and 2560 zero bytes; Unity would encode
            // the decoded picture.
            var raw = new System.IO.MemoryStream();
            for (int y = 0; y < height; y++)
            {
                raw.WriteByte(0); // filter: none
                raw.Write(pixels, y * width * 4, width * 4);
            }
            var z = new System.IO.MemoryStream();
            using (var zs = new System.IO.Compression.ZLibStream(z, System.IO.Compression.CompressionLevel.Optimal, true))
                raw.WriteTo(zs);

            var png = new System.IO.MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            byte[] ihdr = new byte[13];
            PutInt(ihdr, 0, width);
            PutInt(ihdr, 4, height);
            ihdr[8] = 8;  // bit depth
            ihdr[9] = 6;  // colour type RGBA
            WriteChunk(png, "IHDR", ihdr);
            WriteChunk(png, "IDAT", z.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static bool IsPng(byte[] d)
        {
            return d != null && d.Length >= 24 && d[0] == 137 && d[1] == 80 && d[2] == 78 && d[3] == 71;
        }

        static bool ReadSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (IsPng(d))
            {
                w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
                h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
                return w > 0 && h > 0;
            }
            if (d != null && d.Length > 4 && d[0] == 0xFF && d[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < d.Length && d[i] == 0xFF)
                {
                    int marker = d[i + 1], len = (d[i + 2] << 8) | d[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        h = (d[i + 5] << 8) | d[i + 6];
                        w = (d[i + 7] << 8) | d[i + 8];
                        return w > 0 && h > 0;
                    }
                    i += 2 + len;
                }
            }
            return false;
        }

        static void PutInt(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }

        static void WriteChunk(System.IO.Stream s, string type, byte[] data)
        {
            byte[] len = new byte[4];
            PutInt(len, 0, data.Length);
            s.Write(len, 0, 4);
            byte[] body = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++) body[i] = (byte)type[i];
            System.Array.Copy(data, 0, body, 4, data.Length);
            s.Write(body, 0, body.Length);
            byte[] crc = new byte[4];
            PutInt(crc, 0, (int)Crc32(body));
            s.Write(crc, 0, 4);
        }

        static uint Crc32(byte[] data)
        {
            uint c = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                c ^= b;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            }
            return c ^ 0xFFFFFFFF;
        }
    }

    public class Sprite : Object
    {
        public Sprite() { }
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            // The pivot and pixelsPerUnit are dropped here; a Unity sprite keeps both.
            return new Sprite { texture = texture, rect = rect };
        }
    }

    public class Material : Object
    {
        internal Material() { }
        public Material(Material source)
        {
            // Copies only the name and the main texture offset; Unity's copy constructor also
            // takes the source's shader and all its properties.
            name = source.name;
            mainTextureOffset = source.mainTextureOffset;
        }
        public Vector2 mainTextureOffset { get; set; }
    }
}
