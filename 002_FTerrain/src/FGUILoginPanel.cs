/*
 * Drives a login dialog with three modes: online login, offline profile selection, and a
 * first-time "fast register" form used while first is true. ShowPanel(ids, lastUserId, offline) or
 * ShowFastRegisterPanel sets the mode flags, and SetGUIMode shows and labels the widgets.
 * UpdateActualAccount then turns the selected alias from actualIds into actualAccount and fills
 * the text boxes. Button handlers read those boxes and either hand off to FLoginManager.instance
 * (LogInToAccount, FrozenFastRegister, RemoveOfflineAccount) or open popups on
 * MainController.persistantGUI, whose callbacks come back into this class. While a text-entry
 * popup is waiting for its callback, textFieldPanelIsOpen blocks login, cancel and a second create
 * popup.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


public class FGUILoginPanel : FGUIPersistantBasePanel {
    #region events handlers
   
        /// <summary>
        /// Guards RegisterEvents and DeRegisterEvents so each handler is added at most once and
        /// removed only after it was added.
        /// </summary>
        private bool eventsRegistered;
    
        private void RegisterEvents()
        {
            if (eventsRegistered)
                return;

            
            accountsDropdown.DropdownOpen      += DropdownOpen;
            accountsDropdown.DropdownClose     += DropdownClose;
            accountsDropdown.SelectedIndexChanged += SelectedIndexChanged;
            username_textBox.TextChanged       += UsernameUpdate;
            
            // onConnectionStatusChanged is reached through the type name, so it is static and
            // keeps this panel referenced until DeRegisterEvents removes the handler in OnDestroy.
            FAccountsManager.onConnectionStatusChanged += HandleonConnectionStatusChanged;
            
            eventsRegistered = true;
        }

        /// <summary>
        /// Reacts only to a change to Online while the panel is visible in offline mode, and
        /// rebuilds it as the online login with the same aliases and last user.
        /// </summary>
        void HandleonConnectionStatusChanged (FAccountsManager.ConnStatus oldStatus, FAccountsManager.ConnStatus newStatus)
        {
            bool nowOffline = (newStatus != FAccountsManager.ConnStatus.Online);
            if(isVisible && offline && !nowOffline)
            {
                Debug.Log("---- LOGIN PANEL HandleonConnectionStatusChanged: " + newStatus);
                HidePanel();
                // The list is copied because ShowPanel clears the actualIds it already holds
                // before adopting ids; passing actualIds itself would empty the very list being
                // shown.
                ShowPanel(new List<string>(actualIds),lastUserId,nowOffline,LorsaVex.Error.OperationSuccess);
            }
        }
    
        private void DeRegisterEvents()
        {
            if (!eventsRegistered)
                return;

            accountsDropdown.DropdownOpen      -= DropdownOpen;
            accountsDropdown.DropdownClose     -= DropdownClose;
            accountsDropdown.SelectedIndexChanged -= SelectedIndexChanged;
            username_textBox.TextChanged       -= UsernameUpdate;
            
            FAccountsManager.onConnectionStatusChanged -= HandleonConnectionStatusChanged;
    
            eventsRegistered = false;
        }

        public override void Awake()
        {
            base.Awake();
            // Subscribing in Awake makes the dropdown, text and connection handlers live before
            // the first ShowPanel call.
            RegisterEvents();
        }

        public void OnDestroy()
        {
            DeRegisterEvents();
        }
    #endregion
    
    /// <summary>
    /// Read by UpdateActualAccount: the rename button shows only when this is true and the account
    /// is neither the default one nor linked.
    /// </summary>
    public bool renameOfflineAccountEnable = false;
    public float errorMessageTime=1.5f;
    public float exitPanelTime=3.0f;
    
    /// <summary>
    /// Compared with lastUserId when no account is selected offline, to label the delete button
    /// "Reset" instead of "Delete".
    /// </summary>
    private const string OFFLINE_GUEST_ACCOUNT_NAME = "Guest";
    
    // STANDARD TEXT
    private const string FBUTTON_TXT_OFFLINE_CREATE  = "Create";
    private const string FBUTTON_TXT_ONLINE_CREATE   = "Register";
    private const string FBUTTON_TXT_LOGIN = "Login";
    private const string FBUTTON_TXT_FASTREGISTER   = "Create";
    /// <summary>
    /// UsernameUpdate reads the login button's current text and compares it with FBUTTON_TXT_OK,
    /// FBUTTON_TXT_OFFLINE_CREATE and FBUTTON_TXT_LOGIN, so changing these strings changes those
    /// checks as well.
    /// </summary>
    private const string FBUTTON_TXT_OK  = "Ok";
    
    // LABELS
    public dfLabel titleLabel;
    
    // MAIN FIELD INTERFACE
    public dfPanel mainField;
    
    // BOTTOM INTERFACE
    public dfPanel bottom_buttons;
    public dfPanel bottom_status;
    
    // LITTLE PANELS INTERFACE
    public dfPanel onlineOptions;
    public dfPanel offlineOptions;
    public dfPanel firstLoginOptions;
    
    // BUTTONS
    public dfButton loginButton;
    public dfButton cancelButton;
    public dfButton createButton;
    public dfButton forgotButton;
    public dfButton alreadyRegisteredButton;
    public dfButton renameOfflineAccountButton;
    public dfButton deleteOfflineAccountButton;
    
    // TICK BOXES
    public dfCheckbox rememberCheckbox;
    
    // LABEL STATUS IF ONLINE/OFFLINE
    public dfLabel bottom_status_label;
    public dfLabel onlineStatusDisplay;
    
    // ONLINE LOGIN
    public dfTextbox username_textBox;
    public dfTextbox usernameFirstTime_textBox;
    public dfTextbox password_textBox;
    
    // OFFLINE LOGIN
    public dfDropdown accountsDropdown;
    

    //TEXT
    public string actualUsername;
    public string actualPassword;
    /// <summary>
    /// Aliases shown in accountsDropdown, index-aligned with its Items. ShowPanel clears the list
    /// it held before taking a new one, so a list passed in earlier is emptied by the next
    /// ShowPanel.
    /// </summary>
    public List<string> actualIds;
    /// <summary>
    /// Can be -1 after FindId misses or when the dropdown reports no selection; SetActualAccountId
    /// clamps negatives to 0.
    /// </summary>
    public int actualAccountId;
    public FAccountBase actualAccount;
    
    // PANEL PROPERTIES
    public bool offline;
    /// <summary>
    /// True only for the fast register form: set by ShowFastRegisterPanel and cleared by
    /// ShowPanel(ids, ...).
    /// </summary>
    public bool first;
    public string lastUserId;
    
    // INTERNAL STATUS
    private bool createMode;
    /// <summary>
    /// Set before a text-entry popup opens and cleared in its callback; LoginButton, LoginCancel
    /// and CreateNewOfflineUser ignore input while it is true.
    /// </summary>
    private bool textFieldPanelIsOpen;
    
    /// <summary>
    /// Written only by RememberPassword and read only by MakeLogin; LoginButton uses
    /// rememberCheckbox instead.
    /// </summary>
    private bool rememberMe;
    
    //DROPDOWN
    public dfSprite dropdownSprite;
    /// <summary>
    /// Tracks the arrow state so repeated open or close events rotate dropdownSprite only once in
    /// each direction.
    /// </summary>
    private bool dropdownIsOpen;
    
    //******************** API *************
    
    public void ShowFastRegisterPanel(bool offline,string username=null, bool showCancelButton=true)
    {
        // Setting first and clearing lastUserId puts SetGUIMode into the first-time layout.
        this.offline = offline;
        first        = true;
        lastUserId       = null;
        
        // A null or empty username keeps the previous actualUsername, which SetGUIMode then copies
        // into usernameFirstTime_textBox.
        if(!string.IsNullOrEmpty(username))
        {
            actualUsername = username;
        }
        SetGUIMode(!offline,true,showCancelButton);
        ShowPanel();
    }
    

    private void AlreadyRegisteredButtonHandler()
    {
        FLoginManager.instance.ManageLoginPanel();
    }
    
    public void ShowPanel(List<string> ids, string lastUserId, bool offline,LorsaVex.Error error = LorsaVex.Error.OperationSuccess)
    {
        //clear previous id
        if(actualIds!=null)
        {
            // Empties the list held from the previous call before ids replaces it.
            actualIds.Clear();
            actualIds = null;
            accountsDropdown.Items = null;
        }
        
        actualIds  = ids;
        // ids must not be null. With no aliases the dropdown still gets a single "User Selection"
        // entry, so index 0 stays valid.
        if(actualIds.Count>0)
        {
            accountsDropdown.Items = actualIds.ToArray();
            accountsDropdown.SelectedIndex = 0;
        }
        else
        {
            accountsDropdown.Items = new string[]{"User Selection"};
            accountsDropdown.SelectedIndex = 0;
        }
        
        this.offline = offline;
        first        = false;
        this.lastUserId  = lastUserId;
        
        createMode = false;
        textFieldPanelIsOpen = false;
        
        SetGUIMode(!offline);
          
        // Example: with ids {"a","b","c"} and lastUserId "b", FindId gives 1, the account for "b"
        // is loaded here, and SetActualAccountId later selects index 1. If lastUserId is not in
        // ids, FindId gives -1, nothing is loaded here, and the later call clamps to 0 and selects
        // "a".
        if(ids.Count>0)
        {
            actualAccountId = 0;
            if(!string.IsNullOrEmpty(lastUserId))
            {
                actualAccountId = FindId(lastUserId,ids);
                
                if(actualIds!=null && actualAccountId<actualIds.Count && actualAccountId>=0)
                {
                    UpdateActualAccount(FAccountsManager.sharedManager.Accounts.FindByUserAlias(actualIds[actualAccountId]));
                }
            }
            
            // The selection is passed to FMonoTools.FInvoke with 0.1f instead of being applied
            // directly here.
            FMonoTools.FInvoke(SetActualAccountId,0.1f);
        }
        else
        {
            // With no aliases, UpdateActualAccount(null) fills the boxes from lastUserId, or with
            // "Username" when it is null.
            UpdateActualAccount(null);
        }
        
        ShowPanel();
    }
    
    private void SetActualAccountId()
    {
        if(actualAccountId<0)
        {
            actualAccountId = 0;
        }
        
        // Only warns; the out-of-range index is still assigned.
        if(actualAccountId>=accountsDropdown.Items.Length)
        {
            Debug.LogWarning("actualAccountId >= accountsDropdown.Items.Length");
        }
        
        accountsDropdown.SelectedIndex = actualAccountId;
        // Calling the handler directly runs AccountSelected, so actualAccount and the text boxes
        // follow the chosen index.
        SelectedIndexChanged(null,actualAccountId);
    }
    
    
    
    /// <summary>
    /// Returns the index of the first entry equal to id under string.Compare, which is
    /// case-sensitive. A null or empty id, a null list, or no match gives -1.
    /// </summary>
    private int FindId(string id,List<string> ids)
    {
         if(string.IsNullOrEmpty(id) || ids==null)
        {
            return -1;
        }

        for(int i=0;i < ids.Count;i++)
        {
            int res = string.Compare(ids[i],id);
            if(res == 0)
            {
                return i;
            }
        }
        return -1;
    }
    
    private void SetGUIStatus(bool online)
    {
        if(onlineStatusDisplay!=null)
        {
            if(online)
            {
                onlineStatusDisplay.Text = "Online";
                onlineStatusDisplay.Color = Color.green;
            }
            else
            {
                onlineStatusDisplay.Text = "Offline";
                onlineStatusDisplay.Color = Color.red;
            }
        }
    }
    
    private void SetGUITitle(string title)
    {
        if (titleLabel != null && !string.IsNullOrEmpty(title))
            titleLabel.Text = title;
    }
    
    /// <summary>
    /// Online mode shows onlineOptions and the "Register" create button; offline mode shows
    /// offlineOptions and hides the create button. With first set, both option panels, the dropdown
    /// and the create button are hidden, firstLoginOptions is shown, and the title and login button
    /// read "Welcome" and "Create". Tests such as if(onlineOptions) use Unity's object check, which
    /// is false for missing or destroyed controls.
    /// </summary>
    private void SetGUIMode(bool online,bool first=false, bool showCancelButton = true)
    {
        if(online)
        {
            if(!first)
                SetGUITitle(FBUTTON_TXT_LOGIN);
            
            SetGUIStatus(true);
            if(onlineOptions)
            {
                onlineOptions.IsVisible=!first;
            }
            if(offlineOptions)
            {
                offlineOptions.IsVisible=false;
            }
            if(createButton)
            {
                FGUIButton.SetText(createButton,FBUTTON_TXT_ONLINE_CREATE);
                createButton.IsVisible=!first;
            }
            // In first mode the login button text is left to the block below, which sets it to
            // FBUTTON_TXT_FASTREGISTER.
            if(loginButton && !first)
            {
                FGUIButton.SetText(loginButton,FBUTTON_TXT_LOGIN);
            }
        }
        else //offline
        {
            if(!first)
                SetGUITitle("Select User");
            
            SetGUIStatus(false);
            
            if(onlineOptions)
            {
                onlineOptions.IsVisible=false;
            }
            if(offlineOptions)
            {
                offlineOptions.IsVisible=!first;
            }
            if(createButton)
            {
                createButton.IsVisible=false;
            }
            
            if(loginButton && !first)
            {
                FGUIButton.SetText(loginButton,FBUTTON_TXT_OK);
            }
        }
        
        if(accountsDropdown)
        {
            accountsDropdown.IsVisible = !first;
        }
        
        if(cancelButton)
        {
            FGUIButton.SetText(cancelButton,"Cancel");
        }
        
        
        
        //first password popup
        if(firstLoginOptions)
        {
            firstLoginOptions.IsVisible=first;
        }
        if(first)
        {
            SetGUITitle("Welcome");
            if(loginButton)
            {
                FGUIButton.SetText(loginButton,FBUTTON_TXT_FASTREGISTER);
            }
            if(usernameFirstTime_textBox)
            {
                usernameFirstTime_textBox.Text = string.IsNullOrEmpty(actualUsername) ? string.Empty : actualUsername;
            }
        }
        
        
    }
    
    /// <summary>
    /// Offline, a name equal to an existing alias sets the login button to "Ok" and leaves create
    /// mode. Any other name sets "Create", clears the dropdown selection, enters create mode and
    /// hides the delete button. Online, editing the name clears a filled password box and restores
    /// the "Login" text.
    /// </summary>
    private void UsernameUpdate(dfControl cnt,string vl)
    {
        string actualText =  FGUIButton.GetText(loginButton);
        if(offline)
        {
            // The match is exact and case-sensitive: typing "alice" when the alias is "Alice"
            // enters create mode.
            if(actualIds.FindIndex(delegate(string id) { return id !=null && id.CompareTo(vl)==0; })>=0  && actualText!=null) 
            {
                if(actualText.CompareTo(FBUTTON_TXT_OK)!=0)
                {
                    FGUIButton.SetText(loginButton,FBUTTON_TXT_OK);
                }
                createMode = false;
            }
            else
            {
                if(actualText.CompareTo(FBUTTON_TXT_OFFLINE_CREATE)!=0)
                {
                    FGUIButton.SetText(loginButton,FBUTTON_TXT_OFFLINE_CREATE);
                }
                
               
                
                
                accountsDropdown.SelectedIndex = -1;
                createMode = true;
            }
            
            if(deleteOfflineAccountButton!=null)
            {
                deleteOfflineAccountButton.IsVisible = !createMode;
            }
        }
        else
        {
            
            // Clearing the box keeps a password filled in for the previous account from being sent
            // with a different username.
            if(((dfTextbox)cnt) == username_textBox && !string.IsNullOrEmpty(password_textBox.Text))
            {
                password_textBox.Text = string.Empty;
            }
            
            if(string.IsNullOrEmpty(actualText) || actualText.CompareTo(FBUTTON_TXT_LOGIN)!=0)
            {
                FGUIButton.SetText(loginButton,FBUTTON_TXT_LOGIN);
            }
        }
        
        
    }
    
    /// <summary>
    /// Offline, the delete button reads "Reset" for the default account and "Delete" otherwise. If
    /// the account has a password, the box gets a fixed text and the remember box is ticked, so the
    /// box never receives the real password; LoginButton recognises that text and passes null
    /// instead.
    /// </summary>
    public void UpdateActualAccount(FAccountBase account)
    {
        this.actualAccount=account;
        if(actualAccount!=null)
        {
            if(offline)
            {
                if(actualAccount.IsDefaultAccount)
                {
                    FGUIButton.SetText(deleteOfflineAccountButton,"Reset");
                }
                else
                {
                    FGUIButton.SetText(deleteOfflineAccountButton,"Delete");
                }
                
                if(renameOfflineAccountButton != null)
                {
                    renameOfflineAccountButton.IsVisible = renameOfflineAccountEnable && !actualAccount.IsDefaultAccount && !actualAccount.isLinked;
                }
            }
            
            username_textBox.Text = actualAccount.UserAlias;
            
            // An account that should not remember its password has it forgotten here, unless it
            // uses a temporary password.
            if(actualAccount.DontRememberPassword && !actualAccount.UsesTemporaryPassword)
            {
                actualAccount.ForgetPassword();
            }
            
            if(actualAccount.HasPassword)
            {
                password_textBox.Text = "defaultpassword_ccc";
                rememberCheckbox.IsChecked = true;
            }
            else
            {
                password_textBox.Text = string.Empty;
                rememberCheckbox.IsChecked = false;
            }
            
            // This is the only place the class changes forgotButton's visibility, and it only ever
            // hides it.
            if(actualAccount.UsesTemporaryPassword)
            {
                forgotButton.IsVisible=false;
            }
        }
        else//actualAccount is NULL
        {
            if(offline)
            {
                // string.Compare accepts a null lastUserId, which simply does not match "Guest".
                string buttonText = (string.Compare(lastUserId,OFFLINE_GUEST_ACCOUNT_NAME)==0)?"Reset":"Delete";
                FGUIButton.SetText(deleteOfflineAccountButton,buttonText);
            }
            // "Username" is written as the actual box text when there is no last user.
            username_textBox.Text = lastUserId == null?"Username":lastUserId;
            password_textBox.Text = string.Empty;
            
            if(renameOfflineAccountButton != null)
            {
                renameOfflineAccountButton.IsVisible = false;
            }
        }
    }
    
    //UI SETUP
    
    public void LoginButton()
    {
        // Ignored while a text-entry popup is open.
        if(textFieldPanelIsOpen)
            return;
        
        if(first)
        {
            if(usernameFirstTime_textBox!=null)
            {
                actualUsername = usernameFirstTime_textBox.Text;
            }
            else
            {
                Debug.LogError("FGUILoginPanel: usernameFirstTime_textBox is NULL");
            }
        }
        else
        {
            //CHECK FOR TEXT UPDADES
            actualUsername = username_textBox.Text;
        }
        
        // Online, the checkbox decides whether to remember the login; offline, remember is forced
        // to true and the password to null.
        var remember = rememberCheckbox.IsChecked;
        
        actualPassword = password_textBox.Text;
        
        // The fixed text written by UpdateActualAccount becomes null, so it is never sent as the
        // password.
        if (actualPassword.Contains("defaultpassword_ccc") && actualAccount != null && actualAccount.HasPassword)
            actualPassword = null;
        
        
        if(offline)
        {
            actualPassword = null;
            remember = true;
        }
        
        if(first)
        {
            LoginButton_FirstTime();
        }
        else
        {
            HidePanel ();
            FLoginManager.instance.LogInToAccount(actualUsername,actualPassword,remember);
        }
    }
    
    /// <summary>
    /// An empty name opens an accept window whose callback reopens the form. A valid offline name
    /// goes through the create-user callback. Online, the panel is hidden and FrozenFastRegister is
    /// called.
    /// </summary>
    private void LoginButton_FirstTime()
    {
        actualUsername = usernameFirstTime_textBox.Text;
        
        // NO USERNAME
        if(string.IsNullOrEmpty(actualUsername))
        {
            MainController.persistantGUI.ShowAcceptWindow(ReopenFirstLogin,"Invalid Name","You must insert a valid name!",true);
        }
        // USERNAME CORRECT
        else
        {
            if(offline)
            {
                // Reusing the popup callback means the duplicate-alias check and LogInToAccount
                // with remember set also apply to this path.
                CreateNewOfflineUserCallback(true,actualUsername);
            }
            else
            {
                HidePanel();
                FLoginManager.instance.FrozenFastRegister(actualUsername);
            }
        }
    }
    
    
    /// <summary>
    /// Passing null leaves actualUsername as the empty value just rejected, so the form reopens in
    /// the same mode with an empty box.
    /// </summary>
    private void ReopenFirstLogin(int unusedIdex)
    {
        ShowFastRegisterPanel(offline,null);
    }
    
    
    
    public void ForgotButton()
    {
        // YN.yes runs ForgotPassword, YN.other runs ForgotUsername, and any other choice does
        // nothing.
        MainController.persistantGUI.ShowAcceptWindow(choice => { if (choice == (int)YN.yes) ForgotPassword(); else if (choice == (int)YN.other) ForgotUsername(); }, "Forgot", "What did you forget?", "Username", "Password");
    }
    
    public void SocialPlatformButton()
    {
        HidePanel();
        FLoginManager.instance.LoginThroughSocialPlatform(false);
    }
    
    private void RememberPassword(bool remember)
    {
        rememberMe = remember;
    }
    
    private void ForgotUsername()
    {
        // Asks for an e-mail. Only an OK result starts the request, and the title travels along as
        // state for ForgotResult.
        MainController.persistantGUI.ShowTextFieldPanel("Forgot Username", "E-mail", "Cancel", "Send", (ok, mail) => { if (ok) StartCoroutine(LorsaVexConnection.ForgotUsername(mail, ForgotResult, "Forgot Username")); });
    }
    
    private void ForgotPassword()
    {
        // Sends whatever the username box holds at this moment.
        StartCoroutine(LorsaVexConnection.ForgotPassword(username_textBox.Text, ForgotResult, "Forgot Password"));
    }
    
    /// <summary>
    /// title arrives as object and is cast back to the string given when the request started.
    /// </summary>
    private void ForgotResult(LorsaVex.CloudResult result, object title)
    {
        MainController.persistantGUI.ShowAcceptWindow((string)title, result.error == LorsaVex.Error.OperationSuccess ? "We have sent you an e-mail." : LorsaVexConst.GetHumanReadableErrorDescription(result.error), true);
    }
    
    /// <summary>
    /// Ignored while a text-entry popup is open; otherwise the panel hides and control returns to
    /// the first-login panel.
    /// </summary>
    private void LoginCancel()
    {
        if(textFieldPanelIsOpen)
            return;
        
        HidePanel();
        OpenFirstLoginPanelCallback();
    }
    
    private void OpenFastRegisterPanelCallback()
    {
        MainController.persistantGUI.HideStatusPanel();
        ShowFastRegisterPanel(FAccountsManager.sharedManager.offlineMode,null);
    }
    
    private void OpenFirstLoginPanelCallback()
    {
        MainController.persistantGUI.HideStatusPanel();
        MainController.persistantGUI.ShowFirstLoginPanel();
    }
    
    private void MakeLogin()
    {
        HidePanel();
        FLoginManager.instance.LogInToAccount(actualUsername, actualPassword, rememberMe);
    }
    
    
    /// <summary>
    /// Offline, it asks for a new local profile name through a popup; online, it opens the
    /// registration form through Application.OpenURL.
    /// </summary>
    private void RegisterButton()
    {
        if(offline)
        {
            CreateNewOfflineUser();
        }
        else
        {
            Application.OpenURL(LorsaVexConst.kRegistrationFormURL);
        }
    }
    
    public void CreateNewOfflineUser()
    {
        if(!dfControl.IsVisible)
        {
            ShowPanel();
            SetGUIMode(false,false);
            Debug.LogError("FGUILoginPanel - CreateNewOfflineUser() LOG 1!");
        }
        
        if(textFieldPanelIsOpen)
        {
            Debug.LogError("FGUILoginPanel - CreateNewOfflineUser() return: text field already open!");
            return;
        }
        
        
        // Set before the popup, so other handlers stay blocked until CreateNewOfflineUserCallback
        // clears the flag.
        textFieldPanelIsOpen=true;
        MainController.persistantGUI.ShowTextFieldPanel("Create User","Username","Cancel",FBUTTON_TXT_OK,CreateNewOfflineUserCallback);
    }
    
    
    
    
    
    
    /// <summary>
    /// The popup guard is cleared first because every path ends the popup. Cancel or an empty name
    /// rebuilds the offline panel from all aliases and the last login id. A name already in
    /// actualIds shows a message and keeps the panel. Any other name logs in with no password and
    /// remember set.
    /// </summary>
    private void CreateNewOfflineUserCallback(bool okButton, string newOfflineUsername)
    {
        textFieldPanelIsOpen = false;
        
        if(!okButton)
        {
            ShowPanel(FAccountsManager.sharedManager.Accounts.GetAllUserAliases(),FLoginManager.instance.lastLoginId, true);
            return;
        }
        
        if(string.IsNullOrEmpty(newOfflineUsername))
        {
            ShowPanel(FAccountsManager.sharedManager.Accounts.GetAllUserAliases(),FLoginManager.instance.lastLoginId, true);
            return;
        }
        
        if(actualIds.Contains(newOfflineUsername))
        {
            MainController.persistantGUI.ShowAcceptWindow(OfflineUserAlreadyPresent,"User Creation", "Username already present",false);
            return;
        }
        
        actualUsername = newOfflineUsername;
        actualPassword = null;
        
        HidePanel();
        FLoginManager.instance.LogInToAccount(actualUsername,actualPassword,true);
        
    }
     
    
    public void OfflineUserAlreadyPresent(int index)
    {
    }
    
    /// <summary>
    /// Acts only offline, outside create mode, with a selected account that has an alias; the popup
    /// is prefilled with that alias.
    /// </summary>
    public void RenameButton()
    {
        if(offline && !createMode)
        {
            if(actualAccount!=null && actualAccount.UserAlias!=null)
            {
                textFieldPanelIsOpen=true;
                MainController.persistantGUI.ShowTextFieldPanel("Rename account","Username","Cancel","Rename",RenameOfflineUserCallback,actualAccount.UserAlias);
            }
        }
        else
        {
            Debug.LogWarning("Some error was occurred. Rename button is enable only for OFFLINE and !CREATE mode");
        }
    }
    
    /// <summary>
    /// Cancel or a missing account changes nothing. Otherwise the account gets the new alias, the
    /// dropdown is reloaded from all aliases, and SetActualAccountId reselects the index in
    /// actualAccountId.
    /// </summary>
    private void RenameOfflineUserCallback(bool okButton, string renamedUserAlias)
    {
        textFieldPanelIsOpen=false;
        
        if(!okButton)
        {
            return;
        }
        
        if(actualAccount == null || string.IsNullOrEmpty(actualAccount.UserAlias))
        {
            return;
        }
        
        Debug.Log("MUSET BE RENAMED '"+actualAccount.UserAlias + "' IN '" + renamedUserAlias + "'");
        actualAccount.UserAlias = renamedUserAlias;
        
        actualIds.Clear();
        actualIds = FAccountsManager.sharedManager.Accounts.GetAllUserAliases();
        accountsDropdown.Items = actualIds.ToArray();
        
        SetActualAccountId();
    }
    
    
    /// <summary>
    /// Asks for confirmation only when the username box holds an existing alias, and uses "Clear"
    /// wording for the default account. DeleteDelegate later removes the actualUsername stored
    /// here.
    /// </summary>
    public void DeleteButton()
    {
        if(offline && !createMode)
        {
            actualUsername = username_textBox.Text;
            
            if(actualIds.Contains(actualUsername))
            {
                string question = "Do you really want delete\n" + actualUsername + " account?\nOperation can not be undone";
                string btnTxt = "Delete";
                if(actualAccount.IsDefaultAccount)
                {
                    btnTxt = "Clear";
                    question = "Do you really want clear\n" + actualUsername + " account?\nOperation can not be undone";
                }
                
                MainController.persistantGUI.ShowAcceptWindow(DeleteDelegate,"Delete account", question,btnTxt);
            }
            
        }
    }
    
    
    
    /// <summary>
    /// A value of 0 returns without deleting. The list and dropdown change only when
    /// RemoveOfflineAccount returns true.
    /// </summary>
    public void DeleteDelegate(int val)
    {
        if(val==0)
        {
            return;
        }
        
        if(FLoginManager.instance.RemoveOfflineAccount(actualUsername))
        {
            // Removes the entry that matches actualUsername. Example: deleting
            // index 2 of 4 selects index 1; deleting index 0 keeps 0.
            actualAccountId = actualIds.IndexOf(actualUsername);
            actualIds.RemoveAt(actualAccountId);
            actualAccountId = Mathf.Max(0, actualAccountId-1);
            
            accountsDropdown.Items = actualIds.ToArray();
            accountsDropdown.SelectedIndex = actualAccountId;
            // If the last profile was removed the list is empty and no account is selected.
            UpdateActualAccount(actualIds.Count>0 ? FAccountsManager.sharedManager.Accounts.FindByUserAlias(actualIds[actualAccountId]) : null);
        }
    }
    
    
    
    // DROPDOWN
    public void OnDropDownButtonPressed()
    {
        
        
    }
    
    /// <summary>
    /// Turns dropdownSprite half a turn when the list opens; DropdownClose turns it back.
    /// </summary>
    private void DropdownOpen(dfDropdown dropdown,dfListbox popup,ref bool overridden)
    {
        if(dropdownIsOpen)
        {
            return;
        }
        dropdownIsOpen = true;
        
        dropdownSprite.gameObject.transform.Rotate(Vector3.forward,180.0f);
    }
    private void DropdownClose(dfDropdown dropdown,dfListbox popup,ref bool overridden)
    {
        if(!dropdownIsOpen)
        {
            return;
        }
        dropdownIsOpen = false;
        
        dropdownSprite.gameObject.transform.Rotate(Vector3.forward,-180.0f);
    }
    
    
    private void SelectedIndexChanged(dfControl cnt,int sel)
    {
        AccountSelected(sel);
    }
    
    /// <summary>
    /// actualAccountId takes sel even when it is out of range, such as -1, but the account is
    /// reloaded only for a valid index.
    /// </summary>
    private void AccountSelected(int sel)
    {
        Debug.Log("AccountSelected(" + sel+ ")");
        actualAccountId = sel;
        
        if(actualIds!=null && actualIds.Count>sel && sel>=0)
        {
            UpdateActualAccount(FAccountsManager.sharedManager.Accounts.FindByUserAlias(actualIds[actualAccountId]));
        }

    }
}
