using UnityEngine;
using System;

/// <summary>
/// Integer rectangle of grid cells: covers x..x+width-1 and y..y+height-1.
/// </summary>
[Serializable]
public struct iRect
{
	public int x;
	public int y;
	public int width;
	public int height;

	public iRect(int x, int y, int width, int height)
	{
		this.x = x;
		this.y = y;
		this.width = width;
		this.height = height;
	}

	public Vector2i position { get { return new Vector2i(x, y); } }

	public Vector2i size { get { return new Vector2i(width, height); } }

	/// <summary>
	/// Setting the center keeps the size and moves the position to center - size/2, so 51 cells
	/// centred on 0 span -25..25.
	/// </summary>
	public Vector2i center
	{
		get { return new Vector2i(x + width / 2, y + height / 2); }
		set { x = value.x - width / 2; y = value.y - height / 2; }
	}

	public bool Contains(Vector2i p)
	{
		return p.x >= x && p.x < x + width && p.y >= y && p.y < y + height;
	}

	public static bool operator ==(iRect a, iRect b) { return a.x == b.x && a.y == b.y && a.width == b.width && a.height == b.height; }
	public static bool operator !=(iRect a, iRect b) { return !(a == b); }
}
