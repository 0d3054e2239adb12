using UnityEngine;
using System;

/// <summary>
/// 	FPool_Effects MonoBehaviour.
/// Pool of effect prototypes.
/// </summary>
public class FPool_Effects: FPool
{
	public PoolEffectType	effectType;

	/// <summary>
	/// Checks the prototype name with the prototypes in the poolPrototypes.prototype
	/// </summary>
	/// <returns>The index of the prototype, or -1 if none matches.</returns>
	/// <param name="nm">The prototype name.</param>
	public int CheckPrototype(string nm)
	{
		for( int i = 0; i < poolPrototypes.Length; i ++ )
		{
			// Only the last path segment is compared, so "Fx/Spark" matches nm "Spark"; the first
			// match wins when two prototypes share a last segment.
			string[] s = poolPrototypes[i].prototype.Split('/');
			if (s[s.Length -1] == nm)
			{
				return i;
			}
		}
		return -1;
	}
}
