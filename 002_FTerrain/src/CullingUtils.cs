/*
 * Tests whether 2D point P lies inside triangle ABC using barycentric weights u (along AC) and v
 * (along AB).
 */
using UnityEngine;

public class CullingUtils : MonoBehaviour {
	
	public static bool PointInsideTriangle (Vector2 P, Vector2 A, Vector2 B, Vector2 C){
		
		Vector2 v0 = C - A;  
		Vector2 v1 = B - A;  
		Vector2 v2 = P - A;
		
		float dot00 = Vector2.Dot (v0, v0);  
		float dot01 = Vector2.Dot (v0, v1);  
		float dot02 = Vector2.Dot (v0, v2);  
		float dot11 = Vector2.Dot (v1, v1);  
		float dot12 = Vector2.Dot (v1, v2);  

		float invDenom = 1.0f / (dot00 * dot11 - dot01 * dot01);  
		float u = (dot11 * dot02 - dot01 * dot12) * invDenom;  
		float v = (dot00 * dot12 - dot01 * dot02) * invDenom;  

		// Points on edges AB and AC count as inside, but points on edge BC, where u + v = 1, count
		// as outside.
		return u >= 0 && v >= 0 && (u + v) < 1;  
	}
	
}
