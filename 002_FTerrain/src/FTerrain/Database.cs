/*
 * Describes one binary data file laid over a GeoGrid and reads cell values from it. OpenStream
 * must be called before any read, and GetValueAtCell seeks to cellId·2 and reads one Int16. Area
 * reads and bilinear sampling both go through GetValueAtCell, so each sample costs a seek. Only
 * SingleInt16X1 is read; every other format throws.
 */
using UnityEngine;
using System.IO;

namespace FTerrain
{
	[System.Serializable]
	public class Database
	{
		public enum Type
		{
			Elevation, Weather, Climate
		}
		public enum Format
		{
			SingleInt16X1, MonthlyInt16X4, MonthlyInt16X5
		}
		
		public string name;
		[TextArea]
		public string notes;
		public string path;
		public string pathExtension;
		public bool pathIsInternal;
		public Database.Type dbType;
		public Database.Format dbFormat;
		public GeoGrid grid;
		/// <summary>
		/// This flag is kept in step with stream by OpenStream and CloseStream.
		/// </summary>
		public bool isStreamOpen;
		protected BinaryReader stream;
		
		public Database()
		{
			name= "No Name DB";
			notes= string.Empty;
			path= "/path/to/database";
			pathExtension= ".bd";
			pathIsInternal= false;
			dbType= Database.Type.Elevation;
			dbFormat= Database.Format.SingleInt16X1;
			grid= new GeoGrid();
			isStreamOpen= false;
			this.stream= null;
		}
		
		/// <summary>
		/// When pathIsInternal is set, the path is taken relative to the project data folder; the
		/// extension is always appended.
		/// </summary>
		public string completePath
		{
			get
			{
				string _path= path;
				if (pathIsInternal)
				{
					_path= Application.dataPath + "/" + _path;
				}
				_path+= this.pathExtension;
				return _path;
			}
		}
		
		public void ProcessSize()
		{
			if (grid != null)
			{
				grid.ProcessSize();
			}
		}
		
		public void CloseStream()
		{
			if (stream != null)
			{
				this.stream.Close();
				this.stream= null;
				this.isStreamOpen= false;
			}
		}
		
		/// <summary>
		/// A second call while a stream is open does nothing. FileShare.Read lets other readers
		/// open the same file.
		/// </summary>
		public void OpenStream()
		{
			if (stream == null)
			{
				stream= new BinaryReader(File.Open(this.completePath, FileMode.Open, FileAccess.Read, FileShare.Read));
				this.isStreamOpen= true;
			}
		}
		
		public float[] GetDataOfArea(Vector2 areaSize, long startCellId, Vector2 scaleFactor)
		{
			// The size is truncated to whole cells, and the overload below fills the array.
			int totalSize= (int)(areaSize.x* areaSize.y);
			float[] result= new float[totalSize];
			this.GetDataOfArea(result, areaSize, startCellId, scaleFactor);
			return result;
		}
		
