/*
 * Shows the current account's alias and a connection-state tint on a panel, driven by static
 * login-manager events. Handlers are subscribed in Awake and removed in OnDestroy, and a flag
 * stops a repeated call from subscribing or unsubscribing twice. Start hides the panel when no
 * current account exists yet. A later log-in event reveals the panel and fills in the name, while
 * log-out only resets the name text and the icon.
 */
using UnityEngine;

public class FGUIAccountButtonPanel : FGUIBasePanel
{
	public dfLabel userNameField;
	public dfSprite userIcon;

	public string noAccountName = "none";

	private bool eventsRegistered;

	public override void Awake ()
	{
		base.Awake();

		RegisterEvents();
	}
	
	public void Start () 
	{
        if (FAccountsManager.sharedManager != null && FAccountsManager.sharedManager.CurrentAccount != null)
        {
            PlayerLogIn();
        }
        else
        {
            dfControl.IsVisible = false;
        }
	}
	
	private void RegisterEvents()
	{
		if (eventsRegistered)
			return;
		
		// The events are static, so without the removal in OnDestroy a destroyed panel would stay
		// referenced by them and keep receiving calls.
		FLoginManager.evt_PlayerLoggedIn       += new System.Action( PlayerLogIn );
		FLoginManager.evt_PlayerLoggedOut      += new System.Action( PlayerLogOut );
		FLoginManager.evt_AccountSwitched      += AccountSwitch;
		
		
		eventsRegistered = true;
    }

      
	private void DeRegisterEvents()
	{
		if (!eventsRegistered)
			return;
		
		FLoginManager.evt_PlayerLoggedIn       -= new System.Action( PlayerLogIn );
		FLoginManager.evt_PlayerLoggedOut      -= new System.Action( PlayerLogOut );
		FLoginManager.evt_AccountSwitched      -= AccountSwitch;
		
		eventsRegistered = false;
	}	

	void OnDestroy()
	{		
		DeRegisterEvents();
    }

	void CheckConnectionIcon()
	{
		if(userIcon == null)
			return;

		FAccountBase currentAcc = FLoginManager.instance.actualAccount;

		if(currentAcc != null)
		{
			// Yellow marks an offline account and green any other connection type; the branch
			// below uses gray when there is no account at all.
			userIcon.Color =currentAcc.ConnectionType == FAccountsManager.ConnStatus.Offline ? Color.yellow : Color.green;
		}
		else
		{
			userIcon.Color = Color.gray;
		}


	}

	void AccountSwitch(FAccountBase obj)
	{
        CheckConnectionIcon();
	}

	public void PlayerLogIn()
	{
        if (FAccountsManager.sharedManager.CurrentAccount != null)
        {
            dfControl.IsVisible = true;
		    userNameField.Text = FAccountsManager.sharedManager.CurrentAccount.UserAlias;

        }

        CheckConnectionIcon();
    }

    /// <summary>
    /// Log-out leaves the panel visible; only the label and the icon tint change.
    /// </summary>
    private void PlayerLogOut() {
		userNameField.Text = noAccountName;
		CheckConnectionIcon();
    }

	public void ShowAccount()
	{
		MainController.persistantGUI.ShowAccountPanel();
	}

}
