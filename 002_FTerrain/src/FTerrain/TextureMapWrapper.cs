/*
 * Wraps one Texture2D as a cell data map. The data property owns the texture: it destroys any
 * texture it replaces and keeps the stored resolution and the loaded flag in step with it. Loading
 * decodes an image file from path/name, or makes a blank texture of the stored size, and saving
 * writes PNG. Resample, the two slice copies, edge blending and brush painting all read pixels,
 * build colour arrays, write them back, then call Apply and SetDirty. The filter helpers work on
 * flat colour arrays laid out row by row with index y * width + x.
 */
using UnityEngine;
using System.IO;
using FTerrain;

namespace FTerrain
{
    [System.Serializable]
    public class TextureMapWrapper : CellDataMap
    {
        /// <summary>
        /// The owned texture. Writing this field directly, as Copy does, skips the setter's destroy
        /// step and its updates to the size and the loaded flag.
        /// </summary>
        public Texture2D m_Data ;
        /// <summary>
        /// Size in pixels, with x as width and y as height, which width, height and Internal_Load
        /// read. When no file exists, Internal_Load builds a blank texture of this size if either
        /// side is above zero.
        /// </summary>
        public Vector2 m_Resolution;
        
        public TextureMapWrapper()
        {
            m_Data = null;
        }

        public TextureMapWrapper(Texture2D _texture)
        {
            // Goes through the data setter, so the texture's size becomes the resolution and a 0×0
            // texture is destroyed and left null.
            data = _texture;
        }

        // Shorthand accessors

        public Texture2D data
        {
            get
            {
                return m_Data;
            }
            set
            {
                // Assigning the texture already held does nothing. Otherwise the previous texture
                // is destroyed immediately, so no other holder may keep using it, and the wrapper
                // takes over the new one.
                if (m_Data != value)
                {
                    if (m_Data != null)
                    {
                        GameObject.DestroyImmediate(m_Data);
                    }
                    m_Data = value;
                    if (m_Data != null)
                    {
                        // A texture whose width and height are both 0 is destroyed and treated as
                        // null; a texture with only one zero side is kept.
                        if (m_Data.width == 0 && m_Data.height == 0)
                        {
                            GameObject.DestroyImmediate(m_Data);
                            m_Data = null;
                        }
                    }
                    // The resolution follows the texture: for example, a 512×256 texture stores
                    // (512, 256), and null stores (0, 0).
                    if (m_Data != null)
                    {
                        m_Resolution = new Vector2((float)m_Data.width, (float)m_Data.height);
                    }
                    else
                    {
                        m_Resolution = new Vector2(0, 0);
                    }
                    // width and height read the resolution just written, so the map counts as
                    // loaded only when both sides are positive.
                    m_isLoaded = (width > 0 && height > 0);

                }
            }
        }

        public Vector2 resolution
        {
            get
            {
                return m_Resolution;
            }
            set
            {
                // Resamples the texture to the new size first, then stores the requested value
                // over the size the data setter recorded. Requesting (0, 0) clears the texture.
                Resample(value);
                m_Resolution = value;
            }
        }

        /// <summary>
        /// Truncating casts of the stored resolution, used as pixel counts throughout.
        /// </summary>
        public int width { get { return (int)m_Resolution.x; } }
        public int height { get { return (int)m_Resolution.y; } }

        // Static Functions
        public static Texture2D MakeNew(int _width, int _height)
        {
            // A size of zero or below on either side yields null, and callers assign that through
            // data to clear the map.
            if (_width <= 0 || _height <= 0)
            {
                return null;
            }
            // 32-bit ARGB without mipmaps, which matches the 4 bytes per pixel that
            // Internal_GetByteSize counts. Clamp stops bilinear reads at a border from wrapping to
            // the opposite edge.
            Texture2D newTexture = new Texture2D(_width, _height, TextureFormat.ARGB32, false);
            newTexture.wrapMode = TextureWrapMode.Clamp;
            newTexture.filterMode = FilterMode.Bilinear;
            return newTexture;
        }

        // Dynamic Functions

