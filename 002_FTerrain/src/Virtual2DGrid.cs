/*
 * Describes a sizeX by sizeY rectangle divided into iResX by iResY cells. It converts between
 * local positions, 0..1 UVs, integer cell coordinates and row-major cell indices. Positions map to
 * UVs by dividing by the size, and UVs map to cells by scaling with resolution minus one and
 * rounding. Cell geometry comes from size divided by resolution. The constructor sets a 1 by 1
 * grid of size one, so setSize and setResolution set up any other grid. The static helpers test
 * coordinate ranges and map a UV span onto a whole-pixel start and count.
 */
using System;
using UnityEngine;

public class Virtual2DGrid
{	
	
	/// <summary>
	/// Size and half size of the covered area, always set together by setSize.
	/// </summary>
	protected float sizeX;
	protected float sizeY;
	protected float extX;
	protected float extY;
	/// <summary>
	/// Resolution kept as both int and float; each setter keeps the pair equal.
	/// </summary>
	protected int iResX;
	protected int iResY;
	protected float fResX;
	protected float fResY;
	
	public Virtual2DGrid()
	{
		setSize( Vector2.one );
		setResolution( 1, 1 );
	}
	
	public void setSize( Vector2 aSize )
	{
		sizeX = aSize.x;
		sizeY = aSize.y;
		extX = aSize.x * 0.5f;
		extY = aSize.y * 0.5f;
	}
	
	public void getSize( ref Vector2 outSize )
	{
		outSize.x = sizeX;
		outSize.y = sizeY;
	}
	
	public void getExtents( ref Vector2 outExtents )
	{
		outExtents.x = extX;
		outExtents.y = extY;
	}
	
	public virtual void setResolution( Vector2 aResolution )
	{
		// Floors fractional resolutions, so 3.7 becomes 3.
		fResX = Mathf.Floor(aResolution.x);
		fResY = Mathf.Floor(aResolution.y);
		iResX = (int)fResX;
		iResY = (int)fResY;
	}

	public virtual void setResolution( int X, int Y )
	{
		fResX = X;
		fResY = Y;
		iResX = X;
		iResY = Y;
	}
	
	public void getIntResolution( ref Vector2i outIntRes )
	{
		outIntRes.x = iResX;
		outIntRes.y = iResY;
	}
	
	public void getFloatResolution( ref Vector2 outFloatRes )
	{
		outFloatRes.x = fResX;
		outFloatRes.y = fResY;
	}
	
	public int subGridIndexAtCoordinates( Vector2i coords )
	{
		// Row-major: with iResX 4, coordinates (1,2) give index 9, and the two methods below turn
		// 9 back into x 1 and y 2.
		return coords.y * iResX + coords.x;
	}
	
	public int subGridIndexToXCoordinate( int index )
	{
		return index % iResX;		
	}
	
	public int subGridIndexToYCoordinate( int index )
	{
		return index / iResX;		
	}
	
	public int subGridIndexAtCoordinates( int X, int Y )
	{
		return Y * iResX + X;
	}
	
	public void UVAtPosition( Vector2 localPosition2D, ref Vector2 outUvAtPos )
	{	
		outUvAtPos.x = localPosition2D.x / sizeX;
		outUvAtPos.y = localPosition2D.y / sizeY;
	}
	
	public void subGridCoordsAtUV( Vector2 uv, ref Vector2i outGridCoords )
	{
		// Maps UV 0 to the first cell and UV 1 to the last: with resolution 5, uv 0.5 gives cell
		// 2. UVs outside 0..1 give coordinates outside the grid, and the clamped version pins them
		// inside.
		outGridCoords.x = Mathf.RoundToInt( ( fResX - 1 ) * uv.x );
		outGridCoords.y = Mathf.RoundToInt( ( fResY - 1 ) * uv.y );
	}

	public void subGridCoordsAtUVClamped( Vector2 uv, ref Vector2i outClampedGridCoords )
	{
		int wantedX = Mathf.RoundToInt( ( fResX - 1 ) * uv.x );
		int wantedY = Mathf.RoundToInt( ( fResY - 1 ) * uv.y );
		outClampedGridCoords.x = wantedX < 0 ? 0 : wantedX >= iResX ? iResX - 1 : wantedX;
		outClampedGridCoords.y = wantedY < 0 ? 0 : wantedY >= iResY ? iResY - 1 : wantedY;
	}
	
	public void clampCoords( ref Vector2i coords )
	{
		coords.x = coords.x < 0 ? 0 : coords.x >= iResX ? iResX - 1 : coords.x;
		coords.y = coords.y < 0 ? 0 : coords.y >= iResY ? iResY - 1 : coords.y;
	}
	
	public void subGridCoordsAtPosition( Vector2 localPosition2D, ref Vector2i outGridCoords )
	{
		Vector2 resultUV = Vector2.zero;
		
		UVAtPosition( localPosition2D, ref resultUV );
		subGridCoordsAtUV( resultUV, ref outGridCoords );
	}

	public void subGridCoordsAtPositionClamped( Vector2 localPosition2D, ref Vector2i outClampedGridCoords )
	{
		Vector2 resultUV = Vector2.zero;
		
		UVAtPosition( localPosition2D, ref resultUV );
		subGridCoordsAtUVClamped( resultUV, ref outClampedGridCoords );
	}

	[System.Obsolete("Use Vector2 UvOfSubGridAtCoordinates(int X, int Y)")]
	public void UvOfSubGridAtCoordinates( int X, int Y, ref Vector2 outUV )
	{
		// A resolution of 1 or less yields 0 and avoids dividing by zero. Otherwise this inverts
		// subGridCoordsAtUV, so cell 2 of 5 gives 0.5.
		outUV.x = fResX > 1.0f ? X / (fResX - 1.0f) : 0.0f;
		outUV.y = fResY > 1.0f ? Y / (fResY - 1.0f) : 0.0f;
	}

