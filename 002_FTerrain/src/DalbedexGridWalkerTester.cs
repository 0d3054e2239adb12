/*
 * Every refreshRate seconds this takes one cell from the ring walker and records it, logging an
 * error if that cell was already recorded. When the walk ends it clears the list and starts again
 * from the origin. OnDrawGizmos draws grid lines across the extents and outlines each recorded
 * cell in red.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class DalbedexGridWalkerTester : MonoBehaviour {
	public Vector2 extents;
	public Vector2i resolution;
	public float refreshRate;

	float refreshTime;
	DalbedexGridWalker walker;

	List<Vector2i> drawCells = new List<Vector2i>();

	void Start() {
		walker = new DalbedexGridWalker(resolution);
	}

	void Update() {
		if(Time.time >= refreshTime) {
			refreshTime = Time.time + refreshRate;

			if(walker.MoveNext()) {
				if(!drawCells.Contains(walker.Current)) {
					drawCells.Add(walker.Current);
				} else {
					Debug.LogError("Duplicate cell!!");
				}
			} else {
				drawCells.Clear();
				walker.Reset();
			}
		}
	}

	void DrawCellGizmos(Vector2i cell) {
		Transform t = transform;

		// Cell size is the full width divided by the cell count, so extents 5 and resolution 10
		// give 1 unit. On odd axes the position moves back half a cell so cell 0 is centred on the
		// transform. On even axes cell 0 starts at the centre, which matches the walker's extra
		// negative cell.
		Vector2 cellDims = new Vector2(2f * extents.x / resolution.x, 2f * extents.y / resolution.y);
		Vector2 halfCell = cellDims * .5f;

		Vector2 virtualPos = Vector2.Scale(cellDims, cell);

		if(resolution.x % 2 != 0)
			virtualPos.x -= halfCell.x;

		if(resolution.y % 2 != 0)
			virtualPos.y -= halfCell.y;

		// Grid x maps to the transform's local x and grid y to local z. The corners are traced
		// from the cell's lower-left corner so the four lines close a square.
		Vector3 bl = t.position + t.rotation * new Vector3(virtualPos.x, 0f, virtualPos.y);
		Vector3 br = bl;
		Vector3 tr = br + t.rotation * new Vector3( cellDims.x, 0f, 0f);
		Vector3 tl = tr + t.rotation * new Vector3(0f, 0f,  cellDims.y);

		Vector3 ctr = tl + t.rotation * new Vector3(-cellDims.x, 0f, 0f);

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

		foreach(Vector2i cell in drawCells) {
			DrawCellGizmos(cell);
		}

		Gizmos.color = Color.yellow;
	}
}
