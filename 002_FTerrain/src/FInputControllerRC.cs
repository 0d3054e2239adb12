using UnityEngine;
using System;
using System.Security.Cryptography;
using System.Collections.Generic;

public class FInputControllerRC : FInputController 
{
	#region public vars
	public List<FInputMix> inputMixes;
	#endregion
	
	#region Events Management
	bool eventsRegisteredRC;
	void RegisterEventsRC()
	{
		if(eventsRegisteredRC)
		{
			return;
		}
		GameController.onThrottleModeChange += ThrottleModeChange;
		eventsRegisteredRC=true;
	}
	
	void DeRegisterEventsRC()
	{
		if(!eventsRegisteredRC)
		{
			return;
		}
		GameController.onThrottleModeChange-=ThrottleModeChange;
		eventsRegisteredRC=false;
	}
	#endregion


	/// <summary>
	/// Awake this instance.
	/// </summary>
	public override void Awake()
	{
		base.Awake();
		RegisterEventsRC();
		// The list is created after base.Awake only when none exists, so mixes set in the
		// inspector or during base setup are kept.
		if(inputMixes==null)
			inputMixes= new List<FInputMix>();
	}//Awake
	
	public override void OnDestroy()
	{
		DeRegisterEventsRC();
		base.OnDestroy();
	}


	int selGridIntThrottle;
	string[] throttleTypeEnum;
	int prevGridIntThrottle;
	public override void COnGUI()
	{
  		base.COnGUI();		
		
		if(!inputDebug)
			return;
				

	    if(throttleTypeEnum == null || throttleTypeEnum.Length==0)
	    {
	    	throttleTypeEnum = Enum.GetNames(typeof(ThrottleType));
	    }
	    
    	// The grid is reloaded from the field every frame, and a mode change fires only when the
    	// user picks a different cell.
    	selGridIntThrottle = (int) joystickThrottleType;
    	prevGridIntThrottle = selGridIntThrottle;
		
    	GUILayout.Label("Joystick throttle axis type");
        selGridIntThrottle = GUILayout.SelectionGrid(selGridIntThrottle,throttleTypeEnum , 2);
    	joystickThrottleType = (ThrottleType)selGridIntThrottle;
    	if(prevGridIntThrottle!=selGridIntThrottle)
    	{
    		ThrottleModeChange( GameController.actualThrottleMode);
    	}
	}//COnGUI
	
	

	/// <summary>
	/// Updates the inputs ( called always on Update)
	/// Apply InputMixes if required.
	/// </summary>
	public override void UpdateInputs()
	{
		base.UpdateInputs();
		ApplyInputMixes();
	}//Update
	
	/// <summary>
	/// Applies the input mixes values (if inputmixes list is not empty)
	/// </summary>
	private void ApplyInputMixes ()
	{
		if(inputMixes!=null)
		{
			for (int i = 0; i < inputMixes.Count; i++) 
			{
				if(inputMixes[i]!=null)
				{
					// Mixes run in list order, so a later mix can overwrite a target that an
					// earlier one set.
					inputMixes[i].ApplyMix(this);
				}
			}//for inputMixes
		}
	}//ApplyInputMixes
	
	public void SetInputMixes(FInputMix[] mxs)
	{
		ClearInputMixes();
		if(mxs!=null)
		{
			for (int i = 0; i < mxs.Length; i++) 
			{
				AddInputMix(mxs[i]);
			}
		}
	}//SetInputMixes
	
	private void AddInputMix(FInputMix mx)
	{
		if(inputMixes==null)
		{
			inputMixes= new List<FInputMix>();
		}
		
		if(mx!=null)
		{
			inputMixes.Add(mx);
		}
	}//AddInputMix

	public void ClearInputMixes()
	{
		if(inputMixes!=null)
		{
			for (int i = 0; i < inputMixes.Count; i++) 
			{
				inputMixes[i]=null;
			}
			// After clearing, the list is null rather than empty. AddInputMix creates a new list
			// when one is needed.
			inputMixes=null;
		}
	}//ClearInputMixes
	
	public void RemoveInputMix (FInputMix mx)
	{
		if(inputMixes!=null && inputMixes.Contains(mx))
		{
			inputMixes.Remove(mx);
		}
	}//RemoveInputMix

	/// <summary>
	/// Gets the input configurations.
	/// </summary>
	/// <returns>The input configurations.</returns>
	public List<string> GetInputConfigurations()
	{
		return null;
	}

	/// <summary>
	/// Raises the throttle mode change event.
	/// </summary>
	/// <param name="id">Identifier.</param>
	public void ThrottleModeChange(FThrottleMode id)
	{
	}//OnNewThrottleMode
	
	
	/// <summary>
	/// Raises the difficulty change event.
	/// </summary>
	/// <param name="id">Identifier.</param>
	public void DifficultyChange( int id )
	{
		if(inputType!= InputPlatformType.Keyboard 
		   && inputType !=InputPlatformType.Joystick)
			return;
		
		Debug.Log("InputController ControlModeChange");
	}//OnControlModeChange

	/// <summary>
	/// Sets the axis deadzone.
	/// </summary>
	/// <param name="vl">Vl.</param>
	public override void SetAxisDeadzone(float vl)
	{
		base.SetAxisDeadzone(vl);
	}
}//clss
