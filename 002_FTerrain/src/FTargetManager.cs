/*
 * Keeps a shared registry of targets, keyed by identifier in targetTable and mirrored in
 * targetList ordered by importance. FTarget.Register and Unregister call RegisterTarget and
 * UnregisterTarget, which update both collections and then raise onTargetRegister or
 * onTargetDeRegister. Both reject an empty identifier with an exception. Targeting systems read
 * the list each tick.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Repository for Targets (class \c FTarget).
/// </summary>
public static class FTargetManager
{
	public static Dictionary<string, FTarget> targetTable = new Dictionary<string, FTarget>();
	public static List<FTarget> targetList = new List<FTarget>();
	public static Action<FTarget> onTargetRegister;
	public static Action<FTarget> onTargetDeRegister;

	private static Comparison<FTarget> importanceComparison;

	public static void RegisterTarget(FTarget target)
	{
		if (String.IsNullOrEmpty(target.identifier))
		{
			throw new Exception("Invalid identifier for target '" + target + "'");
		}
		FTarget oldTarget;
		// Registering the same target again does nothing, while a different target with a taken
		// identifier logs an error and the first one stays.
		if (!targetTable.TryGetValue(target.identifier, out oldTarget))
		{
			targetTable[target.identifier] = target;
			targetList.Add(target);

			// most important targets first
			targetList.Sort((FTarget x, FTarget y) =>
			{
				// The operands are swapped so higher importance sorts first: 5 comes before 2.
				return y.importance.CompareTo(x.importance);
			});

			if (onTargetRegister != null)
			{
				onTargetRegister(target);
			}
		}
		else if (oldTarget != target)
		{
			Debug.LogError("Two different targets with same identifier.", target);
		}
	}

	public static void UnregisterTarget(FTarget target)
	{
		if (String.IsNullOrEmpty(target.identifier))
		{
			throw new Exception("Invalid identifier for target '" + target + "'");
		}
		// The key is the identifier as computed now, and the list entry is removed only when the
		// table held it.
		if (targetTable.Remove(target.identifier))
		{
			targetList.Remove(target);

			if (onTargetDeRegister != null)
			{
				onTargetDeRegister(target);
			}
		}
	}

	public static List<FTarget> GetTargetList()
	{
		// Returns the live list itself, so registrations change what callers iterate.
		return targetList;
	}

	public static int GetTargetsCount()
	{
		return targetList.Count;
	}

	public static FTarget GetTarget(string identifier)
	{
		FTarget target = null;
		if (!String.IsNullOrEmpty(identifier))
		{
			if (!targetTable.TryGetValue(identifier, out target))
			{
				// Returns null both for an unknown identifier and for an empty one.
				Debug.Log("[TargetManager] [Error] Could not find target: " + identifier);
			}
		}

		return target;
	}
}
