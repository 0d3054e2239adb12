/*
 * Holds a user record whose Identifier returns Id and whose Name returns Alias.
 */
using System;


using UnityEngine;


[System.Serializable]
public class FGooglePlayUser : FSocialPlatformUser {
	public string Alias;
	public string Id;

	protected override string Internal_GetIdentifier ()
	{
		return Id;
	}

	protected override string Internal_GetName ()
	{
		return Alias;
	}
}
