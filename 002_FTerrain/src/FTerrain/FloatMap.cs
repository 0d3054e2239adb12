/*
 * Stores a grid of 32-bit floats in GridMap<float>'s row-major layout and supplies the
 * float-specific hooks the base class calls back into: stream reading and writing, conversion
 * between pixels or raw texture bytes and floats, the in-place smoothing and averaging kernels
 * used by resampling, bilinear sampling and edge blending. GetDataBilinear and SetDataBilinear
 * pick the same four neighbouring cells from normalized u,v coordinates and index data as row *
 * width + column. SetDataBilinear marks the map dirty itself, while edge blending asks
 * BlendWithMap to mark both maps dirty through its out flags.
 */
using System;
using System.IO;
using UnityEngine;

namespace FTerrain
{

    /// <summary>
    /// Serializable so Unity can persist the inherited public m_Resolution and data fields along
    /// with the object.
    /// </summary>
    [Serializable]
    public class FloatMap : GridMap<float>
    {
        #region Utility
        /// <summary>
        /// Leaves resolution and data at their defaults; the new() constraints on MergeRight,
        /// MergeBottom and the slice methods need this constructor.
        /// </summary>
        public FloatMap()
        {

        }

        /// <summary>
        /// Forwards to GridMap's initializer, which substitutes a zeroed array when _data's length
        /// differs from the truncated width * height.
        /// </summary>
        public FloatMap(Vector2 _resolution, float[] _data) :
            base(_resolution, _data)
        {

        }

        /// <summary>
        /// Reads one 4-byte float; Internal_Load calls this once per cell in row-major order,
        /// matching what WriteDatumToStream writes.
        /// </summary>
        protected override float ReadDatumFromStream(BinaryReader stream)
        {
            return stream.ReadSingle();
        }

        /// <summary>
        /// Writes the same 4-byte float layout that ReadDatumFromStream reads back.
        /// </summary>
        protected override void WriteDatumToStream(BinaryWriter stream, float dat)
        {
            stream.Write(dat);
        }

        /// <summary>
        /// Rebuilds one float from a pixel: each channel in [0,1] is scaled by 255 and truncated to
        /// a byte, and the four bytes in r,g,b,a order are reinterpreted as the float's bits in the
        /// machine's byte order. This matches the layout of ConvertDataToBytes, where each float
        /// fills one RGBA32 pixel. A channel of 0.5 becomes byte 127, not 128, because the cast
        /// truncates 127.5.
        /// </summary>
        protected override float ColorToDataConverter(Color color)
        {
            byte[] data = new byte[] { (byte)(color.r * 255.0f), (byte)(color.g * 255.0f), (byte)(color.b * 255.0f), (byte)(color.a * 255.0f) };
            float f = BitConverter.ToSingle(data, 0);
            return f;
        }

        protected override byte[] ConvertDataToBytes()
        {
            byte[] bytes = new byte[this.data.Length * 4]; // data.Length * sizeof(float)
            // Copies the floats' raw bytes so each float fills one 4-byte RGBA32 texel in
            // GridMap's texture getter; a 3x2 map gives 24 bytes.
            System.Buffer.BlockCopy(this.data, 0, bytes, 0, bytes.Length);
            return bytes;
        }

        protected override long Internal_GetByteSize()
        {
            // Four bytes per float, and a null data array counts as zero bytes instead of
            // throwing.
            return 4 * (this.data != null ? this.data.Length : 0);
        }
        #endregion
        #region Filtering

