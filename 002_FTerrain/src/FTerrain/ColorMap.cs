using UnityEngine;
using System.IO;

namespace FTerrain
{
	/// <summary>
	/// <see cref="GridMap{UnityEngine.Color}"/>for a 2d map of colors. 
	/// </summary>
	[System.Serializable]
	public class ColorMap : GridMap<Color>
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public ColorMap()
			: base()
		{

		}

		/// <summary>
		/// Constructor with prepopulated data
		/// </summary>
		/// <param name="_resolution"></param>
		/// <param name="_data"></param>
		public ColorMap(Vector2 _resolution, Color[] _data)
			: base(_resolution, _data)
		{ }


		protected override bool WantsMedianFiltering

		{
			get { return true; }

		}

		protected override bool WantsGaussianFiltering

		{
			get { return true; }

		}

		/// <summary>
		/// Read a Color32 from a stom and convert the color to the map format.
		/// </summary>
		/// <param name="stream"></param>
		/// <returns></returns>
		protected override Color ReadDatumFromStream(BinaryReader stream)
		{
			// Each datum is four bytes in r, g, b, a order, matching WriteDatumToStream and
			// ConvertDataToBytes.
			Color c = new Color32(
				stream.ReadByte(), stream.ReadByte(),
				stream.ReadByte(), stream.ReadByte()
			);
			return c;
		}

		protected override void WriteDatumToStream(BinaryWriter stream, Color dat)
		{
			Color32 c = (Color32)dat;
			stream.Write(c.r);
			stream.Write(c.g);
			stream.Write(c.b);
			stream.Write(c.a);
		}

		protected override Color ColorToDataConverter(Color color)
		{
			return color;
		}
		protected override byte[] ConvertDataToBytes()
		{
			// Four bytes per texel, so a 2x2 map gives 16 bytes.
			byte[] bytes = new byte[data.Length * 4];
			for (int i = 0; i < bytes.Length; i += 4)
			{
				Color32 col = (Color32)data[i / 4];
				bytes[i + 0] = col.r;
				bytes[i + 1] = col.g;
				bytes[i + 2] = col.b;
				bytes[i + 3] = col.a;
			}
			return bytes;
		}
		protected override long Internal_GetByteSize()
		{
			// An unloaded map with null data reports zero bytes.
			return 4 * ((data != null) ? data.Length : 0);
		}

		protected override void GaussianFilter(Color[] d, Vector2i res, Vector2i start, Vector2i end, int r)
		{
			// A radius below one leaves the data untouched.
			if (r < 1)
			{
				return;
			}
			for (int i = start.y; i < end.y; i++)
			{
				for (int j = start.x; j < end.x; j++)
				{
					int minx = Mathf.Max(start.x, j - r);
					int maxx = Mathf.Min(end.x, j + r + 1);
					int miny = Mathf.Max(start.y, i - r);
					int maxy = Mathf.Min(end.y, i + r + 1);

					float coeff = 0f;
					for (int y = miny; y < maxy; y++)
					{
						int dY = y - i;
						for (int x = minx; x < maxx; x++)
						{
							int dX = x - j;
							// The weight falls fast with distance: 1 at the centre, about 0.0067
							// one texel away and about 0.000045 diagonally.
							coeff = Mathf.Exp(-(5f * (dX * dX + dY * dY)));
							// Neighbours are blended toward the centre texel in place, so later
							// texels read values already changed in this pass.
							d[y * res.x + x] = Color.Lerp(d[y * res.x + x], d[i * res.x + j], coeff);
						}
					}
				}
			}
		}

		protected override Color Median(Color[] d, Vector2i res, Vector2i start, Vector2i end)
		{
			Color amed = new Color(0f, 0f, 0f, 0f);
			int count = 0;
			for (int i = start.y; i < end.y; i++)
			{
				for (int j = start.x; j < end.x; j++)
				{
					amed += d[i * res.x + j];
					++count;
				}
			}
			// This is the mean of the region, not a sorted median; an empty region divides by
			// zero.
			amed.r /= count;
			amed.g /= count;
			amed.b /= count;
			amed.a /= count;
			return amed;
		}

		/// <summary>
		/// Gets the color using bilinear filtering, i.e. the fractional value is linearly interpolated based on the four corners of the enclosing texel.
		/// </summary>
		/// <returns>
		/// The simple.
		/// </returns>
		/// <param name='u'>
		/// U.
		/// </param>
		/// <param name='v'>
		/// V.
		/// </param>
		public override Color GetDataBilinear(float u, float v)
		{
			if (!isLoaded)
			{
				Debug.LogError("Cannot get data of a map that is not loaded");
				// Magenta marks a read from an unloaded map.
				return new Color(1f, 0f, 1f, 1f);
			}
			u = Mathf.Clamp01(u);
			v = Mathf.Clamp01(v);
			// we interpolate the value manually here to be able to
			// 'detach' from any Texture related behaviour.

			bool s = u >= 0.5f;
			bool t = v >= 0.5f;

			// resolution in the data dimension
			int w = width;
			int h = height;
			int wMinus1 = w - 1;
			int hMinus1 = h - 1;

			// coordinates in scaled to the data res
			float uOwned = wMinus1 * u;
			float vOwned = hMinus1 * v;

			// pixel coordinates in bilinear interpolation:
			// up to 4 pixels need to be read.
			// Lower index: rounding up in quarter 1 and 2 of the texel, rounding down in quarter 3 and 4
			// Higher index: rounding down in quarter 1 and 2 of the texel, rounding up in quarter 3 and 4
			float iX = (s ? Mathf.Ceil(uOwned) : Mathf.Floor(uOwned));
			float iY = (t ? Mathf.Ceil(vOwned) : Mathf.Floor(vOwned));

			// coordinates for the bilinear interpolation
			float uMix = (s ? 1f - iX + uOwned : uOwned - iX);
			float vMix = (t ? 1f - iY + vOwned : vOwned - iY);
			// blending
			float uicX = 1f - uMix;
			float vicY = 1f - vMix;


			// get the interpolations & blend
			Color vxy, vxyi, vixy, vixyi;


			int iW = (int)iX;
			int iH = (int)iY;

			int iWmin1 = (s ? Mathf.Max(iW - 1, 0) : iW);
			int iWpl1 = (s ? iW : Mathf.Min(iW + 1, wMinus1));

			// Row offsets are multiplied by the width here, so they add directly to the column
			// index.
			int iHmin1 = w * (t ? Mathf.Max(iH - 1, 0) : iH);
			int iHpl1 = w * (t ? iH : Mathf.Min(iH + 1, hMinus1));

			vixyi = data[iHmin1 + iWmin1];
			vixy  = data[iHmin1 + iWpl1];
			vxyi  = data[iHpl1  + iWmin1];
			vxy   = data[iHpl1  + iWpl1];

			// Bilinear interpolation of the four read values
			float Si = uMix * vMix;
			float So = uMix * vicY;
			float Des = uicX * vicY;
			float Ouest = uicX * vMix;

			// The four weights add up to one.
			return vxy * Si + vixy * So + vixyi * Des + vxyi * Ouest;


		}

