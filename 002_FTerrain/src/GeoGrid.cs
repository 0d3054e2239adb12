/*
 * Maps longitude (x) and latitude (y) in degrees onto a size.x by size.y raster that covers only
 * the window in range, with range.x west, y east, z north and w south. ProcessSize derives the
 * cell count a whole-globe grid would need at the same resolution and the degrees per cell. Every
 * lookup calls ProcessSize first if needed, and rows are counted from the north edge. Static
 * helpers convert between coordinates and points on a sphere.
 */
using UnityEngine;
using FTerrain;

[System.Serializable]
public class GeoGrid
{
	public Vector2 size;
	public Vector4 range; // Ranges from <-180, 180>, <-90, 90> in degrees.
	public Vector2 cellSizeInMetersAtEquator; // Let's not use this for now.
	
	/// <summary>
	/// Nothing resets this flag, so changing size or range after the first lookup does not update
	/// the derived fields.
	/// </summary>
	private bool sizeProcessed;
	public Vector2 completeSize;
	public Vector2 rangeCoordOffset;
	public Vector2 cellSizeInDegrees;
	public Vector2 gridRanges;
	public Vector4 addedCoords;
	public Vector2 extents;
	
	public GeoGrid()
	{
		size= Vector2.zero;
		range= Vector4.zero;
		cellSizeInMetersAtEquator= Vector2.zero;
		sizeProcessed= false;
		completeSize= Vector2.zero;
		rangeCoordOffset= Vector2.zero;
		cellSizeInDegrees= Vector2.zero;
		gridRanges= Vector2.zero;
	}
	
	public void ProcessSize()
	{
		if (sizeProcessed == false)
		{
			gridRanges.x= -range.x+ range.y;
			gridRanges.y= -range.w+ range.z;
			// This scales the window to 360°. For example, size.x 1000 over −10..10 gives
			// 1000·360/20 = 18000 columns and 0.02° per cell.
			double _x= this.size.x / (1.0- (360.0 -gridRanges.x) / 360.0);
			completeSize.x= (float)_x;
			double _y= this.size.y / (1.0- (180.0- gridRanges.y) / 180.0);
			completeSize.y= (float)_y;
			
			_x= ((-(double)range.x -180.0) / 180.0) * this.completeSize.x;
			rangeCoordOffset.x= (float)_x;
			_y= (90.0- range.z) / 90.0* (this.completeSize.y/ 2.0);
			rangeCoordOffset.y= (float)_y;
			this.cellSizeInDegrees.x= 360.0f/ this.completeSize.x;
			this.cellSizeInDegrees.y= 180.0f/ this.completeSize.y;
			extents.x= Mathf.Floor(size.x * 0.5f);
			extents.y= Mathf.Floor(size.y * 0.5f);
			// Degrees between each range edge and the matching global edge; x and w are used to shift
			// longitudes and latitudes into grid columns and rows.
			addedCoords= new Vector4(-180.0f- range.x,180.0f- range.y,90.0f- range.z,-90.0f- range.w);
			this.sizeProcessed= true;
		}
	}
	
	public long CellIdAtWorldCoordinates(Vector2d worldCoords)
	{
		if (sizeProcessed == false)
		{
			this.ProcessSize();
		}
		Vector2 cellCoords= this.CellCoordsAtWorldCoordinates(worldCoords);
		// The id is row-major, row·width + column, which matches the cell layout Database reads.
		return (long)(cellCoords.y* this.size.x+ cellCoords.x);
	}
	
	public Vector2 CellCoordsAtWorldCoordinates(Vector2d worldCoords)
	{
		if (sizeProcessed == false)
		{
			this.ProcessSize();
		}
		Vector2 destination= Vector2.zero;		
		// The added terms cancel 180 and 90, leaving (lon − range.x) and (lat − range.w) in cells.
		// The row is then flipped so row 0 is the northern edge. For example, south −10, 0.02°,
		// 1000 rows and latitude 0 give 500, then 499.
		destination.x= (float)((180.0d+ worldCoords.x + (double)addedCoords.x)/ (double)cellSizeInDegrees.x);
		destination.y= (float)((90.0d+ worldCoords.y + (double)addedCoords.w)/ (double)cellSizeInDegrees.y);
		destination.y= (float)size.y- 1.0f - destination.y;
		// Floor keeps a point in the column that contains it; after the flip, Ceil does the same
		// for the row.
		destination.x = Mathf.Floor(destination.x);
		destination.y = Mathf.Ceil(destination.y);
		return destination;
	}
	
	public Vector2d WorldCoordinatesAtCellCoords(Vector2 cellCoords)
	{
		if (sizeProcessed == false)
		{
			this.ProcessSize();
		}
		Vector2d destination= Vector2d.zero;
		
		// Column and row are turned back into degrees from the west and south edges.
		destination= new Vector2d(
			cellCoords.x* this.cellSizeInDegrees.x,
			(size.y- cellCoords.y)* cellSizeInDegrees.y
		);
		
		destination.x+= this.range.x;
		destination.y+= this.range.w;
		
		return destination;
	}
	
	public Vector2d UVsFromWorldCoordinates(Vector2d worldCoords)
	{
		if (sizeProcessed == false)
		{
			this.ProcessSize();
		}
		Vector2d destination= new Vector2d(0.0, 0.0);
		// This is the same mapping as the cell lookup but without rounding, divided by size.
		// Points outside the window give values outside [0,1].
		destination.x= (180.0d+ worldCoords.x + (double)addedCoords.x)/ (double)cellSizeInDegrees.x;
		destination.y= (90.0d+ worldCoords.y + (double)addedCoords.w)/ (double)cellSizeInDegrees.y;
		destination.y= (float)size.y- 1.0f - destination.y;
		destination.x/= (double)size.x;
		destination.y/= (double)size.y;
		
		return destination;
	}
	
	public static Vector3d PositionAtWorldCoordinates (Vector2d worldCoords, double planetRadius, double scale)
	{
		planetRadius*= scale;
		// Shifting by 180 and 90 makes m1.y the angle from the south pole, so y = R·sin(latitude).
		// Latitude 90 gives y = +R, and (0, 0) gives (0, 0, −R).
		Vector2d m1= new Vector2d (180.0d + worldCoords.x, 90.0d + worldCoords.y) *0.01745329238474369; /* Mathf.deg2Rad */;
		double sinLat= System.Math.Sin (m1.y);
		double cosLat= System.Math.Cos (m1.y);
		double sinLon= System.Math.Sin (m1.x);
		double cosLon= System.Math.Cos (m1.x);
		Vector3d pos = Vector3d.zero;
		pos.x= -(planetRadius* sinLat* sinLon);
		pos.y= -(cosLat* planetRadius);
		pos.z= planetRadius* sinLat* cosLon;
		return pos;
	}
	
	public static Vector2d WorldCoordinatesAtPosition (Vector3d position, double planetRadius, double scale)
	{
		planetRadius*= scale;
		// x is the cosine and y the sine of the polar angle. acos(x) minus 90 recovers the
		// latitude, and atan2 of the negated sine and cosine of the shifted longitude subtracts
		// the 180 shift.
		double x= -position.y / planetRadius;
		double y = System.Math.Sqrt (1 - (x * x));
		double z = -position.x / (planetRadius * y);
		Vector2d worldCoords= new Vector2d (System.Math.Atan2 (-z, -position.z / (planetRadius * y)) * Mathf.Rad2Deg, System.Math.Acos (x) * Mathf.Rad2Deg - 90.0);
		return worldCoords;
	}
}
