/*
 * Shows a dropdown of account names and reports the user's pick through a callback: the selected
 * value on accept, null on cancel, and the panel is hidden afterwards in both cases.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FGUIBindPanel : FGUIPersistantBasePanel
{

	public dfDropdown dropdownList;

	private Action<string> returnDelegate;

	public FGUIBindPanel ()
	{
	}


	public void ShowPanel(List<string> accounts, Action<string> retDel = null)
	{
		if(accounts == null || accounts.Count == 0)
			Debug.LogError("FGUIBindPanel account list is empty or useless... NOt good bro!");
		returnDelegate = retDel;
			
		// The dropdown gets an array copy, so later changes to the accounts list do not alter the
		// shown items.
		dropdownList.Items = accounts.ToArray();

		ShowPanel();
	}

	public void AcceptButton()
	{
		if(returnDelegate != null)
			returnDelegate(dropdownList.SelectedValue);
		
		HidePanel();
	}

	public void CancelButton()
	{
		if(returnDelegate != null)
			returnDelegate(null);

		HidePanel();
	}
}