        public override void SetDirty()
        {
            base.SetDirty();
        }
        protected override void Internal_Load(string path, string name)
        {
            base.Internal_Load(path, name);
            // The file is path/name; for example, path "Maps" and name "cell.png" give
            // "Maps/cell.png".
            string fullPath = string.Format("{0}/{1}", path, name);
            bool doesFileExist = File.Exists(fullPath);

            if (doesFileExist)
            {
                // LoadImage resizes this 1×1 placeholder to the decoded image's size, so the
                // starting size does not matter.
                Texture2D texture = MakeNew(1, 1);

                texture.LoadImage(File.ReadAllBytes(fullPath));
                // Keeps the texture out of the hierarchy and out of scene saving, so it lives only
                // through this wrapper.
                texture.hideFlags = HideFlags.HideAndDontSave;
                data = texture;
            }
            else if (width > 0 || height > 0)
            {
                // Create New   

                data = MakeNew(width, height);
            }
            else
            {
                data = null;
            }
            // Recomputed from the texture itself. With a stored size such as 256×0, MakeNew
            // returned null and the map stays unloaded.
            m_isLoaded = (m_Data != null);
        }
        protected override bool Internal_Save(string path, string name)
        {
            if (!base.Internal_Save(path, name))
            {
                return false;
            }

            // A map without a texture still reports success. Only a present texture is written,
            // and it is always encoded as PNG whatever the file name says.
            if (m_Data != null)
            {
                string fullPath = string.Format("{0}/{1}", path, name);
                File.WriteAllBytes(fullPath, m_Data.EncodeToPNG());

                m_Data.hideFlags = HideFlags.HideAndDontSave;
            }
            return true;
        }
        protected override bool Internal_Unload()
        {
            if (!base.Internal_Unload())
            {
                return false;
            }
            // The data setter destroys the texture and zeroes the resolution, so a later
            // Internal_Load with no file on disk leaves the map unloaded.
            data = null;
            return true;
        }

        public override T Copy<T>()
        {
            T dupMap = base.Copy<T>();

            TextureMapWrapper textureMap = dupMap as TextureMapWrapper;
            // Only a loaded source gives the copy its own texture, a PNG round trip of this one.
            // The field is written directly, so the setter's destroy step never runs on whatever
            // texture the copy already referenced.
            if (textureMap != null && isLoaded)
            {
                textureMap.m_Data = DataCopy();
            }
            return dupMap;
        }

        public Texture2D DataCopy()
        {
            // Duplicates the texture by encoding it to PNG and decoding it again; LoadImage
            // resizes the 1×1 texture to the source size. Requires data to be non-null.
            Texture2D newTexture = MakeNew(1, 1);
            newTexture.LoadImage(data.EncodeToPNG());
            return newTexture;
        }