		// Bilinear:
		// http://en.wikipedia.org/wiki/Bilinear_interpolation#Algorithm
		public float GetDataAtCoordsBilinear(Vector2d coords)
		{
			Vector2d uvs= this.grid.UVsFromWorldCoordinates(coords);
			double u= uvs.x;
			double v= uvs.y;
			if (u > 1.0) u= 1.0;
			if (u < 0.0) u= 0.0;
			if (v > 1.0) v= 1.0;
			if (v < 0.0) v= 0.0;
			// Interpolate between these cells:
			// ⓪①
			// ②③
			bool isInRightHalf= u >= 0.5;
			bool isInTopHalf= v >= 0.5;
			long gridSizeX= (long)this.grid.size.x;
			long gridSizeY= (long)this.grid.size.y;
			long gridSizeXminus1=  gridSizeX- 1;
			long gridSizeYminus1= gridSizeY- 1;
			// UVs are clamped to [0,1] first, so points outside the grid sample the edge cells.
			double xCenter= gridSizeXminus1* u;
			double yCenter= gridSizeYminus1* v;
			// In either half, the chosen pair is the cell to the left and the one to the right of
			// xCenter, and ru is the fraction toward the right one. For example, width 5 and u =
			// 0.6 give xCenter 2.4, ceiling 3, ru 0.4, and cells 2 and 3.
			double xCenterCalculated= isInRightHalf? System.Math.Ceiling(xCenter): System.Math.Floor(xCenter);
			double yCenterCalculated= isInTopHalf? System.Math.Ceiling(yCenter): System.Math.Floor(yCenter);
			double ru= isInRightHalf? 1.0 - xCenterCalculated + xCenter: xCenter - xCenterCalculated;
			double rv= isInTopHalf? 1.0 - yCenterCalculated + yCenter: yCenter - yCenterCalculated;
			double ruPrime= 1.0 - ru;
			double rvPrime= 1.0 - rv;
			long _xId= (int)xCenterCalculated;
			long _yId= (int)yCenterCalculated;
			long actualXId= isInRightHalf? System.Math.Max(_xId - 1, 0): _xId;
			long oppositeXId= isInRightHalf? _xId: System.Math.Min(_xId + 1, gridSizeXminus1);
			// Row indices are multiplied by the grid width to turn them into row-major cell-id
			// offsets.
			long actualYId= gridSizeX* (isInTopHalf? System.Math.Max(_yId - 1, 0): _yId);
			long oppositeYId= gridSizeX* (isInTopHalf? _yId: System.Math.Min(_yId + 1, gridSizeYminus1));
			double valueTL= this.GetValueAtCell(actualYId+ actualXId);
			double valueTR= this.GetValueAtCell(actualYId+ oppositeXId);
			double valueBL= this.GetValueAtCell(oppositeYId+ actualXId);
			double valueBR= this.GetValueAtCell(oppositeYId+ oppositeXId);
			// Each weight is the product of the fractions toward its corner. With the example
			// above, the result is 0.6·cell2 + 0.4·cell3 along x.
			double T0= ru* rv;
			double T1= ru* rvPrime;
			double T2= ruPrime* rvPrime;
			double T3= ruPrime* rv;
			return (float)(valueBR* T0+ valueTR* T1+ valueTL* T2+ valueBL* T3);
		}
		
		public long GetDataOfArea(float[] result, Vector2 areaSize, long startCellId, Vector2 scaleFactor)
		{
			long currentStart= startCellId;
			long currentX= 0L;
			long currentY= 0L;
			long skipX= (long)scaleFactor.x;
			long skipY= (long)scaleFactor.y;
			long areaSizeX= (long)areaSize.x;
			long areaSizeY= (long)areaSize.y;
			int counter= 0;
			
			long totalCells= (long)this.grid.size.x;
			long reminder= startCellId % totalCells;
			long currentCellId= 0L;
			long rowOffset= 0L;
			
			for (currentY= 0L; currentY< areaSizeY; currentY++)
			{
				// Each output row is skipY file rows before the previous one. The loop stops once
				// it would pass cell 0, so fewer than areaSizeX·areaSizeY values may be written.
				rowOffset= startCellId- (currentY* skipY* totalCells);
				if (rowOffset < 0L)
				{
					break;
				}
				else
				{
					for (currentX= 0L; currentX< areaSizeX; currentX++)
					{
						currentCellId= currentX* skipX;
						// Columns past the end of the row wrap to its start. For example, width
						// 10, start 25 (column 5) and offset 6 reach column 11, so the read is
						// cell 21 (column 1).
						if (reminder+ currentCellId >= totalCells)
						{
							currentCellId-= totalCells;
						}
						currentStart= rowOffset+ currentCellId;
						result[counter]= this.GetValueAtCell(currentStart);
						counter++;
					}
				}
			}
			// The return value is the number of values written, which the caller can compare with
			// the array length.
			return counter;
		}

		public float GetValueAtCell (long cellId)
		{
			float value= 0.0f;
			long cellPosition= 0L;							
			short dat;
			switch (this.dbFormat)
			{
				case Database.Format.SingleInt16X1:
				// Each cell holds two bytes in row-major order from the start of the file.
				cellPosition = cellId* 2L;
				this.stream.BaseStream.Seek(cellPosition, SeekOrigin.Begin); // move the stream to the proper position	
				dat = this.stream.ReadInt16();
				//the data "-9999" in this era database such as Pink sea ect represents for nomeaning value, therefore we want to neutralize the value to Zero
				//the other processing such as Interpolation after data loaded is also "NOT" handled
				if (dat==-9999) dat=0;
				value= dat;
				if ((short)value != dat)
				{
					throw new System.Exception("(short)result != dat");
				}
				break;
				default:
				throw new System.Exception(this + " dbFormat '" + this.dbFormat + "' is not implemented.");
			}
			return value;
		}
	}
}
