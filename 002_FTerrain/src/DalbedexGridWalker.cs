/*
 * Lists the cells of a grid centred on (0,0) ring by ring, moving outward from the origin, and
 * yields each in-grid cell once. MoveNext runs a state machine that starts ring r at its corner
 * (r,-r) and walks the ring's sides up, left, down and right. Cells outside the resolution are
 * stepped over. Init or SetResolution must run first, because they set the total (resolution.x *
 * resolution.y) at which the walk stops.
 */
using UnityEngine;

public struct DalbedexGridWalker {
	const int kStateInit = 0;
	const int kStateUp = 1;
	const int kStateLeft = 2;
	const int kStateDown = 3;
	const int kStateRight = 4;
	const int kStateDone = -1;

	Vector2i resolution;
	int radiusInCells;
	int state;
	int walker;
	int cellsWalked;
	int cellsToWalk;

	Vector2i current;

	public DalbedexGridWalker(Vector2i resolution) : this() {
		Init(resolution);
	}

	public int currentRadius { get { return radiusInCells; } }

	public int Position { get { return cellsWalked; } }
	public int Count { get { return cellsToWalk; } }

	static int cellCountAtRadius(int r) {
		int d = (2 * r) + 1;
		int ds = Mathf.Max(0, ((2 * (r-1)) + 1));

		int r2 = (d * d) - (ds * ds);

		return r2;
	}

	public void Init(Vector2i resolution) {
		SetResolution(resolution);
	}

	public void SetResolution(Vector2i resolution) {
		this.resolution = resolution;
		cellsToWalk = resolution.x * resolution.y;
		Reset();
	}

	/// <summary>
	/// The valid range on each axis is -(n/2)..(n-1)/2, so n=4 gives -2..1 and n=5 gives -2..2.
	/// Even sizes put their extra cell on the negative side.
	/// </summary>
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
	/// Starting at ring r counts the (2r-1)² cells of rings 0..r-1 as already walked, so r=2 counts
	/// 9. Current is set to int.MinValue so it names no grid cell until MoveNext runs.
	/// </summary>
	public void Reset(int radius = 0) {
		radiusInCells = radius;
		state = kStateInit;
		walker = 0;
		int wd = Mathf.Max(0, 2 * radiusInCells - 1);
		cellsWalked = wd * wd;
		current = new Vector2i(int.MinValue, int.MinValue);
	}

	/// <summary>
	/// Returns true with Current set to the next in-grid cell. Once the walk is done it returns
	/// false, unless wrap is set, in which case it restarts at the origin. A side change uses
	/// continue, so it skips the in-grid test and yields nothing.
	/// </summary>
	public bool MoveNext(bool wrap = false) {
		if(state == kStateDone) {
			if(!wrap) {
				return false;
			}

			Reset();
		}

		while(true) {
			radiusInCells = radiusInCells < 0 ? 0 : radiusInCells;
			switch(state) {
				case kStateInit:
					current.x = radiusInCells;
					current.y = -radiusInCells;
					walker = 0;

					if(radiusInCells == 0) {
						radiusInCells++;
						state = kStateInit;
					}
					else {
						state = kStateUp;
					}
					break;

				case kStateUp:
					if(walker < 2 * radiusInCells) {
						current.y++;
						walker++;
					}
					else {
						walker = 0;
						state = kStateLeft;
						continue;
					}
					break;

				case kStateLeft:
					if(walker < 2 * radiusInCells) {
						current.x--;
						walker++;
					}
					else {
						walker = 0;
						state = kStateDown;
						continue;
					}
					break;

				case kStateDown:
					if(walker < 2 * radiusInCells) {
						current.y--;
						walker++;
					}
					else {
						walker = 0;
						state = kStateRight;
						continue;
					}
					break;

				case kStateRight:
					// The Right side stops one step short because its last cell is the corner Init
					// already yielded. Ring 1 gives (1,-1), (1,0), (1,1), (0,1), (-1,1), (-1,0),
					// (-1,-1), (0,-1), which is 8 cells.
					if(walker < 2 * radiusInCells - 1) {
						current.x++;
						walker++;
					}
					else {
						walker = 0;
						radiusInCells++;
						state = kStateInit;
						continue;
					}
					break;
			}

			if(isInGrid(current)) {
				cellsWalked++;

				if(cellsToWalk == cellsWalked) {
					state = kStateDone;
				}
				break;
			}
		}

		return true;
	}

	public Vector2i Current {
		get {
			return current;
		}
	}
}
