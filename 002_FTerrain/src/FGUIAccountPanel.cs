/*
 * Drives an account settings panel: each time it is shown it reads the current account from
 * FAccountsManager and sets the username, last sync text, button visibility, button labels and
 * panel height. Button callbacks start flows that use other panels and then finish in result
 * callbacks: promo code redemption, password change or account completion, social binding,
 * purchase restore and logout. While a text-field panel opened from here is up, textFieldIsOpen
 * blocks the other buttons, and the text-field callback clears it. Login events subscribed in
 * Awake refresh the panel while it is shown, or restart a pending logout.
 */
using System;
using UnityEngine;


public class FGUIAccountPanel : FGUIPersistantBasePanel
{
    /// <summary>
    /// Gates the redeem button: when false, ShowPanel hides the button whatever the account type.
    /// </summary>
    public bool redeemCodeButtonEnable = false;
    public dfLabel usernameDisplay;
    public dfLabel lastSyncTimeDisplay;
    public dfButton acceptButton;
    public dfButton logoutButton;
    public dfButton changePasswordButton;
    public dfButton bindAccountButton;
    public dfButton redeemCodeButton;
    public dfButton restoreTransactionsButton;
    public dfControl socialInviteButton;
    /// <summary>
    /// Two heights for the panel; ShowPanel uses the reduced one only when both the redeem and the
    /// change-password buttons end up hidden.
    /// </summary>
    public float normalPanelHeight = 348.0f;
    public float reducedPanelHeight = 274.0f;
    /// <summary>
    /// When set, the next login event runs DoLogout again instead of refreshing the panel;
    /// ShowPanel and AbortLogout clear it.
    /// </summary>
    private bool m_logoutProcedureRequested = false;

    /// <summary>
    /// True while a text-field panel opened from here is showing; every button handler returns
    /// early while it is set.
    /// </summary>
    private bool textFieldIsOpen = false;

    public string infoButtonLink = "http://www.studio.example/account"; // this must be loaded by each game (to be synced in the cloud), simple string for now

    /// <summary>
    /// Guards against subscribing or unsubscribing the static account events twice.
    /// </summary>
    private bool eventRegistered = false;
    /// <summary>
    /// Set by OnApplicationQuit so DeregisterEvent can skip unsubscribing during shutdown.
    /// </summary>
    private bool quitting = false;

    #region Life-cycle management
    public override void Awake()
    {
        base.Awake();

        // Subscribing in Awake, not on show, means login events reach the panel even while it is
        // hidden; the handlers then check actualStatus themselves.
        RegisterEvent();
    }

    private void OnDestroy()
    {
        DeregisterEvent();
    }
    #endregion

    #region Internals
    /// <summary>
    /// True only for a non-null account whose mail is no longer the default one; this decides
    /// whether the password button changes the password or first asks for a mail.
    /// </summary>
    private bool IsACompleteFrozenAccount(FAccountBase account)
    {
        return account != null && account.HasDefaultMail == false;
    }
    #endregion

