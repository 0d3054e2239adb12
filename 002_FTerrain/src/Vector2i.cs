/*
 * Integer grid coordinate with component-wise arithmetic, value equality, a row-major ordering and
 * conversions to and from Unity's float Vector2.
 */
using UnityEngine;
using System;

/// <summary>
/// Integer 2D grid coordinate (cells, pools, terrain maps); usable as a dictionary key.
/// </summary>
[Serializable]
public struct Vector2i : IEquatable<Vector2i>
{
	public int x;
	public int y;

	public static readonly Vector2i zero = new Vector2i(0, 0);
	public static readonly Vector2i one = new Vector2i(1, 1);

	public Vector2i(int x, int y)
	{
		this.x = x;
		this.y = y;
	}

	/// <summary>
	/// Row-major order: y first, then x.
	/// </summary>
	public static int Compare(Vector2i a, Vector2i b)
	{
		// The row decides first. Compare((5,1),(0,2)) gives -1 because y 1 < 2, whatever x is. x
		// breaks ties only within a row.
		if( a.y != b.y ) return a.y < b.y ? -1 : 1;
		if( a.x != b.x ) return a.x < b.x ? -1 : 1;
		return 0;
	}

	public static Vector2i operator +(Vector2i a, Vector2i b) { return new Vector2i(a.x + b.x, a.y + b.y); }
	public static Vector2i operator -(Vector2i a, Vector2i b) { return new Vector2i(a.x - b.x, a.y - b.y); }
	public static Vector2i operator -(Vector2i a) { return new Vector2i(-a.x, -a.y); }
	public static Vector2i operator *(Vector2i a, int d) { return new Vector2i(a.x * d, a.y * d); }
	public static bool operator ==(Vector2i a, Vector2i b) { return a.x == b.x && a.y == b.y; }
	public static bool operator !=(Vector2i a, Vector2i b) { return a.x != b.x || a.y != b.y; }

	/// <summary>
	/// Truncates toward zero, as (int) does.
	/// </summary>
	public static explicit operator Vector2i(Vector2 v) { return new Vector2i((int)v.x, (int)v.y); }
	/// <summary>
	/// Widening to float is exact for coordinates up to 16777216 in magnitude; larger ones may
	/// round.
	/// </summary>
	public static implicit operator Vector2(Vector2i v) { return new Vector2(v.x, v.y); }

	public bool Equals(Vector2i other) { return x == other.x && y == other.y; }
	public override bool Equals(object obj) { return obj is Vector2i && Equals((Vector2i)obj); }
	/// <summary>
	/// Each coordinate is multiplied by its own constant before the XOR, so (1,2) and (2,1) usually
	/// hash differently. The products wrap silently in the default unchecked context.
	/// </summary>
	public override int GetHashCode() { return x * 73856093 ^ y * 19349663; }
	public override string ToString() { return string.Format("({0}, {1})", x, y); }
}
