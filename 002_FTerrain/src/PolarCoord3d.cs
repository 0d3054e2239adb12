/*
 * Double-precision spherical coordinates: x is longitude, y latitude and z the distance from a
 * center. Includes conversion from and to Vector3d positions relative to that center, plus
 * componentwise addition and subtraction.
 */
using UnityEngine;
using System;

[Serializable]
public struct PolarCoord3d
{
	public double x;
	public double y;
	public double z;
    

	public PolarCoord3d(double longitude, double latitude, double distanceFromCenter)
    {
		// The remainder keeps the sign of its input, so angles land in (-2π, 2π): 7 becomes about
		// 0.717 and -7 about -0.717.
		x = longitude % (2.0 * Math.PI);
		y = latitude % (2.0 * Math.PI);
		z = distanceFromCenter;
    }

	public double longitude
    {
		get { return x; }
		set { x = value; }
    }
	public double latitude
    {
		get { return y; }
		set { y = value; }
    }
	public double distanceFromCenter
    {
		get { return z; }
		set { z = value; }
    }

	static public PolarCoord3d FromPosition (Vector3d sphereCenter, Vector3d worldPosition)
	{
		PolarCoord3d result = new PolarCoord3d ();
		Vector3d diff = worldPosition - sphereCenter;
		double distFromCent = diff.magnitude;
		// A position at the center yields the all-zero coordinate. Longitude is the acos of x in
		// the direction's XZ projection and latitude the acos of x in its XY projection, so both
		// fall between 0 and π.
		if (distFromCent > double.Epsilon) {
			result.z = distFromCent;
			diff *= 1f / distFromCent;
			Vector3d dup = diff;
			dup.y = 0f;
			
			var up = dup; 
			up.Normalize();
			result.x = Math.Acos (up .x);
			dup = diff;
			dup.z = 0f;
			
			var up2=dup;
			up2.Normalize();
			result.y = Math.Acos (up2.x);
		}
		return result;
	}

	public Vector3d ToPosition ()
	{
		double coslat = Math.Sin (y);
		double sinlat = Math.Cos (y);
		double coslon = Math.Sin (x);
		double sinlon = Math.Cos (x);
		
		return new Vector3d (
			-distanceFromCenter * coslat * coslon,
			-(sinlat * distanceFromCenter),
			distanceFromCenter * coslat * sinlon);
	}

	static public PolarCoord3d operator+(PolarCoord3d lhs, PolarCoord3d rhs)
	{
		return new PolarCoord3d(lhs.x + rhs.x, lhs.y + rhs.y, lhs.z + rhs.z);
	}

	static public PolarCoord3d operator-(PolarCoord3d lhs, PolarCoord3d rhs)
	{
		return lhs + (-rhs);
	}
	
	static public PolarCoord3d operator-(PolarCoord3d rhs)
	{
		return new PolarCoord3d(-rhs.x, -rhs.y, rhs.z);
	}
}