    #region Implementation
    public override void ShowPanel()
    {
        // call base's show before any extra stuff
        base.ShowPanel();

        // A fresh show cancels any pending logout restart and any text-field lock left from
        // before.
        m_logoutProcedureRequested = false;
        textFieldIsOpen = false;

        // validation
        FAccountBase currentAccount = FAccountsManager.sharedManager.CurrentAccount;
        if (currentAccount != null)
        {
            usernameDisplay.Text = currentAccount.UserAlias;
            logoutButton.IsVisible = true;
            // Only an FAccount supports the password, promo code and sync features; other
            // FAccountBase types get those controls hidden.
            FAccount faccount = currentAccount as FAccount;
            if(MainController.socialInviteActive)
            {
                if(socialInviteButton != null)
                    socialInviteButton.IsVisible = true;
            }
            else if(socialInviteButton != null) socialInviteButton.IsVisible = false;
            if (faccount != null)
            {
                changePasswordButton.IsVisible = true;
				if(redeemCodeButtonEnable && redeemCodeButton != null)
					redeemCodeButton.IsVisible = true;
				
                if (IsACompleteFrozenAccount(faccount))
                    changePasswordButton.Text = "Change Password";
                else
                    changePasswordButton.Text = "Complete Account";
                
                if (lastSyncTimeDisplay != null)
                {
                    string extraString = "Last Sync: ";
                    // A LastSyncTime with the default DateTime date (1 January of year 1) is shown
                    // as empty, not as a sync time.
                    if (faccount.LastSyncTime.Year == 1 && faccount.LastSyncTime.Month == 1 && faccount.LastSyncTime.Day == 1)
                    {
                        lastSyncTimeDisplay.Text = string.Empty;
                    }
                    else
                    {
                        lastSyncTimeDisplay.Text = extraString + GetLastSyncTimeDescription(faccount.LastSyncTime);                        
                    }
                }
            }
            else
            {
                changePasswordButton.IsVisible = false;
				
				if(redeemCodeButtonEnable && redeemCodeButton != null)
					redeemCodeButton.IsVisible = false;
				
                if (lastSyncTimeDisplay != null)
                {
                    lastSyncTimeDisplay.Text = string.Empty;
                }
            }

            //bindAccount
            if (bindAccountButton != null)
            {
                if (FSocialPlatform.ActiveSocialPlatform)
                {
                    string socialPlatformName = FSocialPlatform.ActiveSocialPlatform.HumanReadableName;
                    string userId = currentAccount.GetString(FSocialPlatform.ActiveSocialPlatform.FNSSocialPlatformIdentifier);

                    // The bind button is offered only while the social platform has a logged-in
                    // user and the account has no stored identifier for that platform, or one that
                    // differs from the platform user's identifier.
                    if (FSocialPlatform.ActiveSocialPlatform.IsLoggedIn && (userId == null || false == userId.Equals(FSocialPlatform.ActiveSocialPlatform.User.Identifier)))
                    {
                        bindAccountButton.IsVisible = true;
                        FGUIButton.SetText(bindAccountButton, string.Format("Bind To {0}", socialPlatformName));
                    }
                    else
                    {
                        bindAccountButton.IsVisible = false;
                    }
                }
                else
                {
                    bindAccountButton.IsVisible = false;
                }
            }
        }
        else
        {
            usernameDisplay.Text = "No Account";
            logoutButton.IsVisible = false;
            changePasswordButton.IsVisible = false;
            bindAccountButton.IsVisible = false;
			
            if (lastSyncTimeDisplay != null)
            {
                lastSyncTimeDisplay.Text = string.Empty;
            }
			
			if(redeemCodeButtonEnable && redeemCodeButton != null)
				redeemCodeButton.IsVisible = false;
			
            Debug.LogError("<b>FGUIAccountPanel called with FAccountsManager.sharedManager.CurrentAccount NULL</b>");
        }
        
        if (restoreTransactionsButton != null)
            restoreTransactionsButton.IsVisible = MainController.hasInAppPurchases;
		
		// Runs after the account branches, so a disabled redeem feature always wins over the
		// visibility set above.
		if(!redeemCodeButtonEnable && redeemCodeButton != null)
			redeemCodeButton.IsVisible = false;
		
		// Example: an account that is not an FAccount hides both the password and redeem buttons,
		// so the panel shrinks from 348 to 274 with the default values.
		if(changePasswordButton != null && redeemCodeButton != null)
			dfControl.Height = (!redeemCodeButton.IsVisible && !changePasswordButton.IsVisible) ? reducedPanelHeight : normalPanelHeight;
    }

    /// <summary>
    /// Pattern gives abbreviated month, abbreviated weekday, day without a leading zero, four-digit
    /// year, two spaces, then 24-hour time.
    /// </summary>
    private string GetLastSyncTimeDescription(DateTime syncTime)
    {
        return syncTime.ToString("MMM ddd d yyyy  HH:mm");
    }
    #endregion

    #region Button Callbacks
    public void AcceptButton()
    {
        if (textFieldIsOpen) return;

        HidePanel();
    }

    public void LogoutButton()
    {
        if (textFieldIsOpen) return;
        DoLogout();
    }

    private void AbortLogout(bool vl)
    {
        m_logoutProcedureRequested = false;
    }

    /// <summary>
    /// The panel hides at once; the outcome of the logout arrives later through the login manager
    /// and the account events.
    /// </summary>
    private void DoLogout()
    {
        // do the logout on the actual account (the old one or the new one)
        FLoginManager.instance.LogoutFromActualAccount();

        // we don't know the result here, the login manager will deal with this
        HidePanel();
    }

