/*
 * Walks outward by sampling points on circles of growing integer radius instead of square rings.
 * Each refreshRate tick takes one angle on the current circle, truncates the point to a cell and
 * records it. The first visit to a cell counts toward cellsToWalk. Later visits are recorded again
 * at a smaller scale, so overlaps show as nested squares in the gizmos. The sweep can be limited
 * to an arc between the start and end angles, and stepping stops once the count equals the grid's
 * cell total.
 */
using System;
using UnityEngine;

public class DalbedexGridWalkerTester1 : MonoBehaviour {
	public const float PI2 = 2 * Mathf.PI;

	public Vector2 extents;
	public Vector2i resolution;

	public float refreshRate = 0.1f;

	public float startAngleInDegrees = 0;
	[Header("Runtime")]
	public Vector2 virtualCellSize = new Vector2(0f, 0f);
	DrawCellList drawCells = new DrawCellList();
	float startAngleInRadians;
	float angleRangeInRadians {
		get { return endAngleInRadians - startAngleInRadians; }
	}

	public float endAngleInDegrees = 360;
	float endAngleInRadians = PI2;

	public int radiusInCells;
	public int cellCount;
	public float angleInRadians;
	public float angleIncrementInRadians;

	public int cellsWalked; // do not modify!
	public int cellsToWalk;

	Vector2i currcell;

	void Start() {
		virtualCellSize = new Vector2(2f * extents.x / resolution.x, 2f * extents.y / resolution.y);

		// An end at or below the start lies on the next turn, so equal angles give a full circle.
		startAngleInDegrees %= 360;
		endAngleInDegrees %= 360;

		if(endAngleInDegrees <= startAngleInDegrees) {
			endAngleInDegrees += 360f;
		}

		startAngleInRadians = Mathf.Deg2Rad * startAngleInDegrees;
		endAngleInRadians = Mathf.Deg2Rad * endAngleInDegrees;
		// Radius 0 has one sample, so its step spans the whole range and the origin is sampled
		// once.
		radiusInCells = 0;
		angleInRadians = startAngleInRadians;

		angleIncrementInRadians = calcAngleIncrementInRadians(radiusInCells, angleRangeInRadians);

		cellsToWalk = resolution.x * resolution.y;
	}

	/// <summary>
	/// Gives the sample count for radius r over the arc as round(4r·range/2π)+1. At r=2 a full
	/// circle gives 9 and a quarter arc gives 3. At r=0 it gives 1.
	/// </summary>
	static int cellCountAtRange(int r, float angleRangeInRadians = PI2) {
		return Mathf.RoundToInt(4 * r * angleRangeInRadians / PI2) + 1;
	}

	/// <summary>
	/// Spreads the samples evenly from the arc's start, so r=2 over a full circle steps 2π/9, about
	/// 40°.
	/// </summary>
	static float calcAngleIncrementInRadians(int r, float angleRangeInRadians = PI2) {
		float angleIncrementInRadians = angleRangeInRadians / cellCountAtRange(r, angleRangeInRadians);
		return angleIncrementInRadians;
	}
		
	static double AbsRound(double x) {
		return Math.Sign(x) * Math.Round(Math.Abs(x));
	}

	static double AbsCeil(double x) {
		return (double)Math.Sign(x) * Math.Ceiling(Math.Abs(x));
	}

	static double AbsFloor(double x) {
		return (double)Math.Sign(x) * Math.Floor(Math.Abs(x));
	}

	float refreshTime;

	public struct drawcell {
		public Vector2i index;
		public float scale;

		public drawcell(Vector2i index, float scale) {
			this.index = index;
			this.scale = scale;
		}
	}

	public class DrawCellList :  System.Collections.Generic.List<drawcell> {
	}

