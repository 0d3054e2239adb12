/*
 * Keeps an eventsRegistered flag that is set in Awake and cleared in OnDestroy; because of the
 * flag, a repeated register or deregister call returns early without changing anything.
 */
using UnityEngine;

public class FingerManagerRegisterer : MonoBehaviour 
{
	public FingerManager fingerManagerInstance;
	
	public bool eventsRegistered = false;
	private void RegisterEvents()
	{
		if(eventsRegistered)
			return;

		eventsRegistered = true;
	}
	
	private void DeRegisterEvents()
	{
		if(!eventsRegistered)
			return;
		
		eventsRegistered = false;
	}
	#region mono callbacks
	void Awake()
	{
		RegisterEvents();
	}
	
	void OnDestroy()
	{
		DeRegisterEvents();
	}
	
	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
		
	}
	#endregion

}