        /// <summary>
        /// Smooths the region [start, end) in place: for every cell in row-major order, each
        /// neighbour within r cells is pulled toward that cell's value with weight exp(-5 * squared
        /// distance). The centre has weight 1 and stays unchanged, and a direct neighbour gets
        /// about 0.0067, so a neighbour of 10 beside a centre of 0 becomes about 9.93. Writes land
        /// in d at once, so later cells spread values that earlier cells already altered, and the
        /// visiting order shapes the result. An r below 1 leaves d untouched.
        /// </summary>
        protected override void GaussianFilter(float[] d, Vector2i res, Vector2i start, Vector2i end, int r)
        {
            if (r < 1)
            {
                return;
            }

            for (int y = start.y; y < end.y; ++y)
            {
                for (int x = start.x; x < end.x; ++x)
                {
                    // Neighbour bounds are half-open and clipped to the region, so a cell on the
                    // region's border touches only neighbours inside it.
                    int left = UnityEngine.Mathf.Max(start.x, x - r);
                    int right = UnityEngine.Mathf.Min(end.x, x + r + 1);
                    int top = UnityEngine.Mathf.Max(start.y, y - r);
                    int bottom = UnityEngine.Mathf.Min(end.y, y + r + 1);
                    float h = 0.0f;
                    for (int yDown = top; yDown < bottom; ++yDown)
                    {
                        int goingDown = yDown - y;
                        for (int xScan = left; xScan < right; ++xScan)
                        {
                            int goingRight = xScan - x;
                            h = UnityEngine.Mathf.Exp(-(5.0f * (goingRight * goingRight + goingDown * goingDown)));
                            d[yDown * res.x + xScan] = UnityEngine.Mathf.Lerp(d[yDown * res.x + xScan], d[y * res.x + x], h);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the arithmetic mean of the cells in [start, end). MedianFilter's windows hold at
        /// least the centre cell for a non-negative radius; an empty window would divide 0 by 0 and
        /// give NaN.
        /// </summary>
        protected override float Median(float[] d, Vector2i res, Vector2i start, Vector2i end)
        {
            float h = 0.0f;
            int count = 0;
            for (int y = start.y; y < end.y; ++y)
            {
                for (int x = start.x; x < end.x; ++x)
                {
                    h += d[y * res.x + x];
                    count++;
                }
            }
            h /= count;

            return h;
        }
        #endregion
        #region Set data

        /// <summary>
        /// Writes d unchanged into each of the four cells that GetDataBilinear would blend for the
        /// same clamped u,v, then marks the map dirty. On a 5-wide map u = 0.3 touches columns 1
        /// and 2 and u = 0.7 touches columns 2 and 3, so one call overwrites a 2x2 patch, or fewer
        /// distinct cells when a side is 1 cell long.
        /// </summary>
        public void SetDataBilinear(float u, float v, float d)
        {
            // An unloaded map is left as it is and the call only logs an error.
            if (!this.isLoaded)
            {
                Debug.LogError("Cannot set data of a map that is not loaded");
                return;
            }
            u = Mathf.Clamp01(u);
            v = Mathf.Clamp01(v);
            bool rightward = u >= 0.5f;
            bool upward = v >= 0.5f;
            int resXNormalized = width;
            int resYNormalized = height;
            int resUMax = resXNormalized - 1;
            int resVMax = resYNormalized - 1;
            float resX = resUMax * u;
            float resY = resVMax * v;
            float lowerResX = rightward ? Mathf.Ceil(resX) : Mathf.Floor(resX);
            float lowerResY = upward ? Mathf.Ceil(resY) : Mathf.Floor(resY);
            float weightX = rightward ? 1.0f - lowerResX + resX : resX - lowerResX;
            float weightY = upward ? 1.0f - lowerResY + resY : resY - lowerResY;
            float weightXc = 1 - weightX;
            float weightYc = 1 - weightY;
            int floorsX = (int)lowerResX;
            int floorsY = (int)lowerResY;
            int x1, x2, y1, y2;
            x1 = rightward ? Mathf.Max(floorsX - 1, 0) : floorsX;
            x2 = rightward ? floorsX : Mathf.Min(floorsX + 1, resUMax);
            y1 = resXNormalized * (upward ? Mathf.Max(floorsY - 1, 0) : floorsY);
            y2 = resXNormalized * (upward ? floorsY : Mathf.Min(floorsY + 1, resVMax));
            int wI = y1 + x1;
            int wI2 = y1 + x2;
            int wI3 = y2 + x1;
            int wI4 = y2 + x2;
            float XoYo = weightX * weightY;
            float XoYiW = weightX * weightYc;
            float XiYiW = weightXc * weightYc;
            float XiYo = weightXc * weightY;
            this.data[wI3] = d;
            this.data[wI4] = d;
            this.data[wI] = d;
            this.data[wI2] = d;
            this.SetDirty();
        }
        #endregion

        #region Sampling

        private static double cubicInterpolate(double[] p, double x)
        {
            return p[1] + 0.5 * x * (p[2] - p[0] + x * (2 * p[0] - 5 * p[1] + 4 * p[2] - p[3] + x * (3 * (p[1] - p[2]) + p[3] - p[0])));
        }

        private static double bicubicInterpolate(double[][] p, double x, double y)
        {
            p[0][0] = cubicInterpolate(p[0], y);
            p[0][1] = cubicInterpolate(p[1], y);
            p[0][2] = cubicInterpolate(p[2], y);
            p[0][3] = cubicInterpolate(p[3], y);
            return cubicInterpolate(p[0], x);
        }

        #endregion

        /// <summary>
        /// Samples at normalized u,v by blending the two nearest columns and rows. On each axis the
        /// lower half uses floor and floor + 1, and the upper half uses ceil - 1 and ceil, so the
        /// pair stays within [0, size - 1] at both ends; the Max/Min clamps only matter for a size
        /// of 1. In both halves the weight is the fraction toward the higher index. For width 5 and
        /// u = 0.7: resX = 2.8, lowerResX = 3, weightX = 0.8, and columns 2 and 3 are blended 0.2 :
        /// 0.8. At u = 1 all the weight falls on the last column.
        /// </summary>
        public override float GetDataBilinear(float u, float v)
        {
            // An unloaded map logs an error and reads as 0 without indexing data.
            if (!this.isLoaded)
            {
                Debug.LogError("Cannot get data of a map that is not loaded");
                return 0.0f;
            }

            u = Mathf.Clamp01(u);
            v = Mathf.Clamp01(v);
            bool rightward = u >= 0.5f;
            bool upward = v >= 0.5f;
            int resXNormalized = width;
            int resYNormalized = height;

            int resUMax = resXNormalized - 1;
            int resVMax = resYNormalized - 1;

            float resX = resUMax * u;
            float resY = resVMax * v;
            float lowerResX = rightward ? Mathf.Ceil(resX) : Mathf.Floor(resX);
            float lowerResY = upward ? Mathf.Ceil(resY) : Mathf.Floor(resY);
            float weightX = rightward ? 1.0f - lowerResX + resX : resX - lowerResX;
            float weightY = upward ? 1.0f - lowerResY + resY : resY - lowerResY;
            float weightXc = 1 - weightX;
            float weightYc = 1 - weightY;
            int floorsX = (int)lowerResX;
            int floorsY = (int)lowerResY;
            int x1 = rightward ? Mathf.Max(floorsX - 1, 0) : floorsX;
            int x2 = rightward ? floorsX : Mathf.Min(floorsX + 1, resUMax);
            // y1 and y2 are multiplied by the width, turning row numbers into row-start offsets,
            // so wI through wI4 index the row-major data directly.
            int y1 = resXNormalized * (upward ? Mathf.Max(floorsY - 1, 0) : floorsY);
            int y2 = resXNormalized * (upward ? floorsY : Mathf.Min(floorsY + 1, resVMax));
            int wI = y1 + x1;
            int wI2 = y1 + x2;
            int wI3 = y2 + x1;
            int wI4 = y2 + x2;

            float p1, p2, p3, p4;
            p1 = this.data[wI3];
            p2 = this.data[wI4];
            p3 = this.data[wI];
            p4 = this.data[wI2];

            float XoYo = weightX * weightY;
            float XoYiW = weightX * weightYc;
            float XiYiW = weightXc * weightYc;
            float XiYo = weightXc * weightY;

            // Corner weights are products of the per-axis fractions and sum to 1: p2 (high column,
            // high row) gets weightX * weightY and p3 (low column, low row) gets (1 - weightX) *
            // (1 - weightY).
            return p2 * XoYo + p4 * XoYiW + p3 * XiYiW + p1 * XiYo;
        }

        #region Blending

        /// <summary>
        /// Unlike the base version, both maps end up holding the same edge values, so both report
        /// dirty; shared values 2 and 4 both become 3. off is w - 1 for Left and Right, or w * (h -
        /// 1) for Top and Bottom, as computed in BlendWithMap. The other map is indexed with this
        /// map's width w as its row stride.
        /// </summary>
        protected override void Internal_DoBlend(float[] data1, int w, int wRes1, int off, CustomSide side, out bool setDirty, out bool setOtherMapDirty)
        {
            switch (side)
            {
                case CustomSide.Left:
                    // Average our left column with the other map's right column and write it to both.
                    for (int i = 0; i < wRes1; ++i)
                    {
                        data[i * w] = 0.5f * (data[i * w] + data1[i * w + off]);
                        data1[i * w + off] = data[i * w];
                    }
                    break;
                // Our last column is paired with the other map's first column.
                case CustomSide.Right:
                    for (int i = 0; i < wRes1; ++i)
                    {
                        data[i * w + off] = 0.5f * (data[i * w + off] + data1[i * w]);
                        data1[i * w] = data[i * w + off];
                    }
                    break;
                // Our first row is paired with the other map's last row; for Top, our last row is
                // paired with the other map's first row.
                case CustomSide.Bottom:
                    for (int i = 0; i < wRes1; ++i)
                    {
                        data[i] = 0.5f * (data[i] + data1[i + off]);
                        data1[i + off] = data[i];
                    }
                    break;
                case CustomSide.Top:
                    for (int i = 0; i < wRes1; ++i)
                    {
                        data[i + off] = 0.5f * (data[i + off] + data1[i]);
                        data1[i] = data[i + off];
                    }
                    break;
            }

            setDirty = true;
            setOtherMapDirty = true;
        }
        #endregion
        #region Old code

        /// <summary>
        /// Four-corner bilinear sampler that finds the grid points around u,v, converts them back
        /// to normalized coordinates and weights each corner by its distance. It returns 0 for an
        /// unloaded or empty map and takes early exits when the sample lies on a grid point, row or
        /// column.
        /// </summary>
        private float GetDataBilinear_original(float u, float v)
        {
            if (!this.isLoaded || this.data == null || this.data.Length == 0)
            {
                return 0.0f;
            }

            float wI = resolution.x - 1.0f;
            float hI = resolution.y - 1.0f;

            Vector2 uvLowLeft = new Vector2((float)Mathf.Floor(wI * u), (float)Mathf.Floor(hI * v));
            Vector2 uvLowRight = new Vector2((float)Mathf.Ceil(wI * u), (float)Mathf.Floor(hI * v));
            Vector2 uvTopLeft = new Vector2((float)Mathf.Floor(wI * u), (float)Mathf.Ceil(hI * v));
            Vector2 uvTopRight = new Vector2((float)Mathf.Ceil(wI * u), (float)Mathf.Ceil(hI * v));

            // Get the UVs
            float u1, v1, u2, v2;
            // u1, v1 and u2, v2 are the normalized coordinates of the lower-left and upper-right
            // grid points around the sample.
            u1 = uvLowLeft.x / wI;
            v1 = uvLowLeft.y / hI;
            u2 = uvTopRight.x / wI;
            v2 = uvTopRight.y / hI;

            // Get the factors              
            float f1, f2, f3, f4, n;
            f1 = u2 - u;
            f2 = v2 - v;
            f3 = u - u1;
            f4 = v - v1;
            // n divides by the cell's area in uv units: for a 5x5 map the area is 0.25 * 0.25 =
            // 0.0625, so n = 16. n is infinite when the sample sits on a grid line, but those
            // cases return through the early exits before the final formula uses n.
            n = 1.0f / ((u2 - u1) * (v2 - v1));

            uint wI1 = (uint)(uvLowLeft.y * resolution.y + uvLowLeft.x);
            if (wI1 < 0 || wI1 >= data.Length)
            {
                Debug.LogError("GetDataBilinear Would have gone out of range !! wI:" + wI1 + " u:" + u + " v:" + v);
                return 0.0f;
            }
            float a1 = data[wI1];

            // When floor and ceil agree on both axes, the sample lies exactly on a grid point and
            // needs no blending.
            if (uvLowLeft.x == uvTopRight.x && uvLowLeft.y == uvTopRight.y) // Are we on the edge?
            {
                return a1;
            }

            uint wI2 = (uint)(uvLowRight.y * resolution.y + uvLowRight.x);
            float a2 = 0.0f;
            if (wI2 < 0 || wI2 >= data.Length)
            {
                Debug.LogError("GetDataBilinear Would have gone out of range !! wI2:" + wI2 + " u:" + u + " v:" + v);
                return 0.0f;
            }
            a2 = data[wI2];

            if (uvLowLeft.y == uvTopLeft.y)
            {
                // we're on the same horizontal line here, so get the difference between the two
                // and multiply by how close we are to the left uv
                return ((f1 / (u2 - u1)) * a1) + ((f3 / (u2 - u1)) * a2);
            }

            uint wI3 = (uint)(uvTopLeft.y * resolution.y + uvTopLeft.x);
            float a3 = 0.0f;
            if (wI3 < 0 || wI3 >= data.Length)
            {
                Debug.LogError("GetDataBilinear Would have gone out of range !! wI3:" + wI3 + " u:" + u + " v:" + v);
                return 0.0f;
            }
            a3 = data[wI3];

            if (uvLowLeft.x == uvTopRight.x) // on the same vertical line, do the same as above but vertically
            {
                return ((f2 / (v2 - v1)) * a1) + ((f4 / (v2 - v1)) * a3);
            }

            float a4 = 0.0f;
            uint wI4 = (uint)(uvTopRight.y * resolution.y + uvTopRight.x);
            if (wI4 < 0 || wI4 >= data.Length)
            {
                Debug.LogError("GetDataBilinear Would have gone out of range h4 !! wI4:" + wI4 + " u:" + u + " v:" + v);
                return 0.0f;
            }
            a4 = data[wI4];

            // If we're at 0, we can cheat a bit to return the right result
            if (u == 0 && v == 0)
            {
                return data[0];
            }

            if (u == 0)    // left edge case
            {
                return ((f2 / (v2 - v1)) * a1) + ((f4 / (v2 - v1)) * a3);
            }

            if (v == 0)
            {
                return ((f1 / (u2 - u1)) * a1) + ((f3 / (u2 - u1)) * a2); // same as vertical case, but horizontal instead
            }

            // How much each corner contributes to the result..
            return n * ((a1 * f1 * f2) + (a2 * f3 * f2) + (a3 * f1 * f4) + (a4 * f3 * f4));
        }
        #endregion
    }
}
