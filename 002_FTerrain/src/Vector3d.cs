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

	public double magnitude { get { return Math.Sqrt(x * x + y * y + z * z); } }

	/// <summary>
	/// Unit vector in the same direction; zero for a (near) zero vector, as Unity's Vector3 does.
	/// </summary>
	public Vector3d normalized
	{
		get
		{	double m = magnitude;
			return m > 1E-05 ? this * (1.0 / m) : zero;
		}
	}

	public void Normalize()
	{
		this = normalized;
	}

	public static Vector3d operator -(Vector3d a, Vector3d b) { return new Vector3d(a.x - b.x, a.y - b.y, a.z - b.z); }
	public static Vector3d operator *(Vector3d a, double d) { return new Vector3d(a.x * d, a.y * d, a.z * d); }

	public static explicit operator Vector3(Vector3d v) { return new Vector3((float)v.x, (float)v.y, (float)v.z); }
}