        public void Resample(Vector2 newResolution, bool median = false, bool gaussian = false)
        {
            Vector2i newRes = (Vector2i)newResolution;

            // Either side above zero counts as a real size. Only sizes with no positive side reach
            // the else branch, which clears the texture.
            if (newRes.x > 0 || newRes.y > 0)
            {
                // An unloaded map gets a blank texture of the new size instead of resampled
                // pixels; MakeNew gives null if either side is not positive.
                if (isLoaded)
                {
                    int texWidth = width;
                    int texHeight = height;

                    if (texWidth > 0 && texHeight > 0)
                    {
                        // At the same size nothing is rebuilt and SetDirty is not called.
                        if (newRes.x != texWidth || newRes.y != texHeight)
                        {
                            // A grid of unit size split into the new resolution supplies, through
                            // uvBottomLeft, the UV at which the old texture is sampled bilinearly
                            // for each output cell.
                            Virtual2DGrid newGrid = Virtual2DGrid.newWithSizeAndResolution(Vector2.one, newResolution);
                            Color[] oldData = data.GetPixels();
                            Color[] newData = new Color[newRes.x * newRes.y];
                            Vector2 uvBottomLeft = Vector2.zero;
                      

                            for (int vVal = 0; vVal < newRes.y; ++vVal)
                            {                                                        
                                for (int uVal = 0; uVal < newRes.x; ++uVal)
                                {
                                    newGrid.UvOfSubGridAtCoordinates(uVal, vVal, ref uvBottomLeft);
                                    // Pixels are stored row by row with index v * newRes.x + u, as
                                    // Texture2D.SetPixels expects; for example, at newRes.x 128,
                                    // pixel (3, 2) is index 259.
                                    newData[vVal * newRes.x + uVal] = GetDataBilinear(uvBottomLeft.x, uvBottomLeft.y);
                                }
                            }

                            if (median)
                            {
                                // The window radius is the old-to-new size ratio on each axis,
                                // using integer division. For example, 512 to 128 gives radius 4,
                                // a 9×9 window, while enlarging gives 0, a single-pixel window.
                                MedianFilter(newData, newRes, new Vector2i(texWidth / newRes.x, texHeight / newRes.y));
                            }
                            if (gaussian)
                            {
                                // Radius 1, so each pixel reaches its 3×3 neighbourhood.
                                GaussianFilter(newData, newRes, 1);
                            }

                            Texture2D newTexture = MakeNew(newRes.x, newRes.y);

                            newTexture.SetPixels(newData);
                            newTexture.Apply();
                            // Replacing data destroys the old texture and records the new size.
                            data = newTexture;
                            SetDirty();
                        }
                    }
                }
                else
                {
                    data = MakeNew(newRes.x, newRes.y);
                }
            }
            else
            {
                data = null;
            }
        }

        protected override long Internal_GetByteSize()
        {
            // Four bytes per ARGB32 pixel; for example, 256×256 gives 262144.
            return (4 * width * height);
        }

        protected void MedianFilter(Color[] d, Vector2i dataRes, Vector2i r)
        {
            // Replaces each pixel, in row order, with Median's average over a window of radius r.x
            // by r.y around it.
            Vector2i start = new Vector2i();
            Vector2i end = new Vector2i();

            int xMax = dataRes.x;
            int yMax = dataRes.y;

            for (int pY = 0; pY < yMax; ++pY)
            {
                for (int pX = 0; pX < xMax; ++pX)
                {
                    // The window is clamped to the array. For example, at pixel (0, 0) with radius
                    // (2, 2) it spans x 0..2 and y 0..2, with the end exclusive at 3.
                    start.x = Mathf.Max(0, pX - r.x);
                    start.y = Mathf.Max(0, pY - r.y);
                    end.x = Mathf.Min(xMax, pX + r.x + 1);
                    end.y = Mathf.Min(yMax, pY + r.y + 1);
                    d[pY * xMax + pX] = Median(d, dataRes, start, end);
                }
            }
        }   
        
        public static void GaussianFilter(Color[] d, Vector2i res, int r)
        {
            // Filters the whole array, with the region ending at res.
            GaussianFilter(d, res, new Vector2i(), res, r);
        }

        public static void GaussianFilter(Color[] d, Vector2i res, Vector2i start, Vector2i end, int r)
        {
            // A radius below 1 leaves the data untouched.
            if (r < 1)
            {
                return;
            }

            for (int pY = start.y; pY < end.y; ++pY)
            {
                for (int pX = start.x; pX < end.x; ++pX)
                {
                    // The neighbourhood is clamped to the start..end region, not only to the
                    // array, so pixels outside the region are never read or written.
                    int x1 = Mathf.Max(start.x, pX - r);
                    int x2 = Mathf.Min(end.x, pX + r + 1);
                    int y1 = Mathf.Max(start.y, pY - r);
                    int y2 = Mathf.Min(end.y, pY + r + 1);

                    float weight = 0;
                    int diffY = 0;
                    int diffX = 0;
                    for (int y = y1; y < y2; ++y)
                    {
                        diffY = y - pY;
                        for (int x = x1; x < x2; ++x)
                        {
                            diffX = x - pX;

                            // Gaussian 2D
                            weight = Mathf.Exp(-(5 * (diffX * diffX + diffY * diffY)));
                            // Each neighbour is pulled toward the centre pixel by weight exp(-5
                            // d²). The weight is 1 at the centre itself, which changes nothing,
                            // about 0.0067 for a side neighbour and about 0.000045 for a diagonal
                            // one.
                            d[y * res.x + x] = Color.Lerp(d[y * res.x + x], d[pY * res.x + pX], weight);
                        }
                    }
                }
            }
        }
        
