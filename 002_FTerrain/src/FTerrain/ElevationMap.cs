using System;
using UnityEngine;
namespace FTerrain
{
    [Serializable]
    public class ElevationMap : FloatMap
    {

        public ElevationMap()
            : base()
        {
        }

        public ElevationMap(Vector2 _resolution, float[] _data)
            : base(_resolution, _data)
        {
        }



        protected override bool WantsMedianFiltering

        {
            // Elevation data is neither median nor Gaussian filtered, unlike colour maps.
            get { return false; }

        }

        protected override bool WantsGaussianFiltering

        {
            get { return false; }

        }

        public Vector2 GetMinMax()
        {
            // An unloaded map returns (0,0), not the Single extremes.
            Vector2 res = new Vector2(0, 0);
            if (isLoaded)
            {
                // Start from opposite extremes so the first value sets both min and max.
                res.x = Single.MaxValue;
                res.y = Single.MinValue;
                for (int i = 0; i < data.Length; i++)
                {
                    float a = data[i];
                    if (a > res.y)
                    {
                        res.y = a;
                    }
                    if (a < res.x)
                    {
                        res.x = a;
                    }
                }
            }
            return res;
        }

        public Texture2D ToHeightMap(Vector2 minmax)
        {
            if (!isLoaded)
            {
                Debug.LogError("Cannot ToHeightMap() if !isLoaded");
                return null;
            }
            // A flat map with equal min and max makes diff zero, and its pixels are then all
            // zero.
            float diff = minmax.y - minmax.x;
            Vector2i res = (Vector2i)resolution;
            Texture2D result = new Texture2D(res.x, res.y, TextureFormat.RGBA32, false);
            float col;
            for (int j = 0; j < res.y; j++)
            {
                for (int i = 0; i < res.x; i++)
                {
                    // Elevation is scaled to 0..1 over the given range; with min 10 and max 30, 20
                    // becomes 0.5.
                    col = diff != 0f ? (data[i + j * res.x] - minmax.x) / diff : 0f;
                    result.SetPixel(i, j, new Color(col, col, col, col));
                }
            }
            result.Apply();
            // The texture is kept out of saved scenes.
            result.hideFlags = HideFlags.DontSaveInEditor;
            return result;
        }

        /// <summary>
        /// Loads an elevation map from the provided database.
        /// The elevation map must know its size in meters and the bottom left corner world coordinates
        /// to provide the correct data from teh database.
        /// </summary>
        /// <param name="db"></param>
        /// <param name="areaSizeInMeters"></param>
        /// <param name="worldCoordinates"></param>
        public void Load(Database db, Vector2 areaSizeInMeters, Vector2d worldCoordinates)
        {
            // Normally we would get the world coordinates from the cell directly
            // but we explicate these values to make it clear that they need to be provided for the load process
            LoadBilinear(db);
        }

