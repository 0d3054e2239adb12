using UnityEngine;
using System;

/// <summary>
/// Double-precision 2D vector (geo coordinates in degrees, OSM nodes, terrain cells).
/// </summary>
[Serializable]
public struct Vector2d
{
	public double x;
	public double y;

	public static readonly Vector2d zero = new Vector2d(0.0, 0.0);

	public Vector2d(double x, double y)
	{
		this.x = x;
		this.y = y;
	}

	public double sqrMagnitude { get { return x * x + y * y; } }
	public double magnitude { get { return Math.Sqrt(x * x + y * y); } }

	public static Vector2d operator +(Vector2d a, Vector2d b) { return new Vector2d(a.x + b.x, a.y + b.y); }
	public static Vector2d operator -(Vector2d a, Vector2d b) { return new Vector2d(a.x - b.x, a.y - b.y); }
	public static Vector2d operator -(Vector2d a) { return new Vector2d(-a.x, -a.y); }
	public static Vector2d operator *(Vector2d a, double d) { return new Vector2d(a.x * d, a.y * d); }
	public static Vector2d operator *(double d, Vector2d a) { return new Vector2d(a.x * d, a.y * d); }
	/// <summary>Component-wise product.</summary>
	public static Vector2d operator *(Vector2d a, Vector2d b) { return new Vector2d(a.x * b.x, a.y * b.y); }
	public static Vector2d operator /(Vector2d a, double d) { return new Vector2d(a.x / d, a.y / d); }
	public static bool operator ==(Vector2d a, Vector2d b) { return a.x == b.x && a.y == b.y; }
	public static bool operator !=(Vector2d a, Vector2d b) { return !(a == b); }

	public static explicit operator Vector2d(Vector2 v) { return new Vector2d(v.x, v.y); }
	public static explicit operator Vector2(Vector2d v) { return new Vector2((float)v.x, (float)v.y); }

	public override bool Equals(object obj) { return obj is Vector2d && this == (Vector2d)obj; }
	public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2); }
	public override string ToString() { return string.Format("({0}, {1})", x, y); }
}
