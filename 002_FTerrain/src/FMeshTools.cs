using UnityEngine;

public static class FMeshTools
{
	/// <summary>
	/// Seams two grid meshes (vertex normals row-major, res.x per row, row 0 at the bottom): the
	/// edge of normals1 facing side (where the second mesh lies) gets the second mesh's facing edge,
	/// as the map blends do. normals1 is changed in place and returned; the edges must be equally
	/// long, else it is returned unchanged.
	/// </summary>
	public static Vector3[] BlendNormalsGridded(CustomSide side, Vector2 res1, Vector2 res2, Vector3[] normals1, Vector3[] normals2)
	{
		int w1 = (int)res1.x, h1 = (int)res1.y, w2 = (int)res2.x, h2 = (int)res2.y;
		if (normals1 == null || normals2 == null || normals1.Length < w1 * h1 || normals2.Length < w2 * h2)
		{
			Debug.LogError("FMeshTools.BlendNormalsGridded: normals do not match the resolutions");
			return normals1;
		}

		bool vertical = side == CustomSide.Left || side == CustomSide.Right;
		int edge = vertical ? h1 : w1;
		if (edge != (vertical ? h2 : w2))
		{
			Debug.LogError("FMeshTools.BlendNormalsGridded: edges differ in length");
			return normals1;
		}

		for (int i = 0; i < edge; i++)
		{
			switch (side)
			{
				case CustomSide.Right:	normals1[i * w1 + w1 - 1] = normals2[i * w2]; break;
				case CustomSide.Left:	normals1[i * w1] = normals2[i * w2 + w2 - 1]; break;
				case CustomSide.Top:	normals1[(h1 - 1) * w1 + i] = normals2[i]; break;
				case CustomSide.Bottom:	normals1[i] = normals2[(h2 - 1) * w2 + i]; break;
			}
		}
		return normals1;
	}
}
