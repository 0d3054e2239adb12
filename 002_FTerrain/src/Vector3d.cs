using UnityEngine;
using System;

/// <summary>
/// Double-precision 3D vector (positions on the planet sphere: GeoGrid, PolarCoord3d, FTerrain cells).
/// </summary>
[Serializable]
public struct Vector3d
{
	public double x;
	public double y;
	public double z;

	public static readonly Vector3d zero = new Vector3d(0.0, 0.0, 0.0);

	public Vector3d(double x, double y, double z)
	{
		this.x = x;
		this.y = y;
		this.z = z;
	}

	public double sqrMagnitude { get { return x * x + y * y + z * z; } }
	public double magnitude { get { return Math.Sqrt(x * x + y * y + z * z); } }

	/// <summary>
	/// Unit vector in the same direction; zero for a (near) zero vector, as in Unity.
	/// </summary>
	public Vector3d normalized
	{
		get
		{	double m = magnitude;
			return m > 1E-05 ? this / m : zero;
		}
	}

	public void Normalize()
	{
		this = normalized;
	}

	public static double Distance(Vector3d a, Vector3d b) { return (a - b).magnitude; }

	public static Vector3d operator +(Vector3d a, Vector3d b) { return new Vector3d(a.x + b.x, a.y + b.y, a.z + b.z); }
	public static Vector3d operator -(Vector3d a, Vector3d b) { return new Vector3d(a.x - b.x, a.y - b.y, a.z - b.z); }
	public static Vector3d operator -(Vector3d a) { return new Vector3d(-a.x, -a.y, -a.z); }
	public static Vector3d operator *(Vector3d a, double d) { return new Vector3d(a.x * d, a.y * d, a.z * d); }
	public static Vector3d operator *(double d, Vector3d a) { return new Vector3d(a.x * d, a.y * d, a.z * d); }
	public static Vector3d operator /(Vector3d a, double d) { return new Vector3d(a.x / d, a.y / d, a.z / d); }
	public static bool operator ==(Vector3d a, Vector3d b) { return a.x == b.x && a.y == b.y && a.z == b.z; }
	public static bool operator !=(Vector3d a, Vector3d b) { return !(a == b); }

	public static explicit operator Vector3d(Vector3 v) { return new Vector3d(v.x, v.y, v.z); }
	public static explicit operator Vector3(Vector3d v) { return new Vector3((float)v.x, (float)v.y, (float)v.z); }

	public override bool Equals(object obj) { return obj is Vector3d && this == (Vector3d)obj; }
	public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2); }
	public override string ToString() { return string.Format("({0}, {1}, {2})", x, y, z); }
}
