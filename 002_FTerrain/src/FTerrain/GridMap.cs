/*
 * Holds a width-by-height grid of struct values in a row-major array (index = row * width +
 * column) and builds loading, saving, texture conversion, resampling, block copying, merging and
 * edge blending on top of CellDataMap's load, unload and save lifecycle. Type-specific work goes
 * through virtual hooks, several of which throw NotImplementedException here and are supplied by
 * subclasses such as FloatMap. The resolution setter goes through Resample, which rebuilds data at
 * the new size, whereas Set and __init replace size and data together. A texture built from the
 * data is cached until Internal_Unload destroys it.
 */
using System;
using System.IO;
using UnityEngine;

namespace FTerrain
{
    /// <summary>
    /// TData is limited to structs, so new arrays start at default values; GetData, Resample and
    /// the merge methods leave cells they don't fill at those defaults.
    /// </summary>
    [Serializable]
    public class GridMap<TData> : CellDataMap where TData : struct
    {
        /// <summary>
        /// Width in x and height in y, stored as floats and truncated to int by the width and
        /// height properties.
        /// </summary>
        public UnityEngine.Vector2 m_Resolution;
        /// <summary>
        /// Row-major cells; the length is width * height after __init, Resample or Internal_Load,
        /// and 0 after a loaded map is unloaded.
        /// </summary>
        public TData[] data;

        /// <summary>
        /// Built lazily by the texture getter and destroyed in Internal_Unload.
        /// </summary>
        protected Texture2D m_Texture;

        public GridMap() { }
        public GridMap(Vector2 _resolution, TData[] _data)
        {
            __init(_resolution, _data);
        }

        /// <summary>
        /// Resample runs before the field is assigned because it compares the new size with the old
        /// width and height. The assignment here also covers the case where the truncated size is
        /// unchanged and Resample leaves the field alone.
        /// </summary>
        public Vector2 resolution
        {
            get { return this.m_Resolution; }
            set
            {
                Resample(value);
                this.m_Resolution = value;
            }
        }

        /// <summary>
        /// Defaults used by Resample(Vector2), and so by the resolution setter: bilinear sampling
        /// on, median and Gaussian filtering off, unless a subclass overrides them.
        /// </summary>
        protected virtual bool WantsMedianFiltering { get { return false; } }
        protected virtual bool WantsGaussianFiltering { get { return false; } }
        protected virtual bool WantsBilinearFiltering { get { return true; } }

        public int width { get { return (int)this.resolution.x; } }
        public int height { get { return (int)this.resolution.y; } }

        /// <summary>
        /// Keeps _data only when its length equals the truncated width * height; otherwise it
        /// substitutes a zeroed array of that size and logs, so data and resolution agree
        /// afterwards. _data must not be null. A resolution of (3.9, 2) truncates to 3x2, so a
        /// 6-element array is accepted, and a zero size leaves the map unloaded.
        /// </summary>
        private void __init(Vector2 _resolution, TData[] _data)
        {
            int size = (int)(_resolution.x) * (int)(_resolution.y);
            if (_data.Length == size)
            {
                this.m_Resolution = _resolution;
                this.data = _data;
            }
            else
            {
                this.m_Resolution = _resolution;
                this.data = new TData[size];
                Debug.LogError(String.Format("_data.Length: {0} != res: {1}x{2}={3}", _data.Length, (int)(_resolution.x), (int)(_resolution.y), (int)(_resolution.x) * (int)(_resolution.y)));
            }
            this.m_isLoaded = size > 0;
        }

        /// <summary>
        /// Replaces size and data together without resampling, then marks the map dirty; the merge
        /// and slice methods use it to install newly built arrays.
        /// </summary>
        public virtual void Set(Vector2 _resolution, TData[] _data)
        {
            __init(_resolution, _data);
            this.SetDirty();
        }

        #region Texture utilities

