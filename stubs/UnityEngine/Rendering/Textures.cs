// Stand-in for Unity's textures (UnityEngine): Texture2D keeps real 8-bit pixels (PNG encode/decode included); a Cubemap keeps its size and format; RenderTexture keeps its settings and a pixel buffer a camera can clear.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Holds texture data on the CPU only: Texture2D stores level-0 pixels bottom row first and
    /// derives other mip levels by box filtering whenever they are read, while RenderTexture pools
    /// temporaries in a static free list and keeps just the colour of its last clear.
    /// </summary>
    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14,
        ETC_RGB4 = 34, ETC2_RGB = 45, ETC2_RGBA8 = 47
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7
    }

    public enum RenderTextureReadWrite
    {
        Default = 0, Linear = 1, sRGB = 2
    }

    public enum TextureWrapMode
    {
        Repeat = 0, Clamp = 1
    }

    public enum FilterMode
    {
        Point = 0, Bilinear = 1, Trilinear = 2
    }

    public enum CubemapFace
    {
        PositiveX = 0, NegativeX = 1, PositiveY = 2, NegativeY = 3, PositiveZ = 4, NegativeZ = 5
    }

    public class Texture : Object
    {
        internal int texWidth;
        internal int texHeight;

        protected Texture()
        {
        }

        public virtual int width
        {
            get { return texWidth; }
            set { throw new UnityException("not implemented"); }
        }

        public virtual int height
        {
            get { return texHeight; }
            set { throw new UnityException("not implemented"); }
        }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public float mipMapBias { get; set; }

        internal static int MipCount(int w, int h)
        {
            int n = 1;
            for (int s = Math.Max(w, h); s > 1; s >>= 1)
            {
                n++;
            }
            return n;
        }

        internal static bool FormatHasAlpha(TextureFormat f)
        {
            return f == TextureFormat.Alpha8 || f == TextureFormat.ARGB4444 || f == TextureFormat.RGBA32 || f == TextureFormat.ARGB32
                || f == TextureFormat.RGBA4444 || f == TextureFormat.BGRA32 || f == TextureFormat.DXT5 || f == TextureFormat.ETC2_RGBA8;
        }

        // Bits per pixel of each format (block-compressed formats count their average).
        internal static int BitsPerPixel(TextureFormat f)
        {
            switch (f)
            {
                case TextureFormat.Alpha8: return 8;
                case TextureFormat.ARGB4444:
                case TextureFormat.RGBA4444:
                case TextureFormat.RGB565: return 16;
                case TextureFormat.RGB24: return 24;
                case TextureFormat.DXT1:
                case TextureFormat.ETC_RGB4:
                case TextureFormat.ETC2_RGB: return 4;
                case TextureFormat.DXT5:
                case TextureFormat.ETC2_RGBA8: return 8;
                default: return 32;
            }
        }

        // Box-filters a bottom-up pixel array down to the given mip level.
        internal static Color32[] Downsample(Color32[] src, int w, int h, int level, out int mw, out int mh)
        {
            Color32[] cur = src;
            mw = w;
            mh = h;
            for (int l = 0; l < level; l++)
            {
                int nw = Math.Max(1, mw / 2), nh = Math.Max(1, mh / 2);
                Color32[] next = new Color32[nw * nh];
                for (int y = 0; y < nh; y++)
                {
                    for (int x = 0; x < nw; x++)
                    {
                        int r = 0, g = 0, b = 0, a = 0, n = 0;
                        for (int dy = 0; dy < 2; dy++)
                        {
                            for (int dx = 0; dx < 2; dx++)
                            {
                                int sx = Math.Min(mw - 1, x * 2 + dx), sy = Math.Min(mh - 1, y * 2 + dy);
                                Color32 c = cur[sy * mw + sx];
                                r += c.r; g += c.g; b += c.b; a += c.a; n++;
                            }
                        }
                        next[y * nw + x] = new Color32((byte)((r + n / 2) / n), (byte)((g + n / 2) / n), (byte)((b + n / 2) / n), (byte)((a + n / 2) / n));
                    }
                }
                cur = next;
                mw = nw;
                mh = nh;
            }
            return cur;
        }
    }

    public class Texture2D : Texture
    {
        Color32[] pixels;
        TextureFormat fmt;
        bool hasMipmaps;
        bool readable = true;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height, format, mipmap, false)
        {
        }

        /// <summary>
        /// linear is ignored, so the texture keeps no colour-space flag, whereas Unity uses it to
        /// choose between linear and sRGB sampling.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
        {
            texWidth = Math.Max(0, width);
            texHeight = Math.Max(0, height);
            fmt = format;
            hasMipmaps = mipmap;
            pixels = Blank(texWidth * texHeight);
            name = "";
        }

        // Formats without alpha read alpha 1.
        Color32[] Blank(int n)
        {
            Color32[] p = new Color32[n];
            if (!FormatHasAlpha(fmt))
            {
                for (int i = 0; i < n; i++)
                {
                    p[i].a = 255;
                }
            }
            return p;
        }

        internal override void AfterShallowClone()
        {
            pixels = (Color32[])pixels.Clone();
        }

        public TextureFormat format
        {
            get { return fmt; }
        }

        public int mipmapCount
        {
            get { return hasMipmaps ? MipCount(texWidth, texHeight) : 1; }
        }

        void CheckReadable()
        {
            if (!readable)
            {
                throw new UnityException("Texture '" + name + "' is not readable, the texture memory can not be accessed from scripts.");
            }
        }

        int WrapCoord(int c, int size)
        {
            if (wrapMode == TextureWrapMode.Clamp)
            {
                return c < 0 ? 0 : c >= size ? size - 1 : c;
            }
            int m = c % size;
            return m < 0 ? m + size : m;
        }

        Color32 Store(Color32 c)
        {
            if (!FormatHasAlpha(fmt))
            {
                c.a = 255;
            }
            return c;
        }

        // ---- single pixels ----
        public Color GetPixel(int x, int y)
        {
            CheckReadable();
            if (texWidth == 0 || texHeight == 0)
            {
                return new Color(0f, 0f, 0f, 0f);
            }
            return pixels[WrapCoord(y, texHeight) * texWidth + WrapCoord(x, texWidth)];
        }

        public void SetPixel(int x, int y, Color color)
        {
            CheckReadable();
            if (texWidth == 0 || texHeight == 0)
            {
                return;
            }
            pixels[WrapCoord(y, texHeight) * texWidth + WrapCoord(x, texWidth)] = Store(color);
        }

        // u, v in 0..1; texel centres sit at (i + 0.5) / size, neighbours follow the wrap mode.
        public Color GetPixelBilinear(float u, float v)
        {
            CheckReadable();
            if (texWidth == 0 || texHeight == 0)
            {
                return new Color(0f, 0f, 0f, 0f);
            }
            float fx = u * texWidth - 0.5f, fy = v * texHeight - 0.5f;
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            Color c00 = GetPixel(x0, y0), c10 = GetPixel(x0 + 1, y0), c01 = GetPixel(x0, y0 + 1), c11 = GetPixel(x0 + 1, y0 + 1);
            return Color.LerpUnclamped(Color.LerpUnclamped(c00, c10, tx), Color.LerpUnclamped(c01, c11, tx), ty);
        }

        // ---- blocks ----
        Color32[] Level(int miplevel, out int w, out int h)
        {
            if (miplevel < 0 || miplevel >= mipmapCount)
            {
                throw new ArgumentException("Invalid mip level " + miplevel);
            }
            return miplevel == 0 ? Level0(out w, out h) : Downsample(pixels, texWidth, texHeight, miplevel, out w, out h);
        }

        Color32[] Level0(out int w, out int h)
        {
            w = texWidth;
            h = texHeight;
            return pixels;
        }

        static void CheckRect(int x, int y, int bw, int bh, int w, int h)
        {
            if (x < 0 || y < 0 || bw < 0 || bh < 0 || x + bw > w || y + bh > h)
            {
                throw new UnityException("Texture rectangle is out of bounds (" + x + "," + y + " " + bw + "x" + bh + " in " + w + "x" + h + ")");
            }
        }

        public Color32[] GetPixels32()
        {
            return GetPixels32(0);
        }

        public Color32[] GetPixels32(int miplevel)
        {
            CheckReadable();
            int w, h;
            return (Color32[])Level(miplevel, out w, out h).Clone();
        }

        public Color[] GetPixels()
        {
            return GetPixels(0);
        }

        public Color[] GetPixels(int miplevel)
        {
            CheckReadable();
            int w, h;
            Level(miplevel, out w, out h);
            return GetPixels(0, 0, w, h, miplevel);
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            return GetPixels(x, y, blockWidth, blockHeight, 0);
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight, int miplevel)
        {
            CheckReadable();
            int w, h;
            Color32[] src = Level(miplevel, out w, out h);
            CheckRect(x, y, blockWidth, blockHeight, w, h);
            Color[] result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
            {
                for (int i = 0; i < blockWidth; i++)
                {
                    result[j * blockWidth + i] = src[(y + j) * w + x + i];
                }
            }
            return result;
        }

        public void SetPixels(Color[] colors)
        {
            SetPixels(colors, 0);
        }

        // Only mip level 0 is stored; the other levels are made from it when read.
        public void SetPixels(Color[] colors, int miplevel)
        {
            if (miplevel == 0)
            {
                SetPixels(0, 0, texWidth, texHeight, colors, 0);
            }
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            SetPixels(x, y, blockWidth, blockHeight, colors, 0);
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors, int miplevel)
        {
            SetPixels32(x, y, blockWidth, blockHeight, colors == null ? null : Array.ConvertAll(colors, c => (Color32)c), miplevel);
        }

        public void SetPixels32(Color32[] colors)
        {
            SetPixels32(colors, 0);
        }

        public void SetPixels32(Color32[] colors, int miplevel)
        {
            if (miplevel == 0)
            {
                SetPixels32(0, 0, texWidth, texHeight, colors, 0);
            }
        }

        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors, int miplevel)
        {
            CheckReadable();
            // Nonzero mip levels are skipped without error here, while Unity writes the block into
            // that level.
            if (miplevel != 0)
            {
                return;
            }
            CheckRect(x, y, blockWidth, blockHeight, texWidth, texHeight);
            if (colors == null || colors.Length < blockWidth * blockHeight)
            {
                throw new ArgumentException("Array size must be at least width*height");
            }
            for (int j = 0; j < blockHeight; j++)
            {
                for (int i = 0; i < blockWidth; i++)
                {
                    pixels[(y + j) * texWidth + x + i] = Store(colors[j * blockWidth + i]);
                }
            }
        }

        // Nothing to upload; makeNoLongerReadable is kept (later pixel access throws, as in Unity).
        public void Apply()
        {
            Apply(true, false);
        }

        /// <summary>
        /// updateMipmaps is ignored, because mip levels are always rebuilt from level 0 when read,
        /// while Unity leaves them stale until an Apply that updates them.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            CheckReadable();
            if (makeNoLongerReadable)
            {
                readable = false;
            }
        }

        // Decodes a PNG (8-bit, not interlaced); the texture takes its size and becomes ARGB32. Anything else (JPG too) returns false and leaves the texture as it was.
        public bool LoadImage(byte[] data)
        {
            Color32[] decoded;
            int w, h;
            if (!PngCodec.TryDecode(data, out decoded, out w, out h))
            {
                return false;
            }
            texWidth = w;
            texHeight = h;
            fmt = TextureFormat.ARGB32;
            pixels = decoded;
            readable = true;
            return true;
        }

        // Raw bytes in the texture's format, bottom row first. Block-compressed data is size-checked but not decoded.
        public void LoadRawTextureData(byte[] data)
        {
            int count = texWidth * texHeight;
            long needed = ((long)count * BitsPerPixel(fmt) + 7) / 8;
            if (data == null || data.Length < needed)
            {
                throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
            }
            for (int i = 0; i < count; i++)
            {
                Color32 c;
                switch (fmt)
                {
                    case TextureFormat.Alpha8: c = new Color32(255, 255, 255, data[i]); break;
                    case TextureFormat.RGB24: c = new Color32(data[i * 3], data[i * 3 + 1], data[i * 3 + 2], 255); break;
                    case TextureFormat.RGBA32: c = new Color32(data[i * 4], data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3]); break;
                    case TextureFormat.ARGB32: c = new Color32(data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3], data[i * 4]); break;
                    case TextureFormat.BGRA32: c = new Color32(data[i * 4 + 2], data[i * 4 + 1], data[i * 4], data[i * 4 + 3]); break;
                    case TextureFormat.RGB565:
                        {
                            int v = data[i * 2] | (data[i * 2 + 1] << 8);
                            c = new Color32((byte)(((v >> 11) & 31) * 255 / 31), (byte)(((v >> 5) & 63) * 255 / 63), (byte)((v & 31) * 255 / 31), 255);
                            break;
                        }
                    case TextureFormat.ARGB4444:
                    case TextureFormat.RGBA4444:
                        {
                            int v = data[i * 2] | (data[i * 2 + 1] << 8);
                            int n0 = (v >> 12) & 15, n1 = (v >> 8) & 15, n2 = (v >> 4) & 15, n3 = v & 15;
                            c = fmt == TextureFormat.ARGB4444
                                ? new Color32((byte)(n1 * 17), (byte)(n2 * 17), (byte)(n3 * 17), (byte)(n0 * 17))
                                : new Color32((byte)(n0 * 17), (byte)(n1 * 17), (byte)(n2 * 17), (byte)(n3 * 17));
                            break;
                        }
                    default:
                        return;
                }
                pixels[i] = c;
            }
        }

        public byte[] EncodeToPNG()
        {
            CheckReadable();
            return PngCodec.Encode(pixels, texWidth, texHeight, FormatHasAlpha(fmt));
        }

        // No JPEG encoder here: the bytes are the PNG encoding (LoadImage reads them back).
        public byte[] EncodeToJPG()
        {
            return EncodeToPNG();
        }

        // There is no frame buffer: pixels come from RenderTexture.active when it holds any (a camera cleared it), else they read black.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            ReadPixels(source, destX, destY, true);
        }

        /// <summary>
        /// recalculateMipMaps has no effect, since mip levels are derived on each read.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            CheckReadable();
            RenderTexture rt = RenderTexture.active;
            Color32[] src = rt != null ? rt.pixelBuffer : null;
            int sw = rt != null ? rt.width : Screen.width;
            int sh = rt != null ? rt.height : Screen.height;
            int sx0 = (int)source.x, sy0 = (int)source.y, w = (int)source.width, h = (int)source.height;
            Color32 black = new Color32(0, 0, 0, 255);
            for (int j = 0; j < h; j++)
            {
                int sy = sy0 + j, dy = destY + j;
                if (dy < 0 || dy >= texHeight || sy < 0 || sy >= sh)
                {
                    continue;
                }
                for (int i = 0; i < w; i++)
                {
                    int sx = sx0 + i, dx = destX + i;
                    if (dx < 0 || dx >= texWidth || sx < 0 || sx >= sw)
                    {
                        continue;
                    }
                    pixels[dy * texWidth + dx] = Store(src != null ? src[sy * sw + sx] : black);
                }
            }
        }
    }

    public class Cubemap : Texture
    {
        TextureFormat fmt;

        /// <summary>
        /// mipmap is ignored and no face pixels are stored; only the size and format remain.
        /// </summary>
        public Cubemap(int size, TextureFormat format, bool mipmap)
        {
            texWidth = texHeight = Math.Max(0, size);
            fmt = format;
            name = "";
        }

        public TextureFormat format
        {
            get { return fmt; }
        }
    }

    public class RenderTexture : Texture
    {
        static RenderTexture activeTexture;
        static readonly List<RenderTexture> freeTemporaries = new List<RenderTexture>();

        int depthBits;
        RenderTextureFormat fmt;
        RenderTextureReadWrite readWriteMode;
        bool created;
        bool temporary;
        bool? powerOfTwo;
        // What the last camera clear left in the texture (bottom row first); null until something writes it.
        internal Color32[] pixelBuffer;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default, RenderTextureReadWrite.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, RenderTextureReadWrite.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            texWidth = Math.Max(0, width);
            texHeight = Math.Max(0, height);
            depthBits = depth;
            fmt = format;
            readWriteMode = readWrite;
            name = "";
        }

        internal override void AfterShallowClone()
        {
            pixelBuffer = pixelBuffer != null ? (Color32[])pixelBuffer.Clone() : null;
            created = false;
            temporary = false;
        }

        public override int width
        {
            get { return texWidth; }
            set { SetSize(value, texHeight); }
        }

        public override int height
        {
            get { return texHeight; }
            set { SetSize(texWidth, value); }
        }

        void SetSize(int w, int h)
        {
            if (created)
            {
                Debug.LogError("Setting size of already created render texture is not supported!");
                return;
            }
            texWidth = Math.Max(0, w);
            texHeight = Math.Max(0, h);
            pixelBuffer = null;
        }

        public int depth
        {
            get { return depthBits; }
            set { depthBits = value; }
        }

        public bool isCubemap { get; set; }
        public bool useMipMap { get; set; }
        public bool generateMips { get; set; } = true;
        public int antiAliasing { get; set; } = 1;

        public bool isPowerOfTwo
        {
            get { return powerOfTwo ?? (Mathf.IsPowerOfTwo(texWidth) && Mathf.IsPowerOfTwo(texHeight)); }
            set { powerOfTwo = value; }
        }

        /// <summary>
        /// Allocates nothing and never fails, unlike Unity, where creation makes a GPU resource and
        /// can return false.
        /// </summary>
        public bool Create()
        {
            created = true;
            return true;
        }

        public static RenderTexture active
        {
            get { return activeTexture; }
            set { activeTexture = value; }
        }

        // A released temporary texture with the same description is handed out again, else a new one is made.
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default,
            RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default, int antiAliasing = 1)
        {
            // Released temporaries stay in this list until reused and are never destroyed, whereas
            // Unity frees pooled textures left unused for a few frames.
            for (int i = 0; i < freeTemporaries.Count; i++)
            {
                RenderTexture rt = freeTemporaries[i];
                if (rt == null)
                {
                    freeTemporaries.RemoveAt(i--);
                    continue;
                }
                if (rt.texWidth == width && rt.texHeight == height && rt.depthBits == depthBuffer && rt.fmt == format
                    && rt.readWriteMode == readWrite && rt.antiAliasing == antiAliasing)
                {
                    freeTemporaries.RemoveAt(i);
                    return rt;
                }
            }
            RenderTexture made = new RenderTexture(width, height, depthBuffer, format, readWrite);
            made.antiAliasing = antiAliasing;
            made.temporary = true;
            made.Create();
            return made;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp == null || !temp.temporary || freeTemporaries.Contains(temp))
            {
                return;
            }
            freeTemporaries.Add(temp);
        }

        internal void Clear(Color color)
        {
            int n = texWidth * texHeight;
            if (pixelBuffer == null || pixelBuffer.Length != n)
            {
                pixelBuffer = new Color32[n];
            }
            Color32 c = color;
            for (int i = 0; i < n; i++)
            {
                pixelBuffer[i] = c;
            }
        }
    }
}
