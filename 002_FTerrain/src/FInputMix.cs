using System;
using UnityEngine;

using System.Security.Cryptography;


/// <summary>
/// FInput mixing sets the value of an input based on the value of other input/s 
/// </summary>
[System.Serializable]
public class FInputMix
{
	public InputId originInput;
	public InputId targetInput;
	public float influence;
	
	public FInputMix()
	{
	}
	
	/// <summary>
	/// Applies the mix.
	/// </summary>
	public void ApplyMix(FInputController cnt)
	{
		if(cnt!=null)
		{
			float cValue = cnt.GetInput(originInput).GetValue();
			float oValue = cnt.GetInput(targetInput).GetValue();
			// The target's previous value is overwritten, not added to. For example, an origin of
			// 0.5 with an influence of 0.4 sets the target to 0.2.
			oValue = cValue * influence;
			cnt.GetInput(targetInput).SetCInput(oValue);
		}
	}
}
