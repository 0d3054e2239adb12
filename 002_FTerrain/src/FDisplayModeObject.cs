/*
 * Switches groups of scripts, GameObjects and rigidbodies on or off by display mode.
 * SetDisplayMode enables each setup whose wantedDisplayMode matches and disables the rest.
 * Enabling turns scripts and objects on and makes rigidbodies non-kinematic. GetDisplayMode
 * returns the first matching setup, or null.
 */
using UnityEngine;
using System;

[Serializable]
public class FDisplayModeSetup
{
	public FObjectDisplayMode wantedDisplayMode;
	public MonoBehaviour[] scripts;
	public GameObject[] gameObjects;
	public Rigidbody[] rigidbodies;
	public int displayZoom;
	public void Toggle(bool st)
	{
		int i=0;
	
		if(scripts!=null)
		for( i=0; i<scripts.Length;i++)
		{
			if(scripts[i]!=null)
			{
				scripts[i].enabled=st;
			}
		}
		if(gameObjects!=null)
		for( i=0; i<gameObjects.Length;i++)
		{
			if(gameObjects[i]!=null)
			{
				gameObjects[i].SetActive(st);
			}
		}
		if(rigidbodies!=null)
		for( i=0; i<rigidbodies.Length;i++)
		{
			if(rigidbodies[i]!=null)
			{
				rigidbodies[i].isKinematic=!st;
			}
		}
	}
}

public class FDisplayModeObject : MonoBehaviour 
{
	public FDisplayModeSetup[] displaySetups;
	
	public void SetDisplayMode(FObjectDisplayMode disp)
	{
		for(int i=0;i<displaySetups.Length;i++)
		{
			// Setups are toggled in array order, so an object listed in two setups ends in the
			// state of the later one.
			displaySetups[i].Toggle(displaySetups[i].wantedDisplayMode==disp);	
		}
	}
	public FDisplayModeSetup GetDisplayMode(FObjectDisplayMode disp)
	{
		for(int i=0;i<displaySetups.Length;i++)
		{
			if(displaySetups[i].wantedDisplayMode==disp)
			return displaySetups[i];
		}
		return null;
	}
}