        /// <summary>
        /// Per-pixel conversion used by Internal_LoadFromTexture, where an exception it throws is
        /// caught and logged.
        /// </summary>
        protected virtual TData ColorToDataConverter(Color color)
        {
            throw new NotImplementedException("GridMap:ColorToDataConverter() must be implemented by subclasses");
        }

        /// <summary>
        /// Reads the part of the texture covered by uvRect at mipLevel and replaces this map's size
        /// and contents with it, converting each pixel into one cell. Clamp pins the rect inside
        /// [0,1]; Repeat wraps its origin into [0,1) and caps its far edges at 1; other wrap modes
        /// use the rect as given. If the mapped block is empty, nothing changes.
        /// </summary>
        protected void Internal_LoadFromTexture(Texture2D texture, UnityEngine.Rect uvRect, int mipLevel,
            TextureWrapMode wrapMode)
        {
            switch (wrapMode)
            {
                case TextureWrapMode.Clamp:
                    uvRect.xMin = UnityEngine.Mathf.Clamp01(uvRect.xMin);
                    uvRect.yMin = UnityEngine.Mathf.Clamp01(uvRect.yMin);
                    uvRect.xMax = UnityEngine.Mathf.Clamp01(uvRect.xMax);
                    uvRect.yMax = UnityEngine.Mathf.Clamp01(uvRect.yMax);
                    break;
                case TextureWrapMode.Repeat:
                    // Setting x and y moves the rect while keeping its width and height, so xMax
                    // and yMax shift with it before being capped at 1.
                    uvRect.x = UnityEngine.Mathf.Repeat(uvRect.xMin, 1.0f);
                    uvRect.y = UnityEngine.Mathf.Repeat(uvRect.yMin, 1.0f);
                    uvRect.xMax = UnityEngine.Mathf.Min(uvRect.xMax, 1.0f);
                    uvRect.yMax = UnityEngine.Mathf.Min(uvRect.yMax, 1.0f);
                    break;
            }
            int x, sx;
            Virtual2DGrid.UVMap(uvRect.xMin, uvRect.width, texture.width, out x, out sx);
            int y, sy;
            Virtual2DGrid.UVMap(uvRect.yMin, uvRect.height, texture.height, out y, out sy);
            if (sx > 0 && sy > 0)
            {
                var pixels = texture.GetPixels(x, y, sx, sy, mipLevel);
                // Setting resolution first resizes data to sx * sy cells, resampling the old
                // contents if the map is loaded, so every index written below is in range.
                this.resolution = new Vector2(sx, sy);
                try
                {
                    for (int j = 0; j < sy; ++j)
                    {
                        for (int i = 0; i < sx; ++i)
                        {
                            this.data[j * sx + i] = ColorToDataConverter(pixels[j * sx + i]);
                        }
                    }
                    this.m_isLoaded = true;
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>
        /// Must return width * height * 4 bytes so that LoadRawTextureData fills the RGBA32 texture
        /// exactly.
        /// </summary>
        protected virtual byte[] ConvertDataToBytes()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// On first use, builds an RGBA32 texture of the grid's size from ConvertDataToBytes and
        /// caches it; later calls return the cached texture. It logs and returns null when nothing
        /// is loaded. DontSaveInEditor keeps the generated texture out of saved scenes.
        /// </summary>
        public Texture2D texture
        {
            get
            {
                if (m_Texture == null)
                {
                    if (!isLoaded)
                    {
                        Debug.LogError("Cannot get_Texture() if !isLoaded");
                        return null;
                    }
                    var res = (Vector2i)resolution;

                    var tex = new Texture2D(res.x, res.y, TextureFormat.RGBA32, false);
                    byte[] bytes = ConvertDataToBytes();
                    tex.LoadRawTextureData(bytes);
                    tex.Apply();
                    tex.hideFlags = HideFlags.DontSaveInEditor;
                    m_Texture = tex;
                }
                return m_Texture;
            }
            set
            {
                // Loads the whole texture with its own wrap mode, replacing both resolution and
                // data.
                Internal_LoadFromTexture(value, new Rect(0, 0, 1, 1), 0, value.wrapMode);
            }
        }

        #endregion
        #region Serializing

        protected virtual TData ReadDatumFromStream(System.IO.BinaryReader stream)
        {
            throw new NotImplementedException("GridMap:ReadDatumFromStream() must be implemented from subclasses");
        }

        /// <summary>
        /// Runs the base load first, then sizes data from the width and height present afterwards.
        /// The map is marked loaded before the file is read, so a missing file gives a loaded grid
        /// of default values. Cells are read in row-major order, one ReadDatumFromStream call each;
        /// a short or unreadable file is logged and leaves the remaining cells at their defaults. A
        /// zero size skips everything after the base load.
        /// </summary>
        protected override void Internal_Load(string path, string name)
        {
            base.Internal_Load(path, name);
            int size = this.width * this.height;
            if (size > 0)
            {
                string filePath = String.Format("{0}/{1}", path, name);
                this.data = new TData[size];
                this.m_isLoaded = true;
                if (System.IO.File.Exists(filePath))
                {
                    try
                    {
                        using (System.IO.BinaryReader stream = new System.IO.BinaryReader(System.IO.File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read)))
                        {
                            for (int i = 0; i < size; ++i)
                            {
                                this.data[i] = this.ReadDatumFromStream(stream);
                            }
                        }
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when the base unload succeeds: a loaded map's data becomes an empty array, and
        /// the cached texture is destroyed immediately instead of at the end of the frame.
        /// </summary>
        protected override bool Internal_Unload()
        {
            if (base.Internal_Unload()) {
                if (this.isLoaded)
                {
                    this.data = new TData[0];
                }
                if (m_Texture != null)
                {
                    GameObject.DestroyImmediate(m_Texture);
                    m_Texture = null;
                }
                return true;
            }
            return false;
        }

        protected virtual void WriteDatumToStream(System.IO.BinaryWriter stream, TData dat)
        {
            throw new NotImplementedException("GridMap:WriteDatumToStream() must be implemented by subclasses");
        }

        /// <summary>
        /// Writes every cell to path/tmp-name first, then deletes the old file and moves the
        /// temporary file into place, so a failure while writing leaves the previous file intact.
        /// When the data length doesn't match width * height, nothing is written but the method
        /// still returns true. An exception while writing or moving is logged and gives false, and
        /// a failed base save also gives false.
        /// </summary>
        protected override bool Internal_Save(string path, string name)
        {
            if (base.Internal_Save(path, name))
            {
                string tempFilePath = String.Format("{0}/tmp-{1}", path, name);
                string filePath = String.Format("{0}/{1}", path, name);
                try
                {
                    int size = this.width * this.height;
                    if (this.data.Length == size)
                    {
                        using (System.IO.BinaryWriter stream = new System.IO.BinaryWriter(System.IO.File.Open(tempFilePath, FileMode.Create)))
                        {
                            for (int i = 0; i < size; ++i)
                            {
                                WriteDatumToStream(stream, this.data[i]);
                            }
                        }
                        if (System.IO.File.Exists(filePath))
                        {
                            System.IO.File.Delete(filePath);
                        }
                        System.IO.File.Move(tempFilePath, filePath);
                    }
                    else
                    {
                        Debug.LogError(String.Format("data.Length({0}) != size({1})", data.Length, size));
                    }
                    return true;
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Copies a blockWidth x blockHeight rectangle, starting at column x and row y, into a new
        /// row-major array whose stride is blockWidth. Bounds are not checked, so a block that
        /// reaches past the grid throws IndexOutOfRangeException. An unloaded map logs an error and
        /// returns the zeroed block. On a 4-wide map, GetData(1, 2, 2, 1) returns cells 9 and 10.
        /// </summary>
        public TData[] GetData(int x, int y, int blockWidth, int blockHeight)
        {
            TData[] d = new TData[blockWidth * blockHeight];
            if (this.isLoaded)
            {
                int wRes = (int)(this.resolution.x);
                for (int j = y; j < y + blockHeight; ++j)
                {
                    for (int i = x; i < x + blockWidth; ++i)
                    {
                        d[(i - x) + (j - y) * blockWidth] = this.data[i + j * wRes];
                    }
                }
            } else {
                Debug.LogError("Cannot get data of a map that is not loaded");
            }
            return d;
        }

        /// <summary>
        /// Inverse of GetData: writes dat row by row into the rectangle at column x and row y,
        /// using this.width as the stride, then marks the map dirty. dat must hold at least
        /// blockWidth * blockHeight values. A zero-sized block writes nothing but still marks the
        /// map dirty; negative sizes are rejected with a log.
        /// </summary>
        public void SetData(int x, int y, int blockWidth, int blockHeight, TData[] dat)
        {
            if (this.isLoaded)
            {
                if (blockWidth >= 0 && blockHeight >= 0)
                {
                    int wRes = this.width;
                    for (int j = y; j < y + blockHeight; ++j)
                    {
                        for (int i = x; i < x + blockWidth; ++i)
                        {
                            this.data[i + j * wRes] = dat[(i - x) + (j - y) * blockWidth];
                        }
                    }
                    this.SetDirty();
                }
                else {
                    Debug.LogError("(blockWidth < 0 || blockHeight < 0)");
                }
            }
            else
            {
                Debug.LogError("Cannot set data of a map that is not loaded");
            }
        }

        /// <summary>
        /// After the base copy, gives the copy its own resolution and a new array holding this
        /// map's values, so edits to the copy's data don't reach this map. A result that isn't a
        /// GridMap&lt;TData&gt; is returned as the base copy made it.
        /// </summary>
        public override T Copy<T>()
        {
            T copy = base.Copy<T>();
            if (copy is GridMap<TData>) {
                GridMap<TData> cp = (copy as GridMap<TData>);
                cp.m_Resolution = this.m_Resolution;
                TData[] cpData = new TData[data.Length];
                this.data.CopyTo(cpData, 0);
                cp.data = cpData;
            }
            return copy;
        }
        #region Resampling

        public void Resample(Vector2 newResolution)
        {
            Resample(newResolution, this.WantsBilinearFiltering, this.WantsMedianFiltering, this.WantsGaussianFiltering);
        }

        /// <summary>
        /// Rebuilds data at newResolution. For a loaded map whose size changes, each new cell is
        /// filled from the UV of that cell in a 1x1 grid, either through GetDataBilinear or by
        /// taking the old cell at that UV, and the optional filters run on the new array before it
        /// replaces data. An unloaded map, or a target with a non-positive axis, skips sampling and
        /// gets an array of default values at the new size; when an axis is 0 the array is empty
        /// and the map stays unloaded. An unchanged truncated size leaves everything as it is.
        /// </summary>
        public void Resample( Vector2 newResolution, bool bilinear, bool median, bool gaussian)
        {
            Vector2i nc = (Vector2i)(newResolution);
            if (nc.x <= 0 || nc.y <= 0)
            {
                this.m_isLoaded = false;
            }
            if (this.isLoaded)
            {
                int w = (int)(this.width);
                int h = (int)(this.height);
                if (nc.x != w || nc.y != h)
                {

                    TData[] newData = new TData[nc.x * nc.y];
                    Virtual2DGrid g1 = Virtual2DGrid.newWithSizeAndResolution(Vector2.one, new Vector2i(w, h));
                    Virtual2DGrid g2 = Virtual2DGrid.newWithSizeAndResolution(Vector2.one, newResolution);
                    Vector2 subGridUV = Vector2.zero;
                    Vector2i subGridCoordinate = Vector2i.zero;

                    for (int j = 0; j < nc.y; ++j)
                    {
                        for (int i = 0; i < nc.x; ++i)
                        {
                            subGridUV = g2.UvOfSubGridAtCoordinates(i, j);
                            if (bilinear)
                            {
                                newData[j * nc.x + i] = this.GetDataBilinear(subGridUV);
                            }
                            else {
                                g1.subGridCoordsAtUV(subGridUV, ref subGridCoordinate);
                                newData[j * nc.x + i] = this.data[subGridCoordinate.y * w + subGridCoordinate.x];
                            }
                        }
                    }

                    if(median) {
                        // The filter radius is the integer shrink factor on each axis: going from
                        // 512x512 to 128x128 gives 4, a 9x9 window, while any enlargement gives 0
                        // and a window of the cell alone.
                        MedianFilter(newData, nc, new Vector2i(w / nc.x, h / nc.y));
                    }
                    if (gaussian)
                    {
                        // Uses a fixed radius of 1 over the whole new grid.
                        GaussianFilter(newData, nc, 1);
                    }

                    // Copy back
                    this.m_Resolution = newResolution;
                    this.data = newData;
                    this.SetDirty();
                }
            }
            else
            {
                this.m_Resolution = newResolution;
                this.data = new TData[nc.x * nc.y];
                this.m_isLoaded = this.data.Length > 0;
            }
        }

        public TData GetDataBilinear(Vector2 uv)
        {
            return GetDataBilinear(uv.x, uv.y);
        }

        /// <summary>
        /// The base version throws; Resample's bilinear path depends on a subclass override.
        /// </summary>
        public virtual TData GetDataBilinear(float u, float v)
        {
            throw new NotImplementedException("GridMap:GetDataBilinear() must be implemented in subclasses");
        }
        #endregion

        #region Filtering

        /// <summary>
        /// Runs the region filter over the whole grid.
        /// </summary>
        protected void GaussianFilter(TData[] d, Vector2i res, int r)
        {
            GaussianFilter(d, res, new Vector2i(0, 0), res, r);
        }

        protected virtual void GaussianFilter(TData[] d, Vector2i res, Vector2i start, Vector2i end, int r)
        {
            throw new NotImplementedException("GridMap:GaussianFilter() must be implemented in subclasses");
        }

        /// <summary>
        /// Replaces every cell, in row-major order, with Median over a window reaching r cells to
        /// each side, clipped to the grid. The filter works in place, so a cell's window already
        /// holds filtered values from earlier rows and from cells to its left. With r = (1, 1),
        /// cell (0, 0) uses the 2x2 window x 0..1, y 0..1.
        /// </summary>
        protected void MedianFilter(TData[] d, Vector2i dataRes, Vector2i r)
        {
            Vector2i start;
            Vector2i end;
            int w = dataRes.x;
            int h = dataRes.y;
            for (int y = 0; y < h; ++y)
            {
                for (int x = 0; x < w; ++x)
                {
                    start.x = UnityEngine.Mathf.Max(0, x - r.x);
                    start.y = UnityEngine.Mathf.Max(0, y - r.y);
                    end.x = UnityEngine.Mathf.Min(w, x + r.x + 1);
                    end.y = UnityEngine.Mathf.Min(h, y + r.y + 1);
                    d[y * w + x] = Median(d, dataRes, start, end);
                }
            }
        }

        protected virtual TData Median(TData[] d, Vector2i res, Vector2i start, Vector2i end)
        {
            throw new NotImplementedException("GridMap:Median() must be implemented in subclasses");
        }
        #endregion

        /// <summary>
        /// Resamples a copy of map to the number of cells uvRect covers in this grid and pastes it
        /// there. Positions are measured on the (size - 1) span, and the + 1 includes both edges:
        /// for a 101x101 grid and uvRect (0.5, 0, 0.5, 0.5), the paste starts at column 50, row 0,
        /// and is 51x51, ending on column 100. map's data isn't modified, and the temporary copy is
        /// unloaded afterwards. If either map is unloaded, nothing happens.
        /// </summary>
        public void SetDataSliceFromMap<TMap>(TMap map, Rect uvRect) where TMap : GridMap<TData>, new()
        {
            if (this.isLoaded && map.isLoaded)
            {
                int w = this.width;
                int h = this.height;
                int x = UnityEngine.Mathf.RoundToInt((w - 1) * uvRect.xMin);
                int y = UnityEngine.Mathf.RoundToInt((h - 1) * uvRect.yMin);
                int sizex = UnityEngine.Mathf.RoundToInt((w - 1) * uvRect.width) + 1;
                int sizey = UnityEngine.Mathf.RoundToInt((h - 1) * uvRect.height) + 1;
                Vector2 mapRes = new Vector2(sizex, sizey);
                TMap tmp = map.Copy<TMap>();
                tmp.Resample(mapRes);
                this.SetData(x, y, sizex, sizey, tmp.data);
                tmp.Unload(true);
            }
        }

        /// <summary>
        /// Works in the opposite direction: crops the uvRect region out of map, using the same
        /// inclusive (size - 1) scheme on map's grid, installs it as this map's data and resamples
        /// it back to this map's previous resolution, so the slice is stretched over the whole
        /// grid.
        /// </summary>
        public void SetDataFromMapSlice<TMap>(TMap map, Rect uvRect) where TMap : GridMap<TData>, new()
        {
            if (this.isLoaded && map.isLoaded)
            {
                int w = map.width;
                int h = map.height;
                int x = UnityEngine.Mathf.RoundToInt((w - 1) * uvRect.xMin);
                int y = UnityEngine.Mathf.RoundToInt((h - 1) * uvRect.yMin);
                int sizex = UnityEngine.Mathf.RoundToInt((w - 1) * uvRect.width) + 1;
                int sizey = UnityEngine.Mathf.RoundToInt((h - 1) * uvRect.height) + 1;
                Vector2 localRes = this.resolution;
                this.Unload(true);
                this.Set(new Vector2(sizex, sizey), map.GetData(x, y, sizex, sizey));
                this.Resample(localRes);
                this.SetDirty();
            }
        }

        #region Blending

        /// <summary>
        /// Builds a new map with this map on the left and right beside it; the width is the sum of
        /// the widths and the height is the larger height. resX and resX2 hold heights and resY and
        /// resY2 hold widths; the loop variable x walks rows and y walks columns. Rows that a
        /// shorter map lacks, and all of an unloaded map's area, stay at default values. 4x3 and
        /// 2x5 give 6x5, with this map filling columns 0-3 of rows 0-2.
        /// </summary>
        public T MergeRight<T>(T right) where T : GridMap<TData>, new()
        {
            int resX = (int)(this.resolution.y);
            int resX2 = (int)(right.resolution.y);
            int resY = (int)(this.resolution.x);
            int resY2 = (int)(right.resolution.x);
            int newW = resY + resY2;
            int newH = UnityEngine.Mathf.Max(resX, resX2);
            TData[] newData = new TData[newW * newH];
            if (this.isLoaded)
            {
                for (int x = 0; x < resX; ++x)
                {
                    for (int y = 0; y < resY; ++y)
                    {
                        newData[x * newW + y] = this.data[x * resY + y];
                    }
                }
            }
            if (right.isLoaded)
            {
                for (int x = 0; x < resX2; ++x)
                {
                    for (int y = resY; y < newW; ++y)
                    {
                        newData[x * newW + y] = right.data[x * resY2 + (y - resY)];
                    }
                }
            }
            T newMap = new T();
            newMap.Set(new Vector2(newW, newH), newData);
            return newMap;
        }

        /// <summary>
        /// Places bot's rows after this map's rows; the height is the sum of the heights and the
        /// width is the larger width. Columns a narrower map lacks, and an unloaded map's area,
        /// stay at default values. 4x3 and 2x5 give 4x8, with bot filling columns 0-1 of rows 3-7.
        /// </summary>
        public T MergeBottom<T>(T bot) where T : GridMap<TData>, new()
        {
            int resX = (int)(this.resolution.y);
            int resX2 = (int)(bot.resolution.y);
            int resY = (int)(this.resolution.x);
            int resY2 = (int)(bot.resolution.x);
            int newW = UnityEngine.Mathf.Max(resY, resY2);
            int newH = resX + resX2;
            TData[] newData = new TData[newW * newH];
            if (this.isLoaded)
            {
                for (int x = 0; x < resX; ++x)
                {
                    for (int y = 0; y < resY; ++y)
                    {
                        newData[x * newW + y] = this.data[x * resY + y];
                    }
                }
            }
            if (bot.isLoaded)
            {
                for (int x = resX; x < newH; ++x)
                {
                    for (int y = 0; y < resY2; ++y)
                    {
                        newData[x * newW + y] = bot.data[(x - resX) * resY2 + y];
                    }
                }
            }

            T newMap = new T();
            newMap.Set(new Vector2(newW, newH), newData);
            return newMap;
        }

        /// <summary>
        /// Blends the shared edge with another map. Both maps must have the same resolution along that edge.
        /// </summary>
        /// <param name="map"></param>
        /// <param name="side"></param>
        /// <param name="ignoreUnloaded"></param>
        public void BlendWithMap(GridMap<TData> map, CustomSide side, bool ignoreUnloaded = false)
        {
            if (map == null)
            {
                Debug.LogError("GridMap:BlendMaps() null map2");
                return;
            }

            if (!this.isLoaded || !map.isLoaded)
            {
                if(!ignoreUnloaded) {
                    Debug.LogError("GridMap:BlendMaps() both maps must be loaded.");
                }
                return;
            }

            TData[] data1 = map.data;
            int wRes0 = 0;
            int wRes1 = 0;

            int w = this.width;
            int h = this.height;
            int offset = 0;

            // For Left and Right the shared edge runs down the rows, so its length is the height
            // and offset is the last column index; for Top and Bottom the edge is a row, and
            // offset is the start of the last row. A 4x3 map gets offset 3 sideways and 8
            // vertically.
            if (side == CustomSide.Right || side == CustomSide.Left)
            {
                wRes0 = h;
                wRes1 = map.height;
                offset = w - 1;
            }
            else if (side == CustomSide.Top || side == CustomSide.Bottom)
            {
                wRes0 = w;
                wRes1 = map.width;
                offset = w * (h - 1);
            }

            // Only the lengths along the shared edge are compared here.
            if (wRes0 != wRes1)
            {
                Debug.LogError("GridMap:BlendMaps() maps must have the same resolution");
                return;
            }

            bool setDirty, setOtherMapDirty;
            // Through the out flags, the hook reports which maps it changed: the base version
            // changes only this map, while FloatMap's version changes both.
            this.Internal_DoBlend(data1, w, wRes1, offset, side, out setDirty, out setOtherMapDirty);

            if (setDirty) {
                this.SetDirty();
            }
            if (setOtherMapDirty)
            {
                map.SetDirty();
            }
        }

        /// <summary>
        /// Overwrites this map's edge with the neighbour's opposite edge: Right takes the
        /// neighbour's first column, Bottom its last row and Top its first row. The neighbour is
        /// only read, so only this map reports dirty.
        /// </summary>
        protected virtual void Internal_DoBlend(TData[] data1, int w, int wRes1, int off, CustomSide side, out bool setDirty, out bool setOtherMapDirty)
        {
            switch (side)
            {
                case CustomSide.Left:
                    // Take the right column of the other map and set it on our left column.
                    for (int i = 0; i < wRes1; ++i)
                    {
                        this.data[i * w] = data1[i * w + off];
                    }
                    break;
                case CustomSide.Right:
                    for (int i = 0; i < wRes1; ++i)
                    {
                        this.data[i * w + off] = data1[i * w];
                    }
                    break;
                case CustomSide.Bottom:
                    for (int i = 0; i < wRes1; ++i)
                    {
                        this.data[i] = data1[i + off];       
                    }
                    break;
                case CustomSide.Top:
                    for (int i = 0; i < wRes1; ++i)
                    {
                        this.data[i + off] = data1[i];
                    }
                    break;
            }

            setDirty = true;
            setOtherMapDirty = false;
        }
        #endregion
    }
}
