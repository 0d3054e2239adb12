using UnityEngine;
using static Start.GameHost;

namespace Start
{
	/// <summary>
	/// The persistent GUI (MainController.persistantGUI): FGUIPersistantController on its own dfGUI
	/// root under the kept managers, with its panels and their buttons (each button sends the panel
	/// the message its dfGUI binding sends): accept window, status panel, text field, loading screen
	/// with the tips, logo screen, login/fast-register, first login, account, change of password,
	/// keyboard help, background and the general settings panel (without its tabs).
	/// </summary>
	public static class PersistentGuiBuilder
	{
		public static FGUIPersistantController Build(Transform managers)
		{
			GameObject root = Obj("PersistantGUI", managers);
			dfGUIManager manager = Make<dfGUIManager>("UI Root", root.transform);
			Add<dfInputManager>(manager.gameObject);
			Add<Camera>(Obj("GUI Camera", manager.transform));
			Transform ui = manager.transform;
			FGUIPersistantController gui = Add<FGUIPersistantController>(root);

			FGUIGeneralAcceptWindow accept = Panel<FGUIGeneralAcceptWindow>("AcceptWindow", ui);
			accept.titleLabel = Control<dfLabel>("Title", accept.transform, true);
			accept.mainLabel = Control<dfLabel>("Text", accept.transform, true);
			accept.acceptButton = Button("AcceptButton", accept.transform, accept.gameObject, "AcceptButton");
			accept.generalButton = Button("OtherButton", accept.transform, accept.gameObject, "OtherButton");
			accept.cancelButton = Button("CancelButton", accept.transform, accept.gameObject, "CancelButton");
			gui.acceptWindow = accept;

			FGUIGeneralStatusDisplayPanel status = Panel<FGUIGeneralStatusDisplayPanel>("StatusPanel", ui);
			status.contentDisplay = Control<dfLabel>("Content", status.transform, true);
			status.abortButton = Button("AbortButton", status.transform, status.gameObject, "AbortButton");
			status.loadingAnimation = Panel<FGUIBasePanel>("LoadingAnimation", status.transform);
			gui.statusDisplayPanel = status;

			FGUIGeneralTextFieldPanel text = Panel<FGUIGeneralTextFieldPanel>("TextFieldPanel", ui);
			text.titleLabel = Control<dfLabel>("Title", text.transform, true);
			text.textFieldLabel = Control<dfLabel>("FieldName", text.transform, true);
			text.textBox = Control<dfTextbox>("TextBox", text.transform, true);
			text.okButton = Button("OkButton", text.transform, text.gameObject, "OkButton");
			text.cancelButton = Button("CancelButton", text.transform, text.gameObject, "CancelButton");
			gui.textFieldPanel = text;

			FGUILoadingPanel loading = Panel<FGUILoadingPanel>("LoadingScreen", ui, l =>
			{
				l.tipDisplayTime = 4f;
				l.simpleAnimation = true;
				l.wheelsInfo = new LoadingWheelsInfo[] { Data.New<LoadingWheelsInfo>(w => { w.wheelTransform = Obj("Wheel", l.transform).transform; w.rotSpeed = 180f; }) };
			});
			loading.tipsPanel = Control<dfPanel>("Tips", loading.transform, true);
			loading.tipTitle = Control<dfLabel>("TipTitle", loading.tipsPanel.transform, true);
			loading.tipText = Control<dfLabel>("TipText", loading.tipsPanel.transform, true);
			gui.generalLoadingScreen = loading;

			gui.logoScreen = Panel<FGUIBasePanel>("LogoScreen", ui);
			gui.logoScreen.GetComponent<dfPanel>().IsVisible = true;

			gui.loginPanel = LoginPanel(ui);

			FGUIFirstLoginPanel firstLogin = Panel<FGUIFirstLoginPanel>("FirstLoginPanel", ui);
			firstLogin.socialPlatformButton = Button("SocialPlatformButton", firstLogin.transform, firstLogin.gameObject, "SocialPlatformButton");
			firstLogin.socialPlatformlabel = Control<dfLabel>("Label", firstLogin.socialPlatformButton.transform, true);
			Button("OfflineButton", firstLogin.transform, firstLogin.gameObject, "OfflineMode");
			Button("LoginButton", firstLogin.transform, firstLogin.gameObject, "LoginButton");
			gui.firstLoginPanel = firstLogin;

			FGUIAccountPanel account = Panel<FGUIAccountPanel>("AccountPanel", ui);
			Transform a = account.transform;
			account.usernameDisplay = Control<dfLabel>("Username", a, true);
			account.lastSyncTimeDisplay = Control<dfLabel>("LastSync", a, true);
			account.acceptButton = Button("AcceptButton", a, account.gameObject, "AcceptButton");
			account.logoutButton = Button("LogoutButton", a, account.gameObject, "LogoutButton");
			account.changePasswordButton = Button("ChangePasswordButton", a, account.gameObject, "ChangePassword");
			account.bindAccountButton = Button("BindAccountButton", a, account.gameObject, "BindToSocial");
			account.redeemCodeButton = Button("RedeemCodeButton", a, account.gameObject, "RedeemCodeOpenPanel");
			account.restoreTransactionsButton = Button("RestoreTransactionsButton", a, account.gameObject, "RestorePurchases");
			account.socialInviteButton = Button("SocialInviteButton", a, account.gameObject, "FacebookInvite");
			gui.accountPanel = account;

			FGUIChangeOfPasswordWindow password = Panel<FGUIChangeOfPasswordWindow>("ChangeOfPasswordWindow", ui);
			Transform w = password.transform;
			password.titleLabel = Control<dfLabel>("Title", w, true);
			password.mainLabel = Control<dfLabel>("Text", w, true);
			password.oldPasswordPanel = Control<dfPanel>("OldPassword", w, true);
			password.oldPasswordField = Control<dfTextbox>("OldPasswordField", password.oldPasswordPanel.transform, true);
			password.newPasswordField = Control<dfTextbox>("NewPasswordField", w, true);
			password.newPasswordVerifyField = Control<dfTextbox>("NewPasswordVerifyField", w, true);
			Button("AcceptButton", w, password.gameObject, "AcceptButton");
			Button("CancelButton", w, password.gameObject, "CancelButton");

			gui.keyboardInfoPanel = Panel<FGUIBasePanel>("KeyboardInfoPanel", ui);
			gui.backgroundPanel = Panel<FGUIBasePanel>("BackgroundPanel", ui);
			gui.fGUIGeneralSettingsPanel = Panel<FGUIGeneralSettingsPanel>("GeneralSettingsPanel", ui);
			return gui;
		}

