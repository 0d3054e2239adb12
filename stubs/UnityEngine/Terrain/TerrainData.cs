// Stand-in for Unity's TerrainData and terrain prototypes (UnityEngine): a real heightmap ([y,x], 0..1 scaled by size.y) and the prototype arrays.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Heights are kept in a square float array read and written as [y,x], and the spacing between
    /// samples is kept in scale, so size is worked out from it. GetHeights copies a rectangle out,
    /// SetHeights clamps each value into 0..1 as it copies it in, and GetInterpolatedHeight blends
    /// the four samples around a point. The prototype arrays are copied element by element on both
    /// get and set.
    /// </summary>
    public class TerrainData : Object
    {
        int resolution = 33;
        float[,] heights = new float[33, 33];
        Vector3 scale = new Vector3(1f, 1f, 1f);
        DetailPrototype[] details = new DetailPrototype[0];
        TreePrototype[] trees = new TreePrototype[0];
        SplatPrototype[] splats = new SplatPrototype[0];

        // Like Unity, a new resolution (rounded to 2^n+1, 33..4097) clears the heights and keeps the sample spacing, so size changes.
        public int heightmapResolution
        {
            get { return resolution; }
            set
            {
                int r = Mathf.Clamp(value, 33, 4097);
                r = Mathf.ClosestPowerOfTwo(r - 1) + 1;
                resolution = r;
                heights = new float[r, r];
            }
        }

        public int heightmapWidth
        {
            get { return resolution; }
        }

        public int heightmapHeight
        {
            get { return resolution; }
        }

        public Vector3 size
        {
            get { return new Vector3(scale.x * (resolution - 1), scale.y, scale.z * (resolution - 1)); }
            set { scale = new Vector3(value.x / (resolution - 1), value.y, value.z / (resolution - 1)); }
        }

        public float[,] GetHeights(int xBase, int yBase, int width, int height)
        {
            if (xBase < 0 || yBase < 0 || width < 0 || height < 0 || xBase + width > resolution || yBase + height > resolution)
            {
                throw new ArgumentException("Trying to access out-of-bounds terrain height information.");
            }
            float[,] result = new float[height, width];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    result[y, x] = heights[yBase + y, xBase + x];
                }
            }
            return result;
        }

        public void SetHeights(int xBase, int yBase, float[,] values)
        {
            int h = values.GetLength(0), w = values.GetLength(1);
            if (xBase < 0 || yBase < 0 || xBase + w > resolution || yBase + h > resolution)
            {
                throw new ArgumentException("X or Y base out of bounds. Setting up to " + (xBase + w) + "x" + (yBase + h) + " while map size is " + resolution + "x" + resolution);
            }
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    heights[yBase + y, xBase + x] = Mathf.Clamp01(values[y, x]);
                }
            }
        }

        // Bilinear height at normalized coordinates (0..1 across the terrain), in world units.
        public float GetInterpolatedHeight(float x, float y)
        {
            float fx = Mathf.Clamp01(x) * (resolution - 1);
            float fy = Mathf.Clamp01(y) * (resolution - 1);
            int x0 = Mathf.Min((int)fx, resolution - 2), y0 = Mathf.Min((int)fy, resolution - 2);
            float tx = fx - x0, ty = fy - y0;
            float bottom = Mathf.Lerp(heights[y0, x0], heights[y0, x0 + 1], tx);
            float top = Mathf.Lerp(heights[y0 + 1, x0], heights[y0 + 1, x0 + 1], tx);
            return Mathf.Lerp(bottom, top, ty) * scale.y;
        }

        // Unity hands out copies of the prototypes; changes count only once assigned back.
        public DetailPrototype[] detailPrototypes
        {
            get { return Array.ConvertAll(details, p => p != null ? p.Copy() : null); }
            set { details = value != null ? Array.ConvertAll(value, p => p != null ? p.Copy() : null) : new DetailPrototype[0]; }
        }

        public TreePrototype[] treePrototypes
        {
            get { return Array.ConvertAll(trees, p => p != null ? p.Copy() : null); }
            set { trees = value != null ? Array.ConvertAll(value, p => p != null ? p.Copy() : null) : new TreePrototype[0]; }
        }

        public SplatPrototype[] splatPrototypes
        {
            get { return Array.ConvertAll(splats, p => p != null ? p.Copy() : null); }
            set { splats = value != null ? Array.ConvertAll(value, p => p != null ? p.Copy() : null) : new SplatPrototype[0]; }
        }

        /// <summary>
        /// The body is empty, so nothing is reloaded here, whereas Unity's RefreshPrototypes
        /// reloads the prototypes' values.
        /// </summary>
        public void RefreshPrototypes()
        {
        }
    }

    public class DetailPrototype
    {
        public GameObject prototype { get; set; }
        public Texture2D prototypeTexture { get; set; }
        public float minWidth { get; set; } = 1f;
        public float maxWidth { get; set; } = 2f;
        public float minHeight { get; set; } = 1f;
        public float maxHeight { get; set; } = 2f;
        public float noiseSpread { get; set; } = 0.1f;
        public float bendFactor { get; set; } = 0.1f;
        public Color healthyColor { get; set; } = new Color(0.2627451f, 0.9764706f, 0.1647059f, 1f);
        public Color dryColor { get; set; } = new Color(0.8039216f, 0.7372549f, 0.1019608f, 1f);
        public DetailRenderMode renderMode { get; set; } = DetailRenderMode.Grass;
        public bool usePrototypeMesh { get; set; }

        internal DetailPrototype Copy()
        {
            return (DetailPrototype)MemberwiseClone();
        }
    }

    public class TreePrototype
    {
        public GameObject prefab { get; set; }
        public float bendFactor { get; set; }

        internal TreePrototype Copy()
        {
            return (TreePrototype)MemberwiseClone();
        }
    }

    public class SplatPrototype
    {
        public Texture2D texture { get; set; }
        public Vector2 tileSize { get; set; } = new Vector2(15f, 15f);

        internal SplatPrototype Copy()
        {
            return (SplatPrototype)MemberwiseClone();
        }
    }

    public enum DetailRenderMode
    {
        GrassBillboard = 0, VertexLit = 1, Grass = 2
    }
}
