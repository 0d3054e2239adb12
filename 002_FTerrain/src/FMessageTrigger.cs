/*
 * Fires the configured message handler whenever MessageTrigger is called.
 */
using UnityEngine;

public class FMessageTrigger : MonoBehaviour {

	public FGeneralObjMessageHandler messages;

	public void MessageTrigger()
	{
		messages.Communicate();
	}
}
