using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// General static helpers: coroutine waits, rounding for display, layer and box tests.
/// </summary>
public static class FTools
{
	/// <summary>
	/// Waits the given real (unscaled) time, checked once per frame; run it with StartCoroutine.
	/// It runs on while the game is paused (timeScale 0), so the GUI's delayed steps
	/// (FMonoTools.FInvoke) still happen in the pause menu.
	/// </summary>
	public static IEnumerator FWaitForSeconds(float time)
	{
		float endTime = Time.realtimeSinceStartup + time;
		while( Time.realtimeSinceStartup < endTime )
			yield return null;
	}

	/// <summary>
	/// Waits the given game (scaled) time, as Unity's WaitForSeconds; a paused game holds the wait.
	/// </summary>
	public static IEnumerator FWaitForSecondsRegular(float time)
	{
		float endTime = Time.time + time;
		while( Time.time < endTime )
			yield return null;
	}

	/// <summary>
	/// Rounds to the given number of decimals, e.g. RoundFloat(3.14159f, 2) gives 3.14.
	/// </summary>
	public static float RoundFloat(float value, int decimals)
	{
		return (float)Math.Round((double)value, decimals);
	}

	public static bool IsInLayerMask(GameObject obj, LayerMask mask)
	{
		return (mask.value & (1 << obj.layer)) != 0;
	}

	/// <summary>
	/// True when the world point lies inside the box collider, taking the box's position,
	/// rotation and scale into account.
	/// </summary>
	public static bool IsPointInBoxOriented(Vector3 point, BoxCollider box)
	{
		Vector3 local = box.transform.InverseTransformPoint(point) - box.center;
		Vector3 half = box.size * 0.5f;
		return Mathf.Abs(local.x) <= half.x && Mathf.Abs(local.y) <= half.y && Mathf.Abs(local.z) <= half.z;
	}
}
