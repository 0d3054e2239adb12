using System;
using UnityEngine;

/// <summary>
/// One stabilized axis: the player's channel id reads into input, the stabilizer writes its
/// result into output, which the vehicle parts then read.
/// </summary>
[Serializable]
public class FStabilizedInputChannel
{
	public InputId id;
	public FInputChannel input;
	public FInputChannel output;
	
	/// <summary>
	/// Reads the player's channel, or the local input controller's without a player. Without any
	/// channel the input stays at zero.
	/// </summary>
	public void Setup(FPlayer pl)
	{
		FInputChannel ch = null;
		
		if(pl != null)
		{
			ch = pl.GetInput(id);
		}
		else if(MainController.inputController != null)
		{
			ch = MainController.inputController.GetInput(id);
		}
		
		if(ch == null)
		{
			ch = new FInputChannel((int)id);
		}
		input = ch;
		
		if(output == null)
		{
			output = new FInputChannel((int)id);
		}
		output.inputId = id;
		output.name = id + " stabilized";
	}
}
