/*
 * Rebuilds perspective camera quantities from a vertical field of view in degrees and an aspect
 * ratio. These are the horizontal half-angle, the near-plane rectangle and a projection matrix
 * built from that rectangle.
 */
using UnityEngine;

public class CameraUtils : MonoBehaviour
{
	/// <summary>
	/// Example: fov 60 and aspect 16/9 give tan 30° · 1.778 ≈ 1.026, so atan ≈ 0.799 rad (about
	/// 45.7°).
	/// </summary>
	public static float HalfHorizontalFovRad(float fieldOfView, float aspect)
	{
		float p = fieldOfView * Mathf.Deg2Rad;    
		float h = Mathf.Tan(p * 0.5f); //half height of the unit square at distance 1    
		float a = Mathf.Atan(h * aspect); //angle that results in a half width of [halfWidth]
		return a;
	}
	
	public static Rect ClipPlaneRect(float clipPlane, float fov, float aspect)
	{
		Rect ret = new Rect();
		
		float clipDist = clipPlane;
		float clipFov = fov * 0.5f;
		clipFov *= Mathf.Deg2Rad;
		
		// The half-height is tan(fov/2) times the distance; the rectangle is centred on the view
		// axis.
		float height = Mathf.Tan(clipFov) * clipDist;
		float width = height * aspect;
		
		ret.xMin = -width;
		ret.xMax = width;
		ret.yMin = -height;
		ret.yMax = height;
		
		return ret;
	}
	
	public static void ProjectionMatrix(float near, float far, float fov, float aspect, out Matrix4x4 m)
	{
		Rect rect = ClipPlaneRect(near, fov, aspect);
		
		float x = (2.0f * near) / rect.width;
		float y = (2.0f * near) / rect.height;
		// Since the rectangle is symmetric, a and b come out zero. c and d map near to −1 and far
		// to +1 in clip depth, and the −1 in the last row sets w = −z.
		float a = (rect.xMax + rect.xMin) / rect.width;
		float b = (rect.yMax + rect.yMin) / rect.height;
		float c = -(far + near) / (far - near);
		float d = -(2.0f * far * near) / (far - near);
		float e = -1.0f;
		
		m = new Matrix4x4();
		m[0, 0] = x;	m[0, 1] = 0;  m[0, 2] = a;	m[0, 3] = 0;
		m[1, 0] = 0;	m[1, 1] = y;  m[1, 2] = b;	m[1, 3] = 0;
		m[2, 0] = 0;	m[2, 1] = 0;  m[2, 2] = c;	m[2, 3] = d;
		m[3, 0] = 0;	m[3, 1] = 0;  m[3, 2] = e;	m[3, 3] = 0;
	}
}
