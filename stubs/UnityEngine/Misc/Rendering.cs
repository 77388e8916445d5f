// Stand-in for UnityEngine (engine runtime): renderers, materials, sprites and textures as plain holders (nothing is drawn).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material = new Material();
        public int sortingLayerID;
        public string sortingLayerName = "Default";
        public int sortingOrder;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class TrailRenderer : Renderer
    {
        public float time = 5f;
        /// <summary>
        /// Clear does nothing here, while Unity removes every point the trail has laid down; this
        /// stub keeps no trail points at all.
        /// </summary>
        public void Clear() { }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public Material() { }
        public Material(Material source) { if (source != null) { name = source.name; foreach (var kv in source.colors) colors[kv.Key] = kv.Value; } }
        public Color GetColor(string property) => colors.TryGetValue(property, out var c) ? c : new Color(0, 0, 0, 0);
        public void SetColor(string property, Color value) => colors[property] = value;
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
    }

    public class Mesh : Object { }

    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        // Pixels bottom row first, like the engine; a new texture is transparent black.
        internal Color[] pixels = new Color[0];
        protected void Allocate(int w, int h) { width = Math.Max(w, 0); height = Math.Max(h, 0); pixels = new Color[width * height]; }
        /// <summary>
        /// Out-of-range coordinates always clamp to the edge here; Unity clamps or repeats them
        /// depending on the texture's wrap mode, which this stub does not model.
        /// </summary>
        internal Color PixelAt(int x, int y) =>
            pixels.Length == 0 ? new Color(0, 0, 0, 0) : pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];
    }

    public class RenderTexture : Texture
    {
        public int depth;
        public RenderTexture(int width, int height, int depth) { Allocate(width, height); this.depth = depth; }
        public static RenderTexture active { get; set; }
        /// <summary>
        /// Create always reports success and Release does nothing, so the pixel array survives; in
        /// Unity these allocate and free the GPU surface, and Release loses its contents.
        /// </summary>
        public bool Create() => true;
        public void Release() { }
    }

    public class Texture2D : Texture
    {
        public TextureFormat format { get; private set; }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// mipChain and linear are ignored, so no mip levels exist, unlike Unity, which builds them
        /// when mipChain is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear = false) { Allocate(width, height); format = textureFormat; }

        public Color GetPixel(int x, int y) => PixelAt(x, y);
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
        /// <summary>
        /// Apply does nothing because reads come straight from the pixel array; Unity needs Apply
        /// to upload SetPixel changes to the GPU.
        /// </summary>
        public void Apply() { }

        // Copies the given area of RenderTexture.active (the screen when none is active: nothing is drawn, so black) to (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var src = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    SetPixel(destX + x, destY + y, src != null ? src.PixelAt((int)source.x + x, (int)source.y + y) : Color.black);
        }

        // A baseline JPEG that keeps each 8x8 block's mean colour (only the DC terms are coded).
        public byte[] EncodeToJPG(int quality = 75)
        {
            // quality is ignored, so the same pixels always give the same bytes, unlike Unity,
            // where quality sets the compression level.
            var ms = new MemoryStream();
            void Put(params int[] b) { foreach (var v in b) ms.WriteByte((byte)v); }
            int w = Math.Max(width, 1), h = Math.Max(height, 1);
            Put(0xFF, 0xD8, 0xFF, 0xE0, 0, 16, 'J', 'F', 'I', 'F', 0, 1, 1, 0, 0, 1, 0, 1, 0, 0);
            Put(0xFF, 0xDB, 0, 67, 0); for (int i = 0; i < 64; i++) Put(8);
            Put(0xFF, 0xC0, 0, 17, 8, h >> 8, h & 255, w >> 8, w & 255, 3, 1, 0x11, 0, 2, 0x11, 0, 3, 0x11, 0);
            int[] dcBits = { 0, 1, 5, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0, 0, 0 };
            Put(0xFF, 0xC4, 0, 31, 0x00); Put(dcBits); for (int i = 0; i < 12; i++) Put(i);
            Put(0xFF, 0xC4, 0, 20, 0x10, 1); for (int i = 1; i < 16; i++) Put(0); Put(0x00);
            Put(0xFF, 0xDA, 0, 12, 3, 1, 0, 2, 0, 3, 0, 0, 63, 0);
            // Canonical codes of the DC table: category -> (code, length).
            var code = new int[12]; var len = new int[12];
            for (int l = 1, c = 0, k = 0; l <= 16; l++, c <<= 1) for (int n = 0; n < dcBits[l - 1]; n++, c++, k++) { code[k] = c; len[k] = l; }
            int acc = 0, nbits = 0;
            void Bits(int v, int n)
            {
                for (int i = n - 1; i >= 0; i--)
                {
                    acc = (acc << 1) | ((v >> i) & 1);
                    if (++nbits == 8) { ms.WriteByte((byte)acc); if (acc == 0xFF) ms.WriteByte(0); acc = 0; nbits = 0; }
                }
            }
            var prev = new int[3];
            for (int by = 0; by < h; by += 8)
                for (int bx = 0; bx < w; bx += 8)
                {
                    double r = 0, g = 0, b = 0; int cnt = 0;
                    for (int y = by; y < Math.Min(by + 8, h); y++)
                        for (int x = bx; x < Math.Min(bx + 8, w); x++, cnt++)
                        { var p = PixelAt(x, height - 1 - y); r += p.r * 255; g += p.g * 255; b += p.b * 255; }
                    r /= cnt; g /= cnt; b /= cnt;
                    double[] ycc = { 0.299 * r + 0.587 * g + 0.114 * b, -0.1687 * r - 0.3313 * g + 0.5 * b + 128, 0.5 * r - 0.4187 * g - 0.0813 * b + 128 };
                    for (int ci = 0; ci < 3; ci++)
                    {
                        int dc = (int)Math.Round(ycc[ci] - 128), diff = dc - prev[ci], cat = 0;
                        prev[ci] = dc;
                        for (int a = Math.Abs(diff); a > 0; a >>= 1) cat++;
                        Bits(code[cat], len[cat]);
                        if (cat > 0) Bits(diff < 0 ? diff - 1 : diff, cat);
                        Bits(0, 1); // end of block: no AC terms
                    }
                }
            if (nbits > 0) Bits(0x7F, 8 - nbits);
            Put(0xFF, 0xD9);
            return ms.ToArray();
        }
    }
}