	void Update() {
		if(Time.time >= refreshTime) {
			refreshTime = Time.time + refreshRate;

			if(cellsToWalk == cellsWalked) {
				return;
			}

			// A negative radius set in the inspector restarts the sweep at the origin.
			if(radiusInCells < 0) {
				radiusInCells = 0;
				angleInRadians = startAngleInRadians;
				angleIncrementInRadians = calcAngleIncrementInRadians(radiusInCells, angleRangeInRadians);
			}

			// This is checked before sampling, so once the angle reaches the end the next, larger
			// circle starts again at the start angle.
			if(angleInRadians >= endAngleInRadians) {
				radiusInCells++;
				cellCount = cellCountAtRange(radiusInCells, angleRangeInRadians);
				angleInRadians = startAngleInRadians;
				angleIncrementInRadians = calcAngleIncrementInRadians(radiusInCells, angleRangeInRadians);
			}

			double rdouble = System.Math.Max(0, radiusInCells);
			double xrad = System.Math.Cos(angleInRadians) * rdouble;
			double yrad = System.Math.Sin(angleInRadians) * rdouble;

			// The cast truncates toward zero, so any coordinate between -1 and 1 lands on that
			// axis. At r=1 and 40°, (0.77, 0.64) becomes cell (0,0), which is already visited.
			currcell.x = (int)xrad;
			currcell.y = (int)yrad;

			if(isInGrid(currcell)) {
				var dc = new drawcell(currcell, 0.9f);
				// Contains compares both index and scale, and a new entry always has scale 0.9, so
				// it matches the first visit. Repeats are added at 0.72 and are not counted.
				if(drawCells.Contains(dc)) {
					dc.scale *= .8f;
					drawCells.Add(dc);
				}
				else {
					cellsWalked++;
					drawCells.Add(dc);
				}
			}

			angleInRadians += angleIncrementInRadians;
		}
	}

	bool isInGrid(Vector2i cell) {
		return
			cell.x >= -(resolution.x/2) && cell.x <= (resolution.x - 1)/2 &&
			cell.y >= -(resolution.y/2) && cell.y <= (resolution.y - 1)/2;
	}

	bool isCompleteOutsideGrid(Vector2i cell) {
		return
			(cell.x < -(resolution.x/2) || cell.x > (resolution.x-1)/2) &&
			(cell.y < -(resolution.y/2) || cell.y > (resolution.y-1)/2);
	}

	/// <summary>
	/// Places cells the same way as the other tester's DrawCellGizmos. The outline is scaled from
	/// the cell's lower-left corner, so a repeat visit draws a smaller square inside the first.
	/// </summary>
	void DrawCellGizmos(Vector2i cell, float scale = 1) {
		Transform t = transform;


		Vector2 cellDims = new Vector2(2f * extents.x / resolution.x, 2f * extents.y / resolution.y);
		Vector2 halfCell = cellDims * .5f;

		Vector2 virtualPos = Vector2.Scale(cellDims, cell);

		if(resolution.x % 2 != 0)
			virtualPos.x -= halfCell.x;

		if(resolution.y % 2 != 0)
			virtualPos.y -= halfCell.y;

		Vector3 bl = t.position + t.rotation * new Vector3(virtualPos.x, 0f, virtualPos.y);
		Vector3 br = bl;
		Vector3 tr = br + t.rotation * new Vector3( cellDims.x * scale, 0f, 0f);
		Vector3 tl = tr + t.rotation * new Vector3(0f, 0f,  cellDims.y * scale);
		Vector3 ctr = tl + t.rotation * new Vector3(-cellDims.x * scale, 0f, 0f);

		Gizmos.color = Color.red;
		Gizmos.DrawLine(br, tr);
		Gizmos.DrawLine(tr, tl);
		Gizmos.DrawLine(tl, ctr);
		Gizmos.DrawLine(ctr, br);
	}

	void OnDrawGizmos() {
		Vector2 spacing = new Vector2(2f * extents.x / resolution.x, 2f * extents.y / resolution.y);

		Transform t = transform;
		Vector3 pos = t.position;

		Vector3 start = pos + t.rotation * new Vector3(-extents.x, 0f, -extents.y);
		// Horizontal lines
		for (int i = 0; i <= resolution.y; i++) {
			Gizmos.DrawRay(start, t.right * extents.x * 2f);
			start += t.forward * spacing.y;
		}

		start = pos + t.rotation * new Vector3(-extents.x, 0f, -extents.y);
		// Vertical lines
		for (int i = 0; i <= resolution.x; i++) {
			Gizmos.DrawRay(start, t.forward * extents.y * 2f);
			start += t.right * spacing.x;
		}

		foreach(drawcell cell in drawCells) {
			DrawCellGizmos(cell.index, cell.scale);
		}

		Gizmos.color = Color.yellow;
	}
}
