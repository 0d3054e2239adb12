using UnityEngine;

/// <summary>
/// Small math helpers.
/// </summary>
public static class MathS
{
	/// <summary>
	/// Linear interpolation from a to b, with t clamped to 0..1.
	/// </summary>
	public static float Lerp(float a, float b, float t)
	{
		return a + (b - a) * Mathf.Clamp01(t);
	}
}
