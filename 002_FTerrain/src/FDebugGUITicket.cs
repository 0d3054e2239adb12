using UnityEngine;

[System.Serializable]
public class FDebugGUITicket {
	public string name;
	public bool active;
	public FDebugGUITicketType type;			//GUIToggle: the GUI shows only after pressing the toggle; FixedOn: always shown.

	public bool gActive;		//turn on/off the content of the ticket.

	public delegate void OnGUIDelegate ();
	public OnGUIDelegate onGUIDelegate;

	public FDebugGUITicket () {}

	public FDebugGUITicket (FDebugGUITicketType t) {
		type = t;
	}

	/// <summary>
	/// GUILayout calls are valid only inside OnGUI, so this must be called from an OnGUI handler.
	/// GUIToggle draws a toggle and runs the delegate only while the toggle is checked; FixedOn
	/// always runs the delegate.
	/// </summary>
	public void Update () {
		if (active && onGUIDelegate != null) {
			switch (type) {
			case FDebugGUITicketType.GUIToggle:
				gActive = GUILayout.Toggle (gActive, "- "+name);
				if (gActive) {
					onGUIDelegate ();
				}
				break;
			case FDebugGUITicketType.FixedOn:
				onGUIDelegate ();
				break;
			}
		}
	}

}