	public Vector2 UvOfSubGridAtCoordinates( int X, int Y )
	{
		Vector2 outUV;
		outUV.x = fResX > 1.0f ? X / (fResX - 1.0f) : 0.0f;
		outUV.y = fResY > 1.0f ? Y / (fResY - 1.0f) : 0.0f;
		return outUV;
	}
	
	public Vector2 bottomLeftCornerOfSubGridAtIndex( int index )
	{		
		return bottomLeftCornerOfSubGridAtCoordinates( subGridIndexToXCoordinate( index ),
												subGridIndexToYCoordinate( index ) );
	}
	
	public Vector2 centerOfSubGridAtCoordinates( int X, int Y )
	{
		Vector2 center;
		// For example, size 10 and resolution 4 put cell 1's centre at 3*10/8 = 3.75, and its
		// corner at 2.5 below.
		center.x = fResX > 0.0f ? ( ( X * 2 ) + 1 ) * sizeX/(2.0f * fResX) : 0.0f;
		center.y = fResY > 0.0f ? ( ( Y * 2 ) + 1 ) * sizeY/(2.0f * fResY) : 0.0f;
		return center;
	}

	public Vector2 bottomLeftCornerOfSubGridAtCoordinates( int X, int Y )
	{
		Vector2 corner;
		corner.x = fResX > 0.0f ? X * sizeX/fResX : 0.0f;
		corner.y = fResY > 0.0f ? Y * sizeY/fResY : 0.0f;
		return corner;
	}
	
	/// <summary>
	/// Size of one cell, for example 10 / 4 = 2.5.
	/// </summary>
	public Vector2 subGridSize( )
	{
		return new Vector2( sizeX / fResX, sizeY / fResY );
	}

	/// <summary>
	/// Reconfigures the given grid in place so it covers one cell of this grid at the new
	/// resolution.
	/// </summary>
	public void subGridWithResolution( Vector2 aResolution, ref Virtual2DGrid out2DGrid )
	{
		out2DGrid.setResolution( aResolution );
		out2DGrid.setSize( subGridSize( ) );
	}
	
	public void subGridWithResolution( int X, int Y, ref Virtual2DGrid out2DGrid )
	{
		out2DGrid.setResolution( X, Y );
		out2DGrid.setSize( subGridSize( ) );
	}
	
	public static Virtual2DGrid newWithSizeAndResolution( Vector2 aSize, Vector2 aResolution )
	{
		Virtual2DGrid newGrid = new Virtual2DGrid();
		newGrid.setSize( aSize );
		newGrid.setResolution( aResolution );
		return newGrid;
	}
	
	/// <summary>
	/// Returns true when coords lie within start and end, counting both edges as inside.
	/// </summary>
	public static bool CoordsInsideAreaExclusive( Vector2i coords, Vector2i startCoords, Vector2i endCoords )
	{
		return !( coords.x < startCoords.x || coords.x > endCoords.x || coords.y < startCoords.y || coords.y > endCoords.y );
	}

	/// <summary>
	/// Returns true only when coords lie strictly between start and end; edge coordinates count as
	/// outside.
	/// </summary>
	public static bool CoordsInsideAreaInclusive( Vector2i coords, Vector2i startCoords, Vector2i endCoords )
	{
		return !( coords.x <= startCoords.x || coords.x >= endCoords.x || coords.y <= startCoords.y || coords.y >= endCoords.y );
	}


	/// <summary>
	/// Clips a UV span to 0..1, scales it by maxsize and rounds the start. It then adds the start's
	/// rounding shift to the size before rounding, so the end rounds from the true end. For
	/// example, ustart 0.26, usize 0.5 and maxsize 10 give start 3 and count 5, ending at 8, where
	/// 7.6 rounds to 8.
	/// </summary>
	public static void UVMap( double ustart, double usize, int maxsize, out int start, out int count )
	{
		if ( ustart < 0 )
		{
			usize += ustart;
			ustart = 0;
		}

		if ( ( ustart + usize ) > 1 )
		{
			usize = 1 - ustart;
		}

		double start1 = ustart * maxsize;
		double size1 = usize * maxsize;

		start = (int)Math.Round( start1 );
		size1 += start1 - start;
		
		count = (int)Math.Round( size1 );

		if ( start + count > maxsize )
		{
			Debug.LogError(string.Format("ustart: {0}, usize: {1}, maxsize: {2}, start: {3}, count: {4}", ustart, usize, maxsize, start, count));
		}
	}

	/// <summary>
	/// Maps onto maxsize minus one intervals and counts both end pixels, capping count at maxsize.
	/// For example, ustart 0, usize 1 and maxsize 10 give start 0 and count 10.
	/// </summary>
	private static void UVMap_OLD( double ustart, double usize, int maxsize, out int start, out int count )
	{
		if ( ustart < 0 ) 
		{
			usize += ustart;
			ustart = 0;
		}
		
		if ( ustart + usize > 1 ) 
		{
			usize = 1 - ustart;
		}
		
		int psize = ( maxsize - 1 );

		if ( psize < 0 ) psize = 0;
		
		start = (int)System.Math.Round( ustart  * psize );
		count = (int)System.Math.Round( ( ustart + usize ) * psize ) - start + 1;
		
		if ( count > maxsize) count = maxsize;


		if ( start + count > maxsize )
		{
			Debug.LogError(string.Format("ustart: {0}, usize: {1}, maxsize: {2}, start: {3}, count: {4}", ustart, usize, maxsize, start, count));
		}
	}
}