        public static Color Median(Color[] d, Vector2i res, Vector2i start, Vector2i end)
        {
            // Sums every colour in the half-open window [start, end) and divides each channel by
            // the count; for example, channel values 0.2, 0.4 and 0.9 give 0.5.
            Color median = new Color(0, 0, 0, 0);
            int iter = 0;
            for (int y = start.y; y < end.y; ++y)
            {
                for (int x = start.x; x < end.x; ++x)
                {
                    median += d[y * res.x + x];
                    ++iter;
                }
            }

            median.r /= (float)iter;
            median.g /= (float)iter;
            median.b /= (float)iter;
            median.a /= (float)iter;
            return median;
        }

        public Color GetDataBilinear(float u, float v)
        {
            // u and v are normalized texture coordinates, and an unloaded map answers black.
            // Textures built by MakeNew clamp coordinates outside 0..1.
            if (isLoaded)
            {
                return data.GetPixelBilinear(u, v);
            }

            return Color.black;
        }

        public void SetDataSliceFromMap(TextureMapWrapper map, Rect uvRect)
        {
            // Does nothing unless both maps are loaded. Resamples the whole source map to fit the
            // pixel block that uvRect covers in this texture, then writes it there.
            if (isLoaded && map.isLoaded)
            {
                int width1 = width;
                int height1 = height;

                int startX;
                int endX;
                // UVMap turns a UV start and extent into a pixel start and a second value. The
                // Texture2D calls below use that second value as a block size, not as an end.
                Virtual2DGrid.UVMap(uvRect.xMin, uvRect.width, width1, out startX, out endX);

                int startY;
                int endY;
                Virtual2DGrid.UVMap(uvRect.yMin, uvRect.height, height1, out startY, out endY);

                Vector2 newSize = new Vector2(endX, endY);

                // The source pixels go into a temporary wrapper, so resampling never replaces or
                // destroys the source map's texture.
                TextureMapWrapper thisTexture = new TextureMapWrapper(MakeNew(map.width, map.height));
                thisTexture.data.SetPixels(map.data.GetPixels());
                thisTexture.Resample(newSize);

                // The resampled block is endX × endY pixels, which matches the block size passed
                // here.
                m_Data.SetPixels(startX, startY, endX, endY, thisTexture.data.GetPixels());
                        
                m_Data.Apply();
                SetDirty();
                // The temporary wrapper is destroyed only after its pixels have been copied into
                // this texture.
                thisTexture.Destroy();
            }
        }

        public void SetDataFromMapSlice(TextureMapWrapper map, Rect uvRect)
        {
            // The reverse of SetDataSliceFromMap: takes the block that uvRect covers in the source
            // map and stretches it over this whole map at its current resolution.
            if (isLoaded && map.isLoaded)
            {
                int width2 = map.width;
                int height2 = map.height;

                int startX;
                int endX;
                Virtual2DGrid.UVMap(uvRect.xMin, uvRect.width, width2, out startX, out endX);

                int startY;
                int endY;
                Virtual2DGrid.UVMap(uvRect.yMin, uvRect.height, height2, out startY, out endY);

                // Captured before data is replaced, because the data setter resets the resolution
                // to the slice's size.
                Vector2 newSize = resolution;

                // Block sizes come from UVMap's second outputs; for example, a 40×30 slice gives a
                // 40×30 texture.
                Texture2D originalData = MakeNew(endX, endY);
                originalData.SetPixels(map.data.GetPixels(startX, startY, endX, endY));
                // Resample sets dirty, we need to alter it directly first
                data = originalData;
                // Setting the property resamples the slice back to the captured size. SetDirty
                // follows because, when the sizes already match, Resample skips its own SetDirty.
                resolution = newSize;
                SetDirty();
            }
        }