        public void LoadBilinear(Database db)
        {
            UnsetDirty();
            // The map stays unloaded while sampling, so readers do not see half-filled data.
            m_isLoaded = false;
            // dataset is at least 1x1
            // coordinates into the database
            Vector2d coords = new Vector2d(0, 0);
            // Samples go into a temporary array that replaces data in one assignment.
            float[] tmp = new float[(int)resolution.x*(int)resolution.y]; // avoid concurrency
            // Divides by resolution minus one so the first and last samples land on the two cell
            // edges; 3 samples over 1 degree are 0.5 degrees apart.
            double dx = (double)cell.sizeInDegrees.x / (resolution.x-1);
            double dy = (double)cell.sizeInDegrees.y / (resolution.y-1);
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    coords.x = (cell.worldCoordinates.x + i * dx);
                    coords.y = (cell.worldCoordinates.y + j * dy);
                    tmp[i+(int)resolution.x*j] = (float)db.GetDataAtCoordsBilinear(coords);
                }
            }
            this.data = tmp;
			m_isLoaded = (data.Length > 0);
            // Freshly sampled data is marked dirty so it will be saved.
            SetDirty();
        }


		public void Paint(Texture2D brush, Rect paintRect, Rect brushRect, float elevationRaise)
		{
			if(!isLoaded)
			{
				Debug.LogError("Cannot paint unloaded map");
				return;
			}
			// calc some shortcuts
			int w = width; 
			int h = height;
			int startX = Mathf.RoundToInt(paintRect.xMin*w);
			int startY = Mathf.RoundToInt(paintRect.yMin*h);
			int widthOfEdit = Mathf.RoundToInt(paintRect.width*w);
			int heightOfEdit = Mathf.RoundToInt(paintRect.height*h);
			int brushStartX = Mathf.RoundToInt(brushRect.xMin*(brush.width-1));
			int brushStartY = Mathf.RoundToInt(brushRect.yMin*(brush.height-1));
			int brushWidthOfEdit = widthOfEdit;
			int brushHeightOfEdit = heightOfEdit;
			// get brush data
			Color[] brushData = brush.GetPixels(brushStartX,brushStartY,brushWidthOfEdit,brushHeightOfEdit);

			// get data
			float[] rData = GetData(startX,startY,widthOfEdit,heightOfEdit);
			// we will simply loop over all read pixels here. 
			// For every edit pixel there is a single brush pixel to edit.
			// we assume that if the brush is emplaced over the rect then the 
			// brush data was in the same order as the returned data of GetData(),
			// i.e. row major order, top to bottom.
			float e = 0.0f;
			for(int i=0;i<rData.Length;i++){
				e = elevationRaise*brushData[i].a;
				// Brush texels with zero alpha leave the elevation unchanged.
				if(e!=0){
					rData[i] += e;
				}
			}
			
			// write back the data
			SetData(startX,startY,widthOfEdit,heightOfEdit,rData);
		}
		
		public void UpdateSplatMap(ref Texture2D splatmapTexture, Vector2 heightRange, float hLim0, float hLim1, float hLim2, float hBlend)
		{
			Vector2i res = (Vector2i)resolution;
			if(splatmapTexture==null){
				// A missing texture is created at the map's resolution with mipmaps.
				splatmapTexture = new Texture2D(res.x,res.y,TextureFormat.RGBA32,true);
			}
			splatmapTexture.wrapMode = TextureWrapMode.Clamp;
			splatmapTexture.filterMode = FilterMode.Bilinear;
			int sx = splatmapTexture.width;
			int sy = splatmapTexture.height;
			float fx = (float)sx;
			float fy = (float)sy;
			float u, v;
			for(int y=0;y<sy;y++){
				for(int x=0;x<sx;x++){
					// conv to uv
					u = (float)x/fx;
					v = (float)y/fy;
					splatmapTexture.SetPixel(x,y,ColorForHeight(GetDataBilinear(u,v),heightRange, hLim0,hLim1,hLim2,hBlend));
				}
			}
			splatmapTexture.Apply();
			
		}

		private static Color ColorForHeight(float h, Vector2 heightRange, float hLim0, float hLim1, float hLim2, float hBlend)
		{
			// The limits are fractions of the height range; with range 0..100 and hLim0 0.3, hb0
			// is 30.
			float scope = heightRange.y - heightRange.x;
			// our height limits are defined in the range([0,1])
			// scale them to the world range for easier calcs
			float hb0 = heightRange.x + scope*hLim0;
			float hb1 = heightRange.x + scope*hLim1;
			float hb2 = heightRange.x + scope*hLim2;// blend range in world units.
			// hBlend is a fraction of the range; 0.05 on range 100 gives a 5 unit band on each
			// side of a limit.
			float blendOffset = hBlend*scope;
			// Bands run red, green, blue and black from low to high, with a linear blend across
			// each limit.
			if(h <= hb0 - blendOffset){
				return new Color(1f,0,0,1f);
			}else if(h >= hb0 - blendOffset && h < hb0+blendOffset){
				float t =  h - (hb0 - blendOffset);
				// blend zone 1
				float tmix = t/(blendOffset*2f);
				float tinv = 1f - tmix;
				float f = tmix;
				return new Color(tinv,f,0f,1f);
			}else if(h >= hb0 + blendOffset && h < hb1 - blendOffset){
				return new Color(0f,1f,0f,1f);
			}else if(h >= hb1 - blendOffset && h < hb1 + blendOffset){
				float t = h - (hb1 - blendOffset);
				// blend zone 2
				float tmix = t/(blendOffset*2f);
				float tinv = 1f - tmix;
				return new Color(0f,tinv,tmix,1f);
			}else if(h >= hb1 + blendOffset && h < hb2 - blendOffset){
				return new Color(0f,0f,1f,1f);
			}else if(h >= hb2 - blendOffset && h < hb2 + blendOffset){
				float t = h - (hb2 - blendOffset);
				// blend zone 3
				float tmix = t/(blendOffset*2f);
				float tinv = 1f - tmix;
				// The last blend fades blue toward black.
				return new Color(0f,0,tinv,1f);
			}else if(h >= hb2+blendOffset){
				return new Color(0f,0f,0f,1f);
			}
			// Reached when no branch matches, for example when h is NaN.
			Debug.LogWarning("WARNING: this message should never be read! < ColorForHeight() > ::"+h+"::");
			return Color.cyan;
		}
	}
}
