/*
 * Shows the lobby's voice-chat checkbox and turns VOIP on or off globally when the user changes
 * it.
 */
using UnityEngine;

public class FGUINetMatchLobbyFilter : FGUIPersistantBasePanel
{
	public FGUINetMatchMaking fGUINetMatchMaking;

	public dfCheckbox checkbox_voiceChatEnable;
	bool checkboxState;

	public void Setup(bool voiceChatEnable)
	{
		checkboxState = voiceChatEnable;

		checkbox_voiceChatEnable.IsChecked = voiceChatEnable;
	}

	// Checkbox Callback
	public void OnCheckChanged(dfControl control, bool value)
	{
		if (control == null) { return; }

		// Setup stores the state before setting IsChecked, so a callback carrying the same value
		// returns here without toggling VOIP.
		if (value == checkboxState) { 
			return;
		}

		checkboxState = value;

		if (control as dfCheckbox == checkbox_voiceChatEnable)
		{
			if(checkboxState) {
				EnableVoice ();
			}
			else {
				DisableVoice ();
			}
		}
	}

	void EnableVoice()
	{
		FNetFeatures.VOIP.EnableGlobally ();
	}

	void DisableVoice()
	{
		FNetFeatures.VOIP.DisableGlobally ();
	}

}