        public void BlendWithMap(TextureMapWrapper map, CustomSide side, bool ignoreUnloaded = false)
        {
            // A null map, or a pair that is not fully loaded, returns without changes;
            // ignoreUnloaded only silences the second error.
            if (map == null)
            {
                Debug.LogError("TextureMapWrapper:BlendWithMap() null map2");
                return;
            }
            if (!isLoaded || !map.isLoaded)
            {
                if (!ignoreUnloaded)
                {
                    Debug.LogError("TextureMapWrapper:BlendWithMap() both maps must be loaded.");
                }
                return;
            }

            Texture2D data2 = map.data;

            int resA = 0;
            int resB = 0;
            //the x or y value of the edge range in texture 2
            int width1 = width;
            int height1 = height;
            int edge = 0;
            // Left and Right share a column, so the column heights must match; Top and Bottom
            // share a row, so the widths must match. edge is this map's last column or row index,
            // for example 255 for a 256-wide map. For any other side value both lengths stay 0 and
            // nothing is copied.
            if (side == CustomSide.Left || side == CustomSide.Right)
            {
                resA = height1;
                resB = map.height;
                edge = width1 - 1;
            }
            else if (side == CustomSide.Top || side == CustomSide.Bottom)
            {
                resA = width1;
                resB = map.width;
                edge = height1 - 1;
            }
            
            // A length mismatch logs an error and returns before either texture is touched.
            if (resA != resB) { Debug.LogError("GridMap:BlendMaps() wRes1:" + resA + " != wRes2:" + resB); return; }

            // In each case this map's border first takes the neighbour's facing border pixels, and
            // the second SetPixel writes that same value back, so both maps hold identical pixels
            // along the seam. Left pairs this map's column 0 with the neighbour's column edge, and
            // the other sides mirror this.
            switch (side)
            {
                case CustomSide.Left:
                    for (int i = 0; i < resA; i++)
                    {
                        m_Data.SetPixel(0, i, data2.GetPixel(edge, i));
                        data2.SetPixel(edge, i, m_Data.GetPixel(0, i));
                    }
                    break;
                case CustomSide.Right:
                    for (int i = 0; i < resA; i++)
                    {
                        m_Data.SetPixel(edge, i, data2.GetPixel(0, i));
                        data2.SetPixel(0, i, m_Data.GetPixel(edge, i));
                    }
                    break;
                case CustomSide.Bottom:
                    for (int i = 0; i < resA; i++)
                    {
                        m_Data.SetPixel(i, 0, data2.GetPixel(i, edge));
                        data2.SetPixel(i, edge, m_Data.GetPixel(i, 0));
                    }
                    break;
                case CustomSide.Top:
                    for (int i = 0; i < resA; i++)
                    {
                        m_Data.SetPixel(i, edge, data2.GetPixel(i, 0));
                        data2.SetPixel(i, 0, m_Data.GetPixel(i, edge));
                    }
                    break;
            }

            // Both textures changed, so each one gets Apply and SetDirty.
            data2.Apply();
            map.SetDirty();
            m_Data.Apply();
            SetDirty();
        }

