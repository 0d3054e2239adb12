/*
 * A double-precision 2D value type with addition, subtraction, scaling by a scalar, a
 * component-wise product, magnitudes and an explicit conversion from Unity's float Vector2.
 */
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

	/// <summary>
	/// Skips the square root, which makes it cheaper for comparing lengths. For example, (3, 4)
	/// gives 25, and magnitude gives 5.
	/// </summary>
	public double sqrMagnitude { get { return x * x + y * y; } }
	public double magnitude { get { return Math.Sqrt(x * x + y * y); } }

	public static Vector2d operator +(Vector2d a, Vector2d b) { return new Vector2d(a.x + b.x, a.y + b.y); }
	public static Vector2d operator -(Vector2d a, Vector2d b) { return new Vector2d(a.x - b.x, a.y - b.y); }
	public static Vector2d operator *(Vector2d a, double d) { return new Vector2d(a.x * d, a.y * d); }
	/// <summary>Component-wise product.</summary>
	public static Vector2d operator *(Vector2d a, Vector2d b) { return new Vector2d(a.x * b.x, a.y * b.y); }

	/// <summary>
	/// Widening float to double is exact, so no precision is lost.
	/// </summary>
	public static explicit operator Vector2d(Vector2 v) { return new Vector2d(v.x, v.y); }

	/// <summary>
	/// string.Format uses the current culture, so the decimal separator depends on the machine.
	/// </summary>
	public override string ToString() { return string.Format("({0}, {1})", x, y); }
}