		static FGUILoginPanel LoginPanel(Transform ui)
		{
			FGUILoginPanel login = Panel<FGUILoginPanel>("LoginPanel", ui);
			Transform p = login.transform;
			GameObject go = login.gameObject;
			login.titleLabel = Control<dfLabel>("Title", p, true);
			login.mainField = Control<dfPanel>("MainField", p, true);
			login.bottom_buttons = Control<dfPanel>("BottomButtons", p, true);
			login.bottom_status = Control<dfPanel>("BottomStatus", p, true);
			login.bottom_status_label = Control<dfLabel>("StatusLabel", login.bottom_status.transform, true);
			login.onlineStatusDisplay = Control<dfLabel>("OnlineStatus", p, true);
			login.onlineOptions = Control<dfPanel>("OnlineOptions", p);
			login.offlineOptions = Control<dfPanel>("OfflineOptions", p);
			login.firstLoginOptions = Control<dfPanel>("FirstLoginOptions", p);
			login.accountsDropdown = Control<dfDropdown>("AccountsDropdown", login.mainField.transform, true);
			login.dropdownSprite = Control<dfSprite>("DropdownArrow", login.accountsDropdown.transform, true);
			login.username_textBox = Control<dfTextbox>("Username", login.onlineOptions.transform, true);
			login.password_textBox = Control<dfTextbox>("Password", login.onlineOptions.transform, true);
			login.rememberCheckbox = Control<dfCheckbox>("Remember", login.onlineOptions.transform, true);
			login.forgotButton = Button("ForgotButton", login.onlineOptions.transform, go, "ForgotButton");
			login.alreadyRegisteredButton = Button("AlreadyRegisteredButton", login.firstLoginOptions.transform, go, "AlreadyRegisteredButtonHandler");
			login.usernameFirstTime_textBox = Control<dfTextbox>("UsernameFirstTime", login.firstLoginOptions.transform, true);
			login.renameOfflineAccountButton = Button("RenameButton", login.offlineOptions.transform, go, "RenameButton");
			login.deleteOfflineAccountButton = Button("DeleteButton", login.offlineOptions.transform, go, "DeleteButton");
			login.loginButton = Button("LoginButton", login.bottom_buttons.transform, go, "LoginButton");
			login.cancelButton = Button("CancelButton", login.bottom_buttons.transform, go, "LoginCancel");
			login.createButton = Button("CreateButton", login.bottom_buttons.transform, go, "RegisterButton");
			return login;
		}
	}
}