        public void Paint(Texture2D brush, Rect paintRectInUvs, Rect brushRectInUvs, Color paintColor, float brushStrength, TextureEditMode textureEditMode)
        {
            // Painting requires a loaded map, and the brush texture is read with GetPixels, so it
            // must be readable.
            if (!isLoaded)
            {
                Debug.LogError("Cannot paint unloaded map");
                return;
            }

            // Get Rect to edit
            int width1 = width;
            int height1 = height;

            int startX;
            int endX;

            // The target block in texture pixels, as a start plus a block size from UVMap, as in
            // the slice methods.
            Virtual2DGrid.UVMap(paintRectInUvs.xMin, paintRectInUvs.width, width1, out startX, out endX);

            int startY;
            int endY;
            Virtual2DGrid.UVMap(paintRectInUvs.yMin, paintRectInUvs.height, height1, out startY, out endY);

            // Get Brush data
            int startU;
            int endU;

            int startV;
            int endV;
            // The source block in the brush texture, taken from brushRectInUvs.
            Virtual2DGrid.UVMap(brushRectInUvs.xMin, brushRectInUvs.width, brush.width, out startU, out endU);
            Virtual2DGrid.UVMap(brushRectInUvs.yMin, brushRectInUvs.height, brush.height, out startV, out endV);

            // When the target block is wider than the brush block, it is cut to the brush width.
            // If the target starts past the texture's middle, its start also moves right by the
            // cut amount, which keeps the block's right end. For example, startX 300, endX 40 and
            // endU 32 on a 512-wide map give startX 308. When the target is narrower, the brush
            // block is cut instead.
            if (endX > endU)
            {
                if (startX > width1 / 2)
                {
                    startX += endX - endU;
                }
                endX = endU;
            }
            else if (endX < endU)
            {
                endU = endX;
            }
            // The same alignment applied vertically, against half the texture height.
            if (endY > endV)
            {
                if (startY > height1 / 2)
                {
                    startY += endY - endV;
                }
                endY = endV;
            }
            else if (endY < endV)
            {
                endV = endY;
            }
            Color[] brushData = brush.GetPixels(startU, startV, endU, endV);
            // Both arrays are row-major blocks of the same intended size, so index i pairs a brush
            // pixel with the texture pixel it covers.
            Color[] editData = data.GetPixels(startX, startY, endX, endY);
            
            if (endX!=endU) { Debug.Log("pixWidth: " + endX + " brushWidth: " + endU); }
            if (endY!=endV) { Debug.Log("pixHeight: " + endY + " brushHeight: " + endV); }

            //the length of the x and y values of the edgeRange in both textures should be the smaller of the two values so no out of range errors are thrown
            if (editData.Length != brushData.Length)
            {
                Debug.LogError("paintRectInUvs: " +paintRectInUvs+" brushRectInUvs: "+brushRectInUvs+ 
                                    " texWidth: " +width1+" texHeight: "+height1+" brushWidth: " +brush.width+" brushHeight: "+brush.height);
            }
            for (int i = 0; i < editData.Length; ++i)
            {
                // The brush colour times the paint colour, normalized as a 4D vector; for example,
                // a white brush with red paint (1, 0, 0, 1) gives about (0.707, 0, 0, 0.707).
                Vector4 primaryColor = brushData[i] * paintColor;
                Color secondaryColor = primaryColor.normalized;
                // Strength scales the brush alpha; for example, alpha 0.5 at strength 0.4 gives
                // 0.2. This value is both the lerp factor and the amount added or subtracted.
                float brushTotalIntensity = brushData[i].a * brushStrength;
                switch (textureEditMode)
                {

                    case TextureEditMode.SetPixels:
                        {
                            // Set Pixels
                            editData[i] = Color.Lerp(editData[i], secondaryColor, brushTotalIntensity);
                            break;
                        }
                    case TextureEditMode.Multiply:
                        {
                            // Multiply
                            editData[i] = Color.Lerp(editData[i], editData[i] * secondaryColor, brushTotalIntensity);
                            break;
                        }
                    // Add and Subtract shift each channel by colour times intensity, with no
                    // clamping in this method.
                    case TextureEditMode.Add:
                        {
                            // Add
                            editData[i] = editData[i] + secondaryColor * brushTotalIntensity;
                            break;
                        }
                    case TextureEditMode.Subtract:
                        {
                            // Subtract
                            editData[i] = editData[i] - secondaryColor * brushTotalIntensity;
                            break;
                        }
                    // Divide, like any unknown mode, leaves the pixel unchanged and logs an error
                    // for every pixel.
                    case TextureEditMode.Divide:
                        {
                            Debug.LogError("Unsupported texture edit mode");
                            break;
                        }
                    default:
                        {
                            Debug.LogError("Unsupported texture edit mode");
                            break;
                        }
                }

            }
            // Apply
            m_Data.SetPixels(startX, startY, endX, endY, editData);
            // The edited block goes back at the same start and size it was read from, then it is
            // uploaded.
            m_Data.Apply();
            SetDirty();
        }
    }
}