		protected override void Internal_DoBlend(Color[] data1, int w, int wRes1, int off, CustomSide side, out bool setDirty, out bool setOtherMapDirty)
		{
			switch (side)
			{
				case CustomSide.Left:
					for (int x = 0; x < wRes1; x++)
					{
						// Both edges get the average of the two maps, so the shared border becomes
						// identical in both maps.
						data[x * w] = 0.5f * (data[x * w] + data1[x * w + off]);
						data1[x * w + off] = data[x * w];
					}
					break;
				case CustomSide.Right:
					for(int x=0;x<wRes1;x++)
					{
						data[x*w+off] = 0.5f*(data[x*w+off] + data1[x*w]);
						data1[x*w]    = data[x*w+off];
					}
					break;
				case CustomSide.Bottom:
					for (int y = 0; y < wRes1; y++)
					{
						data[y] = 0.5f * (data[y] + data1[y + off]);
						data1[y + off] = data[y];
					}
					break;
				case CustomSide.Top:
					for (int y = 0; y < wRes1; y++)
					{
						data[y + off] = 0.5f * (data[y + off] + data1[y]);
						data1[y] = data[y + off];
					}
					break;
			}
			// A blend always changes both maps, so both are reported dirty.
			setDirty = true;
			setOtherMapDirty = true;
		}

		public void Paint(Texture2D brush, Rect paintRectInUvs, Rect brushRectInUvs, Color paintColor, float brushStrength, TextureEditMode textureEditMode)
		{
			if (!isLoaded)
			{
				Debug.LogError("Cannot paint unloaded map");
				return;
			}
			// calc some shortcuts
			int w = width;
			int h = height;
			int startX = Mathf.RoundToInt(paintRectInUvs.xMin * w);
			int startY = Mathf.RoundToInt(paintRectInUvs.yMin * h);
			int widthOfEdit = Mathf.RoundToInt(paintRectInUvs.width * w);
			int heightOfEdit = Mathf.RoundToInt(paintRectInUvs.height * h);
			// The brush is read over the same texel count as the edit rect, so the brush texture
			// must be at least that large.
			int brushStartX = Mathf.RoundToInt(brushRectInUvs.xMin * (brush.width - 1));

			int brushStartY = Mathf.RoundToInt(brushRectInUvs.yMin * (brush.height - 1));
			int brushWidthOfEdit = widthOfEdit;
			int brushHeightOfEdit = heightOfEdit;
			// get brush data
			Color[] brushData = brush.GetPixels(brushStartX, brushStartY, brushWidthOfEdit, brushHeightOfEdit);

			Color[] rData = GetData(startX, startY, widthOfEdit, heightOfEdit);
			// we will simply loop over all read pixels here. 
			// For every edit pixel there is a single brush pixel to edit.
			// we assume that if the brush is emplaced over the rect then the 
			// brush data was in the same order as the returned data of GetData(),
			// i.e. row major order, top to bottom.
			for (int i = 0; i < rData.Length; i++)
			{
				Vector4 v = (Vector4)(brushData[i] * paintColor);
				// The product is normalized as a 4D vector, so strong and weak paint colors have
				// the same length.
				Color paintColNormalized = v.normalized;

				// here we calculate a value that is pre mulitplied with the edit alpha
				// so we don't have to do it later on.
				float editAlpha = brushData[i].a * brushStrength;
				switch (textureEditMode)
				{
					case TextureEditMode.SetPixels:
						rData[i] = Color.Lerp(rData[i], paintColNormalized, editAlpha);
						break;
					case TextureEditMode.Multiply:
						rData[i] = Color.Lerp(rData[i], rData[i] * paintColNormalized, editAlpha);
						break;
					case TextureEditMode.Add:
						// Add and Subtract can push channels outside the 0 to 1 range.
						rData[i] += (paintColNormalized * editAlpha);
						break;
					case TextureEditMode.Subtract:
						rData[i] -= (paintColNormalized * editAlpha);
						break;
					// Divide is rejected and leaves the texel unchanged.
					case TextureEditMode.Divide:
						Debug.LogError("Unsupported texture edit mode");
						break;
					default:
						Debug.LogError("Unsupported texture edit mode");
						break;
				}
			}
			// write back the data
			SetData(startX, startY, widthOfEdit, heightOfEdit, rData);
		}
	}
}
