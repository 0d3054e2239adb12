/*
 * Receives IR shots and, when a shot's channel is listed in irChannels, forwards it by SendMessage
 * using onHitMessage to connectedObject, which defaults to this object.
 */
using UnityEngine;

public class FIRReceiver : MonoBehaviour {
	
	public int[] irChannels;
	
	public GameObject connectedObject;
	
	public string onHitMessage;
	
	void Start () {
		
	}
	
	private int si;
	
	void Update () {
		
	}
	
	public void IRShotHit(FIRShot shot)
	{
		if(shot != null && shot != null)
		{
			if(CheckChannel(shot.irChannel))
			{
				IRCommunicate(shot);
			}
		}
	}
	
	public void IRCommunicate(FIRShot shot)
	{
		Debug.Log("IRCommunicate");
		
		if(connectedObject == null)
		{
			connectedObject = gameObject;
		}
		
		connectedObject.SendMessage(onHitMessage, shot, SendMessageOptions.DontRequireReceiver);
		
		
		
	}
	
	public bool CheckChannel(int ch)
	{
		if(irChannels != null)
		{
			for (si = 0; si < irChannels.Length; si++) {
				if(irChannels[si] == ch)
				{
					return true;
				}
			}
		}
		// A null or empty irChannels array accepts no channel.
		return false;
	}
}