    public void ShowAchievements()
    {
        MainController.persistantGUI.ShowAchievementPanel();
    }
    #endregion

    #region facebook
    public void FacebookInvite()
    {
        FFacebookController.ShowAppInviteDialog(FacebookInviteResult);
    }

    /// <summary>
    /// A null error without success is taken as the user cancelling the invite, which is only
    /// logged.
    /// </summary>
    private void FacebookInviteResult(bool success, string error)
    {
        if (success)
        {
            MainController.persistantGUI.ShowAcceptWindow("Congratulations", "You have succesfully shared your love for RC Plane 3 with your friends ! Now try your new free plane", true);
            if(Debug.isDebugBuild)
            	Debug.Log("SocialWhore STATUS ="+FPlayerPrefs.GetBool("fb.socialWhore", true));
        }
		else if (error != null)
			MainController.persistantGUI.ShowAcceptWindow("Hum...", error, true);
		else
            Debug.Log("User cancelled facebook app invite!");
    }
    #endregion

    #region bind

    public void BindToSocial()
    {
        if (textFieldIsOpen) return;

        FAccountBase actualAccount = FAccountsManager.sharedManager.CurrentAccount; // this one is still the old account since bind is the most common situation
        if (actualAccount != null)
        {
            // Accounts with a temporary password, or frozen fast-register accounts that still have
            // the default mail, are linked directly with a null argument; all others go through
            // the link-account panel first.
            if (actualAccount.UsesTemporaryPassword || (actualAccount.IsFrozenFastRegisterAccount && actualAccount.HasDefaultMail))
            {
                // in this case we don't need consent, just immediately bind
                FLoginManager.instance.LinkActualAccountToSocialPlatform(null);
            }
            else
            {
                MainController.persistantGUI.ShowLinkAccountPanel();
            }
        }
    }

    #endregion

    #region Promo Code
    public void RedeemCodeOpenPanel()
    {
        if (textFieldIsOpen) return;

        FAccount accountToUpdate = FAccountsManager.sharedManager.CurrentAccount as FAccount;
        if (accountToUpdate != null)
        {
            // The lock is set only after the text-field panel is requested, and only when the
            // current account is an FAccount.
            MainController.persistantGUI.ShowTextFieldPanel("Redeem Promo Code", "Code", "Cancel", "Redeem", TextFieldPromoCodeCallback, string.Empty, false);
            textFieldIsOpen = true;
        }
        else
        {
            Debug.LogError("FAccountsManager.sharedManager.CurrentAccount is NULL");
        }
    }

    private void TextFieldPromoCodeCallback(bool okButton, string promoCode)
    {
        // The lock is cleared before the cancel check so both Cancel and Redeem unlock the panel's
        // buttons.
        textFieldIsOpen = false;
        if (okButton == false) return;

        MainController.persistantGUI.ShowStatusPanel("Processing promo code...", false);

        // The account is read again here, so the code is applied to whichever account is current
        // when the user confirms.
        FAccount accountToUpdate = FAccountsManager.sharedManager.CurrentAccount as FAccount;
        accountToUpdate.ActivatePromoCode(promoCode, ActivatePromoCodeResult);
    }

    /// <summary>
    /// Each branch replaces the processing status opened in TextFieldPromoCodeCallback; unlisted
    /// errors pass a readable description and 3.0 to HideStatusPanel.
    /// </summary>
    private void ActivatePromoCodeResult(LorsaVex.Error err)
    {
        switch (err)
        {
            case LorsaVex.Error.OperationSuccess:
                MainController.persistantGUI.HideStatusPanel();
                MainController.persistantGUI.ShowStatusPanel("Promo code activation successful", "Ok", OnPromoCodeAcceptButtonClick);
                break;
            case LorsaVex.Error.BadRequest:
                MainController.persistantGUI.HideStatusPanel();
                MainController.persistantGUI.ShowStatusPanel("Please fill in all required data", "Ok", null);
                break;
            default:
                MainController.persistantGUI.HideStatusPanel("Error: " + LorsaVexConst.GetHumanReadableErrorDescription(err), 3.0f);
                break;
        }
    }

    private void OnPromoCodeAcceptButtonClick(bool b)
    {
        // the only current panel is the fixed status window, everything else was just closed
    }
    #endregion

