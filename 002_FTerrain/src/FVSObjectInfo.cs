/*
 * Mixes throttle and per-input modifier contributions for one vehicle object into its output
 * channel. Each cycle runs ResetModifiers, then SetThrottle and ApplyInput, then UpdateOutput,
 * which writes throttle plus the sum of all modifier values. SetDefaultInputMods gives throttle
 * weight 1 only for a BasicEngine and 0 otherwise.
 */
using UnityEngine;
using System;

[Serializable]
public class FVSObjectInfo
{
	public FVehicleObject vehicleObject;

	public float trottleValue;

	public float userThrottleMod = 1f;
	public float stabThrottleMod = 1f;

	public FVSInputStabModifier[] modifiers;

	public FInputChannel output;

	public float totalOtherINputs;

	public Vector3 forceAxis; 

	public void Setup()
	{
		if (!vehicleObject) {
						return;
				}

		vehicleObject.SetPrivateInput (output);
		output.userSensibility = 1f;
		output.sensitivity = 1f;
	}

	public void SetThrottle(float thr, float engineBal, FVSInputType inType)
	{
		if (thr == 0f) {
			return;}
		switch (inType) {
		case FVSInputType.Stab: trottleValue += thr * engineBal * stabThrottleMod; break;
		case FVSInputType.User: trottleValue += thr * engineBal * userThrottleMod; break;
				}
	}
	
	public void ApplyInput(InputId id, float value, float engineBal, FVSInputType inType)
	{
		for (int i = 0; i < modifiers.Length; i++) {
			if(modifiers[i].inputId == id)
			{
				// Indexing the array changes the stored struct in place; every modifier sharing
				// the id receives the value.
				modifiers[i].SetVal(value * engineBal, inType);
			}
				}
	}

	public void ResetModifiers()
	{
		for (int i = 0; i < modifiers.Length; i++) {
						modifiers[i].ResetVal ();
				}
		trottleValue = 0f;
		totalOtherINputs = 0f;
	}

	public void UpdateOutput()
	{
		totalOtherINputs = 0f;
		for (int i = 0; i < modifiers.Length; i++) {
						totalOtherINputs += modifiers[i].val;
				}
		float finalV = trottleValue + totalOtherINputs;
		
		output.SetValue (finalV);
	}

	public void SetDefaultInputMods()
	{
		for (int i = 0; i < modifiers.Length; i++) {
			modifiers[i].stabMod = 1f;
			modifiers[i].inputMod = 1f;
				}
		BasicEngine be = vehicleObject as BasicEngine;
		if(be != null)
		{
			userThrottleMod = 1f;
			stabThrottleMod = 1f;
				}else
		{
			userThrottleMod = 0f;
			stabThrottleMod = 0f;
				}
	}
}
