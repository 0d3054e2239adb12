/*
 * Locks all game input while a dfTextbox has focus and releases the lock when focus leaves;
 * lockInputOnFocus turns this behaviour off. When no textbox is assigned, it falls back to one on
 * the same object, and it subscribes in Awake and unsubscribes in OnDestroy.
 */
using UnityEngine;

public class FTextBoxInputLocker : MonoBehaviour 
{
	public dfTextbox textBox;

	private bool eventsRegistered;

	public bool lockInputOnFocus = true;
	

	private void Awake()
	{
		if (textBox == null)
		{
			textBox = gameObject.GetComponent<dfTextbox>();
		}

		RegisterEvents();
	}
	
	private void OnDestroy()
	{		
		DeRegisterEvents();
	}
	
	
	private void RegisterEvents()
	{
		// The flag keeps a second call from attaching the handlers twice, which would lock and
		// unlock twice per focus change.
		if (eventsRegistered)
			return;
		
		textBox.EnterFocus += new FocusEventHandler( OnGotFocus );
		textBox.LostFocus += new FocusEventHandler( LostFocus );
		
		eventsRegistered = true;
	}
	
	
	private void DeRegisterEvents()
	{
		if (!eventsRegistered)
			return;
		
		textBox.EnterFocus -= new FocusEventHandler( OnGotFocus );
		textBox.LostFocus -= new FocusEventHandler( LostFocus );
		
		eventsRegistered = false;
	}		

	void LostFocus (dfControl cnt, dfFocusEventArgs args)
	{
		if(lockInputOnFocus && MainController.inputController != null)
		{
			MainController.inputController.ToggleTotalInputLock(false);
		}
	}

	void OnGotFocus (dfControl cnt, dfFocusEventArgs args)
	{
		if(lockInputOnFocus && MainController.inputController != null)
		{
			MainController.inputController.ToggleTotalInputLock(true);
		}
	}


}
