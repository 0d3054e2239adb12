/*
 * Adds each non-zero input to val, scaled by stabMod or inputMod depending on source; modifier
 * contributes only its sign. ResetVal clears the sum.
 */
using System;
using UnityEngine;

[Serializable]
public struct FVSInputStabModifier
{
	public InputId inputId;
	public float modifier;

	public float inputMod;
	public float stabMod;

	public float val;

	public void ResetVal()
	{
		val = 0f;
	}

	public void SetVal(float vl, FVSInputType type)
	{
		if (vl == 0f) {
			return;}
		switch (type) {
		case FVSInputType.Stab: val += vl * stabMod * Math.Sign(modifier); break;
		case FVSInputType.User: val += vl * inputMod * Math.Sign(modifier); break;

				}
	}
}
