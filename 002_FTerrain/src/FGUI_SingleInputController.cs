/*
 * Shows one input channel in the input-mapping list. Setup resolves the channel and its axis
 * configuration, decides whether the row appears and under which label, and configures the
 * attached FGUI_SingleInputType panel. While no binding scan is running, Update then shows the
 * channel's live value each frame.
 */
using UnityEngine;

public class FGUI_SingleInputController : MonoBehaviour {

	public InputId inputId;
	public dfControl dfControl;
	public int joyAxisHeight;
	public int digitalHaxisHeight;
	public int simpleButtonHeight;
	public FGUIInputMapPanel controller;
	public FInputChannel inputChannel;
	public dfLabel actualValueDisplay;
	public dfLabel nameDisplay;
	public bool isAxis;

	public FGUI_SingleInputType inputTypePanel;

	private TeamUtility.IO.AxisConfiguration actualAxisConfig;

	/// <summary>
	/// Stores the input and the owning panel, then runs the shared setup.
	/// </summary>
	public bool Setup(InputId iId,FGUIInputMapPanel cnt,InputNameMap[] inputMaps=null){
		inputId=iId;
		controller=cnt;
		return Setup(inputMaps);

	}


	/// <summary>
	/// Returns false, leaving the row inactive, in three cases: the channel is missing, a map hides
	/// it, or maps are given but none names it. Without maps every found channel shows under its
	/// own name.
	/// </summary>
	public bool Setup(InputNameMap[] inputMaps=null){


		bool showMe=true;
		string displayName=string.Empty;

		inputChannel=MainController.inputController.GetInput(inputId);
		if(inputChannel==null){
			Debug.LogError("FGUI_SingleINputController Would have crashed, could not find input: "+inputId.ToString());
			return false;
		}
		if(inputMaps!=null){
			showMe=false;
			for(int i =0;i<inputMaps.Length;i++){

				if(inputId==inputMaps[i].original){

					if(inputMaps[i].hide){
						return false;
					}else{

						showMe=true;
						displayName=inputMaps[i].display;
						Debug.Log("Found Input Map "+inputMaps[i].display);
						break;
					}
				}
			}

			if(showMe==false){
				return false;
			}
		}else{
			displayName=inputChannel.name;
		}

		this.gameObject.SetActive(true);

		
		// inputChannel is not null at this point: the null check above returns early.
		actualAxisConfig=TeamUtility.IO.InputManager.GetAxisConfiguration(inputChannel.name);


		nameDisplay.Text=displayName;
		Debug.Log("Setting input name "+displayName);
		if(actualAxisConfig==null){
			Debug.LogError("ACtualAxis == null "+displayName);
			// A missing configuration is created as a Button and added to the current
			// configuration, so the row has something to edit and later lookups by name find it.
			actualAxisConfig=new TeamUtility.IO.AxisConfiguration();
			actualAxisConfig.name=inputChannel.name;
			actualAxisConfig.type=TeamUtility.IO.InputType.Button;

			TeamUtility.IO.InputManager.CurrentConfiguration.axes.Add(actualAxisConfig);
		}


		// Only a real axis with a digital or analog configuration counts as an axis and activates
		// the type panel; every branch sets the same height.
		if(actualAxisConfig!=null && inputChannel.isARealAxis){
			if(
				actualAxisConfig.type==TeamUtility.IO.InputType.DigitalAxis
				||
				actualAxisConfig.type==TeamUtility.IO.InputType.AnalogAxis
			){
				isAxis=true;

	

				
				this.dfControl.Height=207f;

				inputTypePanel.Activate();

			}else{
				isAxis=false;

				this.dfControl.Height=207f;
			}
		}else{
			isAxis=false;
			this.dfControl.Height=207f;
		}


		inputTypePanel.CUpdate(isAxis,actualAxisConfig);

		return showMe;

	}




	/// <summary>
	/// Skips the update while the map panel is absent or scanning. The value goes through
	/// FTools.RoundFloat with 3, and reads 0.000 when no configuration exists.
	/// </summary>
	public void Update(){
		if(inputTypePanel.actualInputMapPanel==null){
			return;
		}


		if(inputTypePanel.actualInputMapPanel.scanLock){
			return;
		}
		if(actualAxisConfig!=null){
			if(
				(actualAxisConfig.type==TeamUtility.IO.InputType.AnalogAxis)
				||
				(actualAxisConfig.type==TeamUtility.IO.InputType.DigitalAxis)
			){
				actualValueDisplay.Text=FTools.RoundFloat(inputChannel.GetValue(),3).ToString();
			}else{
				actualValueDisplay.Text=FTools.RoundFloat(inputChannel.GetValue(),3).ToString();
			}
		}else{
			actualValueDisplay.Text="0.000";
		}
	}
}
