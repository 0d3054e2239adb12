/*
 * Password-change dialog. It collects the old and new passwords and rejects a mismatched
 * confirmation without contacting the server; otherwise it hides itself, shows a status panel and
 * asks the login manager to change the password, and Result turns the outcome into a status
 * message. Accounts using a temporary password do not see the old-password field. Errors the user
 * can correct reopen the dialog once the three-second message ends.
 */
using UnityEngine;

public class FGUIChangeOfPasswordWindow : FGUIPersistantBasePanel
{
	public dfLabel titleLabel;

	public dfLabel mainLabel;

	private FGUIWindowDelegate currentDelegate;
	
	public string oldPassword;
	public string newPassword;
	public string newPasswordVerify;
	
	public dfTextbox newPasswordField;
	public dfTextbox newPasswordVerifyField;
	
	public dfControl oldPasswordPanel;
	public dfTextbox oldPasswordField;


	public void Show()
	{
		oldPasswordPanel.IsVisible = !FAccountsManager.sharedManager.CurrentAccount.UsesTemporaryPassword;
		
		ShowPanel();
	}

	public void ShowDelayed(float tm)
	{
		// Invoke calls by method name, so renaming Show would stop the delayed reopen without any
		// compile error.
		Invoke("Show", tm);
	}
	
	public void AcceptButton()
	{
		oldPassword = oldPasswordField.Text;
		newPassword = newPasswordField.Text;
		newPasswordVerify = newPasswordVerifyField.Text;
		
		// On a mismatch the status shows for 3 s and the dialog comes back as it goes away.
		if(newPassword == newPasswordVerify)
		{
			MainController.persistantGUI.ShowStatusPanel("Changing Password", false, null);
			HidePanel();
			FLoginManager.instance.ChangePasswordForActualAccount(oldPassword, newPassword, Result);
		}
		else
		{
			MainController.persistantGUI.ShowStatusPanelForTime("Password missmatch", 3f);
			ShowDelayed(3f);
		}
		
	}
	
	public void Result(LorsaVex.Error res)
	{
		switch(res)
		{
		case LorsaVex.Error.AuthenticationFailed: 
			// A permanent-password account gets the dialog back to retype the old password; a
			// temporary-password account gets no retry.
			if(!FAccountsManager.sharedManager.CurrentAccount.UsesTemporaryPassword)
			{
				MainController.persistantGUI.HideStatusPanel("Error, old password is not correct", 3f);
				ShowDelayed(3f);
			}
			else
			{
				MainController.persistantGUI.HideStatusPanel("Error, someone else might have logged in your account from another device.", 3f);
			}
			break;
			
		case LorsaVex.Error.OperationSuccess: 
			MainController.persistantGUI.HideStatusPanel("Password changed successfully", 3f);
				break;
			
		case LorsaVex.Error.BadRequest: 
			MainController.persistantGUI.HideStatusPanel("Please fill in all required data", 3f);
			ShowDelayed(3f);
			break;
			
		default:
			MainController.persistantGUI.HideStatusPanel("Error :" + res.ToString(), 3f);
			break;
		}
		
	}
	
	public void CancelButton()
	{
		HidePanel();
	}
	
	public override void HidePanel ()
	{
		currentDelegate = null;
		
		base.HidePanel ();
	}

}