    #region Password
    public void ChangePassword()
    {
        if (textFieldIsOpen) return;

        FAccount accountToUpdate = FAccountsManager.sharedManager.CurrentAccount as FAccount;
        if (accountToUpdate != null)
        {
            // An incomplete account is first asked for a mail; a complete one skips the prompt and
            // sends the request with an empty mail.
            if (IsACompleteFrozenAccount(accountToUpdate) == false)
            {
                //uhm, something wrong with the design, here. It would be better to request before changing password not before completing the account. Said that...
                MainController.persistantGUI.ShowTextFieldPanel("Email required", "Mail", "Cancel", "Accept", TextFieldMailCallback, string.Empty, false);
                textFieldIsOpen = true;
            }
            else
            {
                // Calling the text-field callback directly reuses its request path; okButton true
                // makes it go on to the password request.
                TextFieldMailCallback(true, string.Empty);
            }
        }
        else
        {
            Debug.LogError("FAccountsManager.sharedManager.CurrentAccount is NULL");
        }

    }

    private void TextFieldMailCallback(bool okButton, string mail)
    {
        textFieldIsOpen = false;
        if (okButton == false) return;

        MainController.persistantGUI.ShowStatusPanel("Processing request...", false);

        FLoginManager.instance.RequestPasswordChangeForActualAccount(mail, RequestPasswordChangeForActualAccountResult);
    }

    /// <summary>
    /// Success swaps the processing status for a confirmation window; BadRequest and other errors
    /// pass a message and 3.0 to HideStatusPanel.
    /// </summary>
    private void RequestPasswordChangeForActualAccountResult(LorsaVex.Error err)
    {
        switch (err)
        {
            case LorsaVex.Error.OperationSuccess:
                MainController.persistantGUI.HideStatusPanel();
                MainController.persistantGUI.ShowStatusPanel("We have send you an email with reset password link", "Ok", OnMailSendAcceptButtonClick);
                break;
            case LorsaVex.Error.BadRequest:
                MainController.persistantGUI.HideStatusPanel("Request failed", 3.0f);
                break;
            default:
                MainController.persistantGUI.HideStatusPanel("Error: " + LorsaVexConst.GetHumanReadableErrorDescription(err), 3.0f);
                break;
        }
    }

    private void OnMailSendAcceptButtonClick(bool b)
    {
        // the only current panel is the fixed status window, everything else was just closed
    }
    #endregion

    #region In App
    public void RestorePurchases()
    {
        if (textFieldIsOpen) return;

        if (FInAppStore.instance)
        {
            FInAppStore.instance.RestoreTransactions();
        }
        else
        {
            Debug.LogError("No in-app store detected");
        }
    }
    #endregion

    #region Account event Registration
    private void RegisterEvent()
    {
        if (eventRegistered) return;
        eventRegistered = true;

        FAccountsManager.onAccountLoggedIn += OnAccountLoggedIn;
        FAccountsManager.onAccountLoggedOut += OnAccountLoggedOut;
    }

    private void DeregisterEvent()
    {
        if (eventRegistered == false) return;
        eventRegistered = false;

        // if we are quitting, accounts will be deleted anyway, no need to de-register

        if (!quitting)
        {
            FAccountsManager.onAccountLoggedIn -= OnAccountLoggedIn;
            FAccountsManager.onAccountLoggedOut -= OnAccountLoggedOut;
        }
    }

    /// <summary>
    /// Events that arrive while the panel is hidden are ignored.
    /// </summary>
    private void OnAccountLoggedIn(FAccountBase account)
    {
        if (actualStatus == false) return;

		Debug.Log("_______________________________________OnAccountLoggedIn (" + account.UserAlias + ")");
        if (m_logoutProcedureRequested)
        {
            // restart logout procedure
            DoLogout();
        }
        else
        {
			Debug.Log("Updating actual account panel (" + account.UserAlias + ")");
            // update all displayed values
            ShowPanel();
        }
    }

    private void OnAccountLoggedOut(FAccountBase account)
    {
        // logout is a continuity step of OnAccountLoggedIn procedure, so we need no extra check
        if (actualStatus == false) return;
    }
    #endregion

    #region App events
    private void OnApplicationQuit()
    {
        quitting = true;
    }
    #endregion

    //this is called by infoButton clic
    public void InfoButton()
    {
        // Opens infoButtonLink through Application.OpenURL; the link is a public field and can be
        // set per instance.
        Application.OpenURL(infoButtonLink);
    }
}
