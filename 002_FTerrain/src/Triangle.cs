using UnityEngine;

/// <summary>
/// A world-space triangle (the camera's view triangle on the ground plane, from
/// FMassObjectHandler.GetWorldFOV); min and max are its axis-aligned bounds.
/// </summary>
public struct Triangle
{
	public Vector3 a;
	public Vector3 b;
	public Vector3 c;

	public Triangle(Vector3 a, Vector3 b, Vector3 c)
	{
		this.a = a;
		this.b = b;
		this.c = c;
	}

	public Vector3 min { get { return Vector3.Min(a, Vector3.Min(b, c)); } }
	public Vector3 max { get { return Vector3.Max(a, Vector3.Max(b, c)); } }

	public static bool operator ==(Triangle l, Triangle r) { return l.a == r.a && l.b == r.b && l.c == r.c; }
	public static bool operator !=(Triangle l, Triangle r) { return !(l == r); }
}
