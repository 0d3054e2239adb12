using UnityEngine;

namespace FExtensions
{
	public static class FGameObjectExtensions
	{
		/// <summary>
		/// The object's path from its root, e.g. "Root/Child/Object", for log messages.
		/// </summary>
		public static string GetHierarchyPath(this GameObject go)
		{
			string path = go.name;
			for( Transform t = go.transform.parent; t != null; t = t.parent )
				path = t.name + "/" + path;
			return path;
		}
	}

	public static class FColliderExtensions
	{
		/// <summary>
		/// True when the world point lies inside the collider: exact for box and sphere colliders,
		/// the world bounds for the other kinds.
		/// </summary>
		public static bool ContainsPoint(this Collider col, Vector3 point)
		{
			BoxCollider box = col as BoxCollider;
			if( box != null )
				return FTools.IsPointInBoxOriented(point, box);

			SphereCollider sphere = col as SphereCollider;
			if( sphere != null )
			{	Vector3 s = sphere.transform.lossyScale;
				float r = sphere.radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
				return (point - sphere.transform.TransformPoint(sphere.center)).sqrMagnitude <= r * r;
			}

			return col.bounds.Contains(point);
		}
	}

	public static class FQuaternionExtensions
	{
		/// <summary>
		/// Clamps every Euler angle (read as -180..180) to min..max degrees.
		/// </summary>
		public static Quaternion Clamp(this Quaternion q, float min, float max)
		{
			Vector2 range = new Vector2(min, max);
			return q.Clamp(range, range, range);
		}

		/// <summary>
		/// Clamps each Euler angle (read as -180..180) to its own (min, max) range in degrees.
		/// </summary>
		public static Quaternion Clamp(this Quaternion q, Vector2 xRange, Vector2 yRange, Vector2 zRange)
		{
			Vector3 e = q.eulerAngles;
			e.x = Mathf.Clamp(SignedAngle(e.x), xRange.x, xRange.y);
			e.y = Mathf.Clamp(SignedAngle(e.y), yRange.x, yRange.y);
			e.z = Mathf.Clamp(SignedAngle(e.z), zRange.x, zRange.y);
			return Quaternion.Euler(e);
		}

		static float SignedAngle(float angle)
		{
			return angle > 180f ? angle - 360f : angle;
		}
	}
}
