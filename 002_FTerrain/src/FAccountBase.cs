/*
 * Keeps one game account's identity, password hashes, device id and login state, and gives it a
 * typed key/value store whose writes are all wrapped as LorsaVex GameDatum objects and sent
 * through ClientMergeDatum. Reads go through GetDatum, which subclasses supply; the base returns
 * null, so every getter falls back to its default. Login runs CanLogin, then DoLogin, then
 * FinishSuccessfulLogin, then OnLoggedIn, then LoadGameData, then OnLoggedInWithDataLoaded, and
 * each stage reports to FAccountsManager.sharedManager. Setters raise the dirty flag, and the
 * login steps check it to decide when to save all accounts.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using LorsaVex;

/// <summary>
/// Base class data and logic for all account types.
/// </summary>
[Serializable]
public abstract class FAccountBase
{
	/// <summary>
	/// UserID prefix that IsFrozenFastRegisterAccount tests for; such an account that also has
	/// HasDefaultMail may not be set to DontRememberPassword.
	/// </summary>
	public const string FrozenFastRegisterHeaderID = "F";
	/// <summary>
	/// SetUserID and the DeviceID setter store this value in place of null or empty input, so their
	/// backing fields never hold null after an assignment.
	/// </summary>
	public const string EmptyID = "";

	public const string UnknownPlatformIdentifier = "";

	/// <summary>
	/// SetDirty raises this from most setters. OnLoggedIn and OnLoggedInWithDataLoaded read it
	/// through IsDirty to decide whether to call SaveAccounts. XmlSerializer skips it because it is
	/// protected.
	/// </summary>
	protected bool m_isDirty = false;
	/// <summary>
	/// Holds runtime state only. Login, OnLoggedIn and Logout set it, and XmlIgnore keeps it out of
	/// saved data.
	/// </summary>
	[XmlIgnore]
	public bool IsLoggedIn = false;

	public bool isTemporaryAccount = false;

	protected string m_UserID = string.Empty;
	protected string m_UserAlias = null;
	protected bool m_DontRememberPassword;

	/// <summary>
	/// These public fields are what XmlSerializer persists for password state. PasswordHash,
	/// UsesTemporaryPassword and HasStandardPassword are all derived from the pair.
	/// </summary>
	public string m_PasswordHash;
	public string m_TempPasswordHash;

	protected bool m_hasDefaultMail = false;
	
	/// <summary>
	/// Public backing fields that XmlSerializer saves; the matching properties carry XmlIgnore, so
	/// the state is stored only once. Setting these fields directly skips SetDirty.
	/// </summary>
	public bool m_HasPasswordStored = false;
	public bool m_HasTmpPasswordStored = false;
	public bool m_HasProgress = false;

	public bool m_LastLoginWasThroughSocialPlatform = false;

	protected string m_DeviceID = string.Empty;
	
	protected abstract bool Internal_HashEverLoggedInOnline { get; }

	/// <summary>
	/// Fixed-point scale for floats stored as Int data. 1.5 is stored as 150000, so five decimal
	/// places survive a round trip.
	/// </summary>
	public const long g_FloatPrecision = 100000L;
	
	public FAccountLink linkedAccount;

	public FAccountBase()
	{
		// Gives the link a back-reference to this account; isLinked then checks only whether the
		// link's Value is set.
		linkedAccount = new FAccountLink() { owner = this };
	}
	
	/// <summary>
	/// Selects the pool this account belongs to; the base reports Unknown.
	/// </summary>
	public virtual FAccountsManager.ConnStatus ConnectionType
	{
		get { return FAccountsManager.ConnStatus.Unknown; }
	}

	public FAccountPool Pool
	{
		// Looked up on each access, so the result follows any ConnectionType override.
		// RemoveFromPool and ToString depend on it.
		get { return FAccountsManager.sharedManager.GetAccountPool(ConnectionType); }
	}

	/// <summary>
	/// Whether this account has data changes.
	/// If so, it's data should be saved to disk.
	/// </summary>
	[XmlIgnore]
	public bool IsDirty
	{
		get { return m_isDirty; }
	}

	public void SetDirty()
	{
		m_isDirty = true;
	}

	public string UserID
	{
		get { return m_UserID; }
		set { SetUserID(value); }
	}

	public string UserAlias
	{
		// Falls back to UserID when no alias is set, and stores that fallback in m_UserAlias
		// without calling SetDirty. If UserID changes later, the old ID stays as the alias.
		get	{ return string.IsNullOrEmpty(m_UserAlias) ? (m_UserAlias = m_UserID) : m_UserAlias; }
		set { SetUserAlias(value); }
	}

	protected virtual void SetUserAlias(string alias)
	{
		m_UserAlias = alias;
		SetDirty();
	}

	[XmlIgnore]
	public bool DontRememberPassword
	{
		get { return m_DontRememberPassword; }
		set
		{
			// Only turning the flag on is checked. Turning it off is allowed, because an account
			// with a temporary password, or a frozen fast-register account with default mail,
			// needs its stored credential to log in again.
			if (value && (UsesTemporaryPassword || (IsFrozenFastRegisterAccount && HasDefaultMail)))
			{
				Debug.LogError(string.Format("Account: wanted DontRememberPassword: {0}, but account uses tmp pass: {1} is fast reg: {2} has default mail: {3}",
				                              value,
				                              UsesTemporaryPassword,
				                              IsFrozenFastRegisterAccount,
				                              HasDefaultMail));
				return;
			}

			// Marks the account dirty only on a real change, so reassigning the same value
			// triggers no save.
			bool setDirty = (m_DontRememberPassword != value);

			m_DontRememberPassword = value;
			
			if (setDirty)
			{
				SetDirty();
			}
		}
	}

	public string PasswordHash
	{
		// The standard hash wins. The temporary hash is used only while the standard one is null
		// or empty.
		get { return !string.IsNullOrEmpty(m_PasswordHash) ? m_PasswordHash : m_TempPasswordHash; }
	}
	public bool HasPassword
	{
		get { return !string.IsNullOrEmpty(this.PasswordHash); }
	}

	public bool UsesTemporaryPassword
	{
		// True only when there is no standard hash but a temporary hash exists; ForgetPassword and
		// DontRememberPassword refuse to act in that state.
		get { return (string.IsNullOrEmpty(m_PasswordHash) && !string.IsNullOrEmpty(m_TempPasswordHash)); }
	}

	public bool HasStandardPassword
	{
		get { return !string.IsNullOrEmpty(m_PasswordHash); }
	}

	public bool HasEverLoggedInOnline
	{
		get { return this.Internal_HashEverLoggedInOnline; }
	}

	/// <summary>
	/// The default gmail has been set (this might set when account has been downloaded from server)
	/// only the server knows desired sendgrid email.
	/// </summary>
	public bool HasDefaultMail
	{
		get { return m_hasDefaultMail; }
		set { 
		    bool setDirty = (m_hasDefaultMail != value);
		    m_hasDefaultMail = value;
		    if (setDirty)
		    {
		        SetDirty();
		    }
		}
	}

	/// <summary>
	/// The account was created by clicking fast register only.
	/// </summary>
	/// <value><c>true</c> if this is frozen fast register account; otherwise, <c>false</c>.</value>
	public bool IsFrozenFastRegisterAccount
	{
		// "F0042" counts as frozen fast-register; an empty or null UserID does not.
		get { return (!string.IsNullOrEmpty(UserID) && UserID.StartsWith(FrozenFastRegisterHeaderID)); }
	}

	/*********************/
	/* Saved preferences */
	/*********************/
	/// <summary>
	/// If true, this.password should be written to the password cache file.
	/// </summary>
	[XmlIgnore]
	public bool HasPasswordStored
	{
		get { return m_HasPasswordStored; }
		set
		{
			bool setDirty = (m_HasPasswordStored != value);

			m_HasPasswordStored = value;

			if (setDirty)
				SetDirty();
		}
	}

	[XmlIgnore]
	public bool HasTmpPasswordStored
	{
		get { return m_HasTmpPasswordStored; }
		set
		{
			bool setDirty = (m_HasTmpPasswordStored != value);
			
			m_HasTmpPasswordStored = value;
			
			if (setDirty)
				SetDirty();
		}
	}

	public bool HasProgress
	{
		get { return m_HasProgress; }
	}

	public virtual string DeviceID
	{
		get { return m_DeviceID; }
		set
		{
			// Null is turned into EmptyID here, so the branch below copies only a real value.
			// SetDirty runs on every assignment, even when the value is unchanged.
			if (string.IsNullOrEmpty(value))
				value = EmptyID;

			if (value != null && value != EmptyID)
			{
				m_DeviceID = string.Copy(value);
			}
			else
			{
				m_DeviceID = EmptyID;
			}
			SetDirty();
		}
	}

	protected static bool IsValidDeviceID(string deviceId)
	{
		// Returns false for a null or empty id; UniqueNetworkID and FinishSuccessfulLogin use it
		// to decide when to generate a new id.
		return !string.IsNullOrEmpty(deviceId) && deviceId != string.Empty;
	}
	public void GenerateDeviceID()
	{
		// Builds the id as the hex of the current UTC time's binary form. Assigning through the
		// DeviceID property marks the account dirty.
		this.DeviceID = DateTime.UtcNow.ToBinary().ToString("X");
		Debug.Log(string.Format("Account '{0}' <b>Generating DeviceID</b>: '{1}'", this.UserAlias, this.DeviceID));
	}

	public string UniqueNetworkID
	{
		get
		{
			// Reading this property can generate and store a DeviceID and mark the account dirty.
			// For UserID "abc" and DeviceID "1A2B" it returns "abc;1A2B".
			if (!IsValidDeviceID(this.DeviceID))
				this.GenerateDeviceID();

			return string.Format("{0};{1}", this.UserID, this.DeviceID);
		}
	}

	public static string UserIDFromUniqueNetworkID(string uniqueNetworkID)
	{
		// Returns the text before the first ';'. "abc;1A2B" gives "abc", and an input with no ';'
		// comes back whole.
		string[] comp = uniqueNetworkID.Split(new char[] { ';' });
		if (comp == null || comp.Length < 1)
			return string.Empty;

		return comp[0];
	}

	public static string DeviceIDFromUniqueNetworkID(string uniqueNetworkID)
	{
		// Returns only the second ';'-separated part: "abc;1A2B" gives "1A2B", and "abc" gives an
		// empty string.
		string[] comp = uniqueNetworkID.Split(new char[] { ';' });
		if (comp == null || comp.Length < 2)
			return string.Empty;

		return comp[1];
	}

	[XmlIgnore]
	public bool LastLoginWasThroughSocialPlatform
	{
		get { return m_LastLoginWasThroughSocialPlatform; }
		set
		{
			bool setDirty = (m_LastLoginWasThroughSocialPlatform != value);

			m_LastLoginWasThroughSocialPlatform = value;

			if (setDirty)
				SetDirty();
		}
	}

    public bool isLinked
    {
        get
        {
            return linkedAccount != null && linkedAccount.Value != null;
        }
    }

    public bool IsDefaultAccount
	{
		// Compares the whole UserID with "default" by CompareTo; a null or empty ID is never the
		// default account.
		get { return !string.IsNullOrEmpty(UserID) && 0 == UserID.CompareTo("default"); }
	}

    public override string ToString()
    {
        // Builds the string from all of the computed properties, so calling it can generate a
        // DeviceID through UniqueNetworkID and also looks up the Pool.
        return string.Format("[FAccountBase: ConnectionType={0}, Pool={1}, IsDirty={2}, UserID={3}, UserAlias={4}, DontRememberPassword={5}, PasswordHash={6}, HasPassword={7}, UsesTemporaryPassword={8}, HasStandardPassword={9}, HasEverLoggedInOnline={10}, HasDefaultMail={11}, IsFrozenFastRegisterAccount={12}, HasPasswordStored={13}, HasTmpPasswordStored={14}, HasProgress={15}, DeviceID={16}, UniqueNetworkID={17}, LastLoginWasThroughSocialPlatform={18}, isLinked={19}, IsDefaultAccount={20}, CanLogin={21}, IsLoggingIn={22}, CanGet={23}, CanSet={24}]", ConnectionType, Pool, IsDirty, UserID, UserAlias, DontRememberPassword, PasswordHash, HasPassword, UsesTemporaryPassword, HasStandardPassword, HasEverLoggedInOnline, HasDefaultMail, IsFrozenFastRegisterAccount, HasPasswordStored, HasTmpPasswordStored, HasProgress, DeviceID, UniqueNetworkID, LastLoginWasThroughSocialPlatform, isLinked, IsDefaultAccount, CanLogin, IsLoggingIn, CanGet, CanSet);
    }

    protected virtual void SetUserID(string uid)
	{
		// Null and empty both become EmptyID. Anything else is stored as a copy, and SetDirty runs
		// either way.
		if (string.IsNullOrEmpty(uid))
			uid = EmptyID;

		if (uid != null && uid != EmptyID)
		{
			m_UserID = string.Copy(uid);
		}
		else
		{
			m_UserID = EmptyID;
		}
		SetDirty();
	}
	public virtual void SetPassword(string password, bool isPlainText, bool isTemporaryPassword)
	{
		bool isEmpty = string.IsNullOrEmpty(password);
		
		// Plain text is hashed with LorsaVexSecurity before storage; an empty password is never
		// hashed and is stored as given.
		if (isPlainText && !isEmpty)
		{
			password = LorsaVexSecurity.PasswordHash(password);
		}
		
		// A temporary password changes only the temporary hash. A standard one replaces the
		// standard hash and clears the temporary one, so SetPassword(null, false, false) leaves
		// the account with no password at all.
		if (isTemporaryPassword)
		{
			m_TempPasswordHash = password;
		}
		else
		{
			m_PasswordHash = password;
			m_TempPasswordHash = null;
		}
		SetDirty();
	}

	/// <summary>
	/// Forgets password; this means reverting back to fast login with ramdom password (device id)
	/// </summary>
	public void ForgetPassword()
	{
		// This branch runs only when UsesTemporaryPassword is false, so the call clears the
		// standard hash and the temporary hash together.
		if (!UsesTemporaryPassword)
			SetPassword(null, false, UsesTemporaryPassword);
		else
		{
			Debug.LogWarning(string.Format("Cannot forget password of account '{0}' because it's password is temporary.", UserAlias));
		}
	}

	/// <summary>
	/// Removes this account from that pool.
	/// </summary>
	public virtual bool RemoveFromPool()
	{
		// Removes the account from the pool chosen by the current ConnectionType.
		return Pool.RemoveAccount(this);
	}

	public virtual bool CanLogin
	{
		// By default the account can log in as soon as either hash is set; subclasses may add
		// further conditions.
		get { return HasPassword; }
	}

	/// <summary>
	/// Set just before DoLogin and cleared in its callback, so it blocks overlapping Login calls.
	/// </summary>
	private bool isLoggingIn;
	public bool IsLoggingIn { get { return isLoggingIn; } }

	public void Login(Action<Error> callback)
	{
		// Passing no signature means a successful login leaves LastLoginWasThroughSocialPlatform
		// unchanged.
		this.Login(null, callback);
	}

	/// <summary>
	/// Kept from the last successful login so that OnLoggedInWithDataLoaded can store the platform
	/// player id once data has loaded.
	/// </summary>
	private LorsaVex.IDSignature lastSuccessFullLoginIDSig;

	public void Login(LorsaVex.IDSignature idSig, Action<Error> callback)
	{
		Debug.Log(string.Format("<b>Login</b> '{0}' isLoggingIn: {1} CanLogin: {2} AccType: {3}", UserAlias, isLoggingIn, CanLogin, ConnectionType));

        // A second Login while one is still running returns at once, and its callback is never
        // invoked.
        if (isLoggingIn)
        {
            return;
        }

        // Logging in again first logs out, so DoLogout and the manager's logout notice run before
        // the new attempt.
        if (IsLoggedIn)
            Logout();

		if (!IsLoggedIn)
        {
			// Fails at once with LoginDataRequired when CanLogin is false, for example when no
			// password hash is set in the base class.
			if (!CanLogin)
            {
				if(callback != null)
					callback(Error.LoginDataRequired);
				return;
			}

			// Starts the active social platform's own login when the last login came through it;
			// the account login goes on without waiting for it.
			if (LastLoginWasThroughSocialPlatform && FSocialPlatform.ActiveSocialPlatform && !FSocialPlatform.ActiveSocialPlatform.IsLoggedIn)
			{
				FSocialPlatform.ActiveSocialPlatform.Login();
			}
			
			// The flag is raised before DoLogin because DoLogin may call back synchronously, as
			// the base version does; the callback then clears it.
			isLoggingIn = true;

			FAccountsManager.sharedManager.Internal_OnAccountStartsLoggingIn(this);

			DoLogin((err) =>
			        {
			isLoggingIn = false;
				// Only OperationSuccess counts as logged in; any other error goes down the failure
				// path.
				IsLoggedIn = (err == Error.OperationSuccess);
				if (IsLoggedIn)
				{
					// On success the caller's callback is not invoked here. It is passed on and
					// called only after game data has loaded in OnLoggedIn.
					FinishSuccessfulLogin(idSig, callback);
				} else
				{
					OnLoginFailed(err);
				
					if (callback != null)
					{
						callback(err);
					}
				}
			});
		}
        else
        {
            Debug.LogError("IsLoggedIn = true");
        }
	}

	private void FinishSuccessfulLogin(LorsaVex.IDSignature idSig, Action<Error> callback)
	{
		// A missing DeviceID is taken to mean the first login from this device, and one is
		// generated, which marks the account dirty.
		if (!IsValidDeviceID(this.DeviceID))
		{
			Debug.Log(string.Format("Account '{0}' <b>First Login From This Device</b>", this.UserAlias));
			this.GenerateDeviceID();
		}
		
		this.lastSuccessFullLoginIDSig = idSig;
		
		// A login with a signature marks the account as social-platform based. Without one, the
		// earlier flag value stays.
		if (idSig != null)
		{
			this.LastLoginWasThroughSocialPlatform = true;
		}
		
		OnLoggedIn(callback);
	}

	/// <summary>
	/// The base implementation succeeds synchronously; subclasses replace it with their real
	/// authentication.
	/// </summary>
	protected virtual void DoLogin(Action<Error> callback)
	{
		if (callback != null)
			callback(Error.OperationSuccess);
	}

	/// <summary>
	/// Saves first if the account is dirty, then loads game data. On success the order is
	/// OnLoggedInWithDataLoaded, then the manager's logged-in notice, then the callback, then the
	/// manager's data-loaded notice from LoadGameData. On failure it clears IsLoggedIn, runs
	/// OnLoginFailed, and calls the callback with the error.
	/// </summary>
	internal virtual void OnLoggedIn(Action<Error> callback)
	{
		// persist created account details immediately
		if (IsDirty)
			FAccountsManager.sharedManager.SaveAccounts(false);
		
		//@NOTE: we don't have to wait for these callbacks
		LoadGameData((err) =>
		{
			if (err == Error.OperationSuccess)
			{
				OnLoggedInWithDataLoaded();
				
				FAccountsManager.sharedManager.Internal_OnAccountLoggedIn(this);
			}
			else
			{
				IsLoggedIn = false;
				OnLoginFailed(err);
			}
			
			if (callback != null)
			{
				callback(err);
			}
		});
	}
	
	private void OnLoginFailed(Error err)
	{
		Debug.Log(string.Format("Account '{0}' <b>Failed Login</b>", this.UserAlias));
		
		// An authentication failure drops the standard password, so CanLogin may become false
		// until a new one is set; temporary passwords are left alone.
		if (err == Error.AuthenticationFailed)
		{
			ForgetPassword();
		}
		
		// The subclass hook runs before the manager is told about the failure.
		Internal_OnLoginFailed(err);
		FAccountsManager.sharedManager.Internal_OnAccountFailedLogin(this);
	}
	
	protected virtual void Internal_OnLoginFailed(Error err)
	{
		
	}
	
	void OnLoggedInWithDataLoaded()
	{
		Debug.Log(string.Format("Account '{0}' <b>Logged In {1}</b>", this.UserAlias, this.ConnectionType));

        Internal_OnLoggedInWithDataLoaded();
		
		// Stores the platform player id under the platform's name in GlobalPrivate scope. This
		// happens only after data has loaded, so the write goes into the loaded store.
		if (LastLoginWasThroughSocialPlatform && lastSuccessFullLoginIDSig != null)
		{
			SetString(lastSuccessFullLoginIDSig.PlatformName, lastSuccessFullLoginIDSig.PlatformPlayerID, GameDatumScope.GlobalPrivate);
		}

		// Writes in this step, such as the device info and the platform id, go through
		// ClientMergeDatum and can mark the account dirty, so the accounts are saved again.
		if (IsDirty)
			FAccountsManager.sharedManager.SaveAccounts(false);
	}
	
	protected virtual void Internal_OnLoggedInWithDataLoaded()
	{
		// Overrides that do not call the base version skip recording the device model.
		SaveDeviceInfo();
	}

	public static string GetDeviceModel()
	{
		return SystemInfo.deviceModel;
	}
	
	public static string GetGPUModel()
	{
		return SystemInfo.graphicsDeviceName;
	}

#region Device Info
	/// <summary>
	/// Keys of an indexed list of devices: a counter of used slots, plus one model string and one
	/// GPU name per slot.
	/// </summary>
	const string kUDevInfCounter = "udevinfo.devs";
	const string kUDevInfDeviceModel = "udevinfo.devModl";
	const string kUDevInfGfxDeviceName = "udevinfo.gfxDevName";
	
	/// <summary>
	/// Looks up the current model in slots 0 to count-1 and returns its index without writing
	/// anything when found. Otherwise it reuses the first empty slot, or appends one at the end.
	/// With count 2 and slots "A" and "B", model "C" goes to slot 2 and the counter becomes 3.
	/// </summary>
	private int SaveDeviceInfo()
	{
		var deviceModel = FAccountBase.GetDeviceModel();
		var count = this.GetCounter(kUDevInfCounter);
		
		var deviceIndex = this.IndexOfKeyWithValue(kUDevInfDeviceModel, deviceModel, count);
		Debug.Log("Index of <b>" + kUDevInfDeviceModel + "</b> <b>" + deviceModel + "</b>: " + deviceIndex + " count: " + count);
		
		if (deviceIndex < 0)
		{
			// Passing null matches a slot whose model is null or empty, so a freed slot is filled
			// again before the list grows.
			deviceIndex = this.IndexOfKeyWithValue(kUDevInfDeviceModel, null, count);
			Debug.Log("Index of <b>" + kUDevInfDeviceModel + "</b> <b>null</b>: " + deviceIndex);

			if (deviceIndex < 0)
			{
				deviceIndex = count;
				count++;
			}

			Debug.Log("Setting <b>" + kUDevInfDeviceModel + "</b> at index: " + deviceIndex);
			
			this.SetStringAtIndex(deviceIndex, kUDevInfDeviceModel, deviceModel, LorsaVex.GameDatumScope.Game);
			this.SetStringAtIndex(deviceIndex, kUDevInfGfxDeviceName, FAccountBase.GetGPUModel(), LorsaVex.GameDatumScope.Game);
			
			// The IfBigger merge condition is passed with the new count, so the counter is meant
			// only to grow when merged.
			this.SetCounter(kUDevInfCounter, count, LorsaVex.GameDatumMergeCondition.IfBigger, LorsaVex.GameDatumScope.Game);
		}
		
		return deviceIndex;
	}

	public int IndexOfCurrentDeviceModel()
	{
		// Not a pure query: it can write the current device into the list and mark the account
		// dirty.
		return this.SaveDeviceInfo();
	}
#endregion

	/// <summary>
	/// Account-Specific Event
	/// </summary>
	/// <param name="callback">Callback.</param>
	public void LoadGameData(Action<Error> callback)
	{
		// The caller's callback runs before the manager's data-loaded notice, and the notice is
		// sent only on success.
		Internal_LoadGameData((err) =>
		                      {
			if (callback != null)
			{
				callback(err);
			}
			
			if (err == Error.OperationSuccess)
			{
				FAccountsManager.sharedManager.Internal_OnAccountDataLoaded(this);
			}
		});
	}

	/// <summary>
	/// Initial loading is done; do other stuff; e.g. saving server-stored Improvements
	/// </summary>
	internal virtual void Internal_LoadGameData(Action<Error> callback)
	{
		// The base version has nothing to load and reports success synchronously.
		if (callback != null)
			callback(Error.OperationSuccess);
	}

	public void Logout()
	{
		// Does nothing unless the account is logged in. DoLogout runs before IsLoggedIn is cleared
		// and before the manager is told.
		if (IsLoggedIn)
		{
			Debug.Log(string.Format("<b>Logout</b> account '{0}'", UserAlias));

			DoLogout();

			IsLoggedIn = false;
			FAccountsManager.sharedManager.Internal_OnAccountLoggedOut(this);
		}
	}
	public abstract void SaveGameData (bool onBeforeQuit = false);
	public abstract void ClearGameData ();

    protected abstract void DoLogout();
	public abstract void LinkToSocialPlatform(string currentPasswordInPlainText, LorsaVex.IDSignature idSig, Action<LorsaVex.Error> callback);

	public abstract bool CanGet { get; }
	public abstract bool CanSet { get; }

	public abstract bool HasKey(string key, GDBValueType type, int scope = -1);

	/// <summary>
	/// The base version has no store, so every getter below returns its default value.
	/// </summary>
	public virtual GameDatum GetDatum(string key, GDBValueType type, int scope = -1, int keyId = -1)
	{
		return null;
	}
	#region COUNTERS
	public int GetCounter(string key, int scope = -1)
	{
		// Counters live under a key built by GameDatum.MakeCounterKey and read as 0 when absent.
		return GetInt(LorsaVex.GameDatum.MakeCounterKey(key), 0, scope);
	}
	
	public void SetCounter(string key, int count, LorsaVex.GameDatumMergeCondition mergeCondition, LorsaVex.GameDatumScope scope = LorsaVex.GameDatumScope.Game)
	{
		// Counters are written with GDBSetMode.Overwrite; the merge condition is chosen by the
		// caller.
		SetInt(GameDatum.MakeCounterKey(key), count, mergeCondition, GDBSetMode.Overwrite, scope);
	}
	
	public int IndexOfKeyWithValue(string key, int value, int maxCount, int scope = -1)
	{
		// Compares against the decimal string form of the int, since indexed values are read back
		// as strings.
		var keyval = value.ToString();
		return IndexOfKeyWithValue(key, keyval, maxCount, scope);
	}
	
	public int IndexOfKeyWithValue(string key, string value, int maxCount, int scope = -1)
	{
		var index = -1;
		{
			string keyVal;
			// Checks only indexes below maxCount, so a maxCount of zero or less returns -1 without
			// reading anything.
			for (int i = 0; i < maxCount; ++i)
			{
				keyVal = GetString(LorsaVex.GameDatum.MakeIndexedKey(key, i), null, scope);
				// Null and empty count as equal to each other; anything else needs an exact,
				// case-sensitive match. The first matching index wins.
				if ((string.IsNullOrEmpty(value) && string.IsNullOrEmpty(keyVal)) || string.Equals(value, keyVal))
				{
					index = i;
					break;
				}
			}
		}
		
		return index;
	}
	#endregion

	#region INDEXED GENERIC VALUES
	public int GetIntAtIndex(string key, int index, int defaultValue, int scope = -1)
	{
		return GetInt(GameDatum.MakeIndexedKey(key, index), defaultValue, scope);
	}
	
	public string GetStringAtIndex(string key, int index, string defaultValue, int scope = -1)
	{
		return GetString(LorsaVex.GameDatum.MakeIndexedKey(key, index), defaultValue, scope);
	}
	
	public void SetIntAtIndex(int index, string key, int value, LorsaVex.GameDatumMergeCondition mergeCondition, LorsaVex.GDBSetMode setMode = LorsaVex.GDBSetMode.Overwrite, LorsaVex.GameDatumScope scope = LorsaVex.GameDatumScope.Game)
	{
		string keyVal = value.ToString();
		SetValueAtIndex(index, key, keyVal, GDBValueType.Int, mergeCondition, setMode, scope);
	}
	
	public void SetStringAtIndex(int index, string key, string value, LorsaVex.GameDatumScope scope = LorsaVex.GameDatumScope.Game)
	{
		SetValueAtIndex(index, key, value, GDBValueType.String, GameDatumMergeCondition.Always, GDBSetMode.Overwrite, scope);
	}
	
	public void SetValueAtIndex(int index, string key, string value, GDBValueType valueType, LorsaVex.GameDatumMergeCondition mergeCondition, LorsaVex.GDBSetMode setMode = LorsaVex.GDBSetMode.Overwrite, LorsaVex.GameDatumScope scope = LorsaVex.GameDatumScope.Game)
	{
		SetValue(LorsaVex.GameDatum.MakeIndexedKey(key, index), value, valueType, mergeCondition, setMode, scope);
	}
	
	/// <summary>
	/// Same find, reuse or append steps as SaveDeviceInfo, but for a single indexed key and
	/// counter; it returns the slot that holds wantedValue.
	/// </summary>
	int AppendStringIfNonExistent(string counter, string indexedKey, string wantedValue)
	{
		var modelCount = this.GetCounter(counter);
		var deviceIndex = this.IndexOfKeyWithValue(indexedKey, wantedValue, modelCount);
		
		if (deviceIndex < 0)
		{
			deviceIndex = this.IndexOfKeyWithValue(indexedKey, null, modelCount);
			if (deviceIndex < 0)
			{
				deviceIndex = modelCount;
				modelCount++;
			}
			
			this.SetStringAtIndex(deviceIndex, indexedKey, wantedValue , GameDatumScope.Game);
			this.SetCounter(counter, modelCount, LorsaVex.GameDatumMergeCondition.IfBigger, LorsaVex.GameDatumScope.Game);
		}
		
		return deviceIndex;
	}
	#endregion

	#region GETTERS
	public bool GetBool(string key, bool defaultValue, int scope = -1)
	{
		var returnVal = defaultValue;
		LorsaVex.GameDatum datum = GetDatum(key, GDBValueType.Int, scope);
		if (datum != null)
		{
			try {
				// Reads the value as Int data; any value above zero is true, so 0 and negative
				// numbers give false.
				returnVal = (System.Convert.ToInt32(datum.value) > 0);
			} catch (System.Exception exc) {
				Debug.LogException(exc);
			}
		}
		
		return returnVal;
	}
	public int GetInt(string key, int defaultValue, int scope = -1)
	{
		int returnVal = defaultValue;
		LorsaVex.GameDatum datum = GetDatum(key, GDBValueType.Int, scope);
		if (datum != null)
		{
			try {
				// A value that cannot be converted is logged and the default is returned instead
				// of throwing.
				returnVal = System.Convert.ToInt32(datum.value);
			} catch (System.Exception exc) {
				Debug.LogException(exc);
			}
		}
		return returnVal;
	}
	
	public float GetFloat(string key, float defaultValue, int scope = -1)
	{
		float returnVal = defaultValue;
		LorsaVex.GameDatum datum = GetDatum(key, GDBValueType.Int, scope);
		if (datum != null)
		{
			try
			{
				// Reverses SetFloat: a stored "123457" reads as 1.23457. It converts through
				// Int64, so values above the Int32 range still load.
				returnVal = (float)(System.Convert.ToInt64(datum.value) / (double)FAccountBase.g_FloatPrecision);
			}
			catch (System.Exception exc)
			{
				Debug.LogException(exc);
			}
		}
		
		return returnVal;
	}
	
	public string GetString(string key, string defaultValue = null, int scope = -1)
	{
		LorsaVex.GameDatum datum = GetDatum(key, GDBValueType.String, scope);
		// Returns the stored text as it is; no conversion takes place.
		return datum == null ? defaultValue : datum.value;
	}
	
	public long GetStat(string key, long defaultValue, int scope = -1)
	{
		long returnVal = defaultValue;
		LorsaVex.GameDatum datum = GetDatum(key, GDBValueType.Int, scope);
		if (datum != null)
		{
			try {
				// Reads the full 64-bit value; GetScore below does the same for score keys.
				returnVal = System.Convert.ToInt64(datum.value);
			} catch (System.Exception exc) {
				Debug.LogException(exc);
			}
		}
		return returnVal;
	}

	public long GetScore(string scoreId, long defaultValue, int scope = -1)
	{
		long returnVal = defaultValue;
		LorsaVex.GameDatum datum = GetDatum(scoreId, GDBValueType.Int, scope);
		if (datum != null)
		{
			try {
				returnVal = System.Convert.ToInt64(datum.value);
			} catch (System.Exception exc) {
				Debug.LogException(exc);
			}
		}
		return returnVal;
	}
	
	public string GetAchievementStatus(string key, string defaultValue, int scope = -1)
	{
		// Achievement status is read as a plain string datum under the given key.
		return GetString(key, defaultValue, scope);
	}
	#endregion //GETTERS

	#region SETTERS
	public void SetFloat(string key, double vl, LorsaVex.GameDatumMergeCondition mergeCondition, LorsaVex.GDBSetMode setMode = LorsaVex.GDBSetMode.Overwrite, LorsaVex.GameDatumScope scope = LorsaVex.GameDatumScope.Game)
	{
		// Scales and rounds to the nearest long, with halves going to the even number: 1.234567
		// becomes 123456.7, which rounds to 123457 and is sent as Int data.
		var valueFixed = (long)System.Math.Round(vl * FAccountBase.g_FloatPrecision);
		var valueFixedAsStr = valueFixed.ToString();
		
		SetValue(key, valueFixedAsStr, GDBValueType.Int, mergeCondition, setMode, scope);
	}
	
	public void SetInt(string key, int vl, LorsaVex.GameDatumMergeCondition mergeCondition, LorsaVex.GDBSetMode setMode = LorsaVex.GDBSetMode.Overwrite, LorsaVex.GameDatumScope scope = LorsaVex.GameDatumScope.Game)
	{
		string valueStr = vl.ToString();
		SetValue(key, valueStr, GDBValueType.Int, mergeCondition, setMode, scope);
	}
	
	public void SetBool(string key, bool vl, LorsaVex.GameDatumMergeCondition mergeCondition, LorsaVex.GDBSetMode setMode = LorsaVex.GDBSetMode.Overwrite, LorsaVex.GameDatumScope scope = LorsaVex.GameDatumScope.Game)
	{
		// Booleans are stored as the Int values 1 and 0, which GetBool reads back through its
		// above-zero test.
		string valueStr = (vl ? 1 : 0).ToString();
		SetValue(key, valueStr, GDBValueType.Int, mergeCondition, setMode, scope);
	}
	
	public void SetString(string key, string vl, LorsaVex.GameDatumScope scope = LorsaVex.GameDatumScope.Game)
	{
		// Strings merge with the Always condition and Overwrite mode; the caller picks only the
		// scope.
		SetValue(key, vl, GDBValueType.String, LorsaVex.GameDatumMergeCondition.Always, LorsaVex.GDBSetMode.Overwrite, scope);
	}
	
	protected void SetValue(string key, string vl, GDBValueType valueType, LorsaVex.GameDatumMergeCondition mergeCondition, LorsaVex.GDBSetMode setMode = LorsaVex.GDBSetMode.Overwrite, LorsaVex.GameDatumScope scope = LorsaVex.GameDatumScope.Game)
	{
		// Every generic setter ends here as a Pref-type datum; stats, scores and achievements
		// build their own key types instead.
		var datum = new LorsaVex.GameDatum(key, vl, GDBKeyType.Pref, valueType, setMode, mergeCondition, scope);
		ClientMergeDatum(datum, null);
	}
	
	public void SetStatDouble(string key, double stat, GameDatumMergeCondition mergeCondition, LorsaVex.GDBSetMode setMode = LorsaVex.GDBSetMode.Overwrite)
	{
		// Uses the same fixed-point scaling as SetFloat, but stores the result as a Stat in Game
		// scope.
		var vl = (long)System.Math.Round(stat * FAccountBase.g_FloatPrecision);
		SetStat(key, vl, mergeCondition, setMode, GameDatumScope.Game);
	}
	
	public void SetStat(string key, long stat, LorsaVex.GameDatumMergeCondition mergeCondition, LorsaVex.GDBSetMode setMode = LorsaVex.GDBSetMode.Overwrite, LorsaVex.GameDatumScope scope = LorsaVex.GameDatumScope.Game)
	{
		// Marked with key type Stat, unlike SetInt, so it is kept apart from preferences under the
		// same key.
		var datum = new GameDatum(key, stat.ToString(), GDBKeyType.Stat, GDBValueType.Int, setMode, mergeCondition, scope);
		ClientMergeDatum(datum, null);
	}
	
	public void SubmitScore(string scoreId, long score, LorsaVex.GDBSetMode setMode, LorsaVex.GameDatumMergeCondition mergeCondition, LorsaVex.GameDatumScope scope = LorsaVex.GameDatumScope.Game)
	{
		// Sent as a Score-type datum. The caller chooses both the set mode and the merge
		// condition.
		var datum = new GameDatum(scoreId, score.ToString(), GDBKeyType.Score, GDBValueType.Int, setMode, mergeCondition, scope);
		ClientMergeDatum(datum, null);
	}
	
	public void SubmitAchievement(string achievementKey, string achievementStatus, LorsaVex.GameDatumScope scope = LorsaVex.GameDatumScope.Game)
	{
		// Uses the AchievementDatum type with the Always condition and Overwrite mode, so the
		// newest status replaces the old one.
		var datum = new AchievementDatum(achievementKey, achievementStatus, GDBKeyType.Achievement, GDBValueType.String, LorsaVex.GDBSetMode.Overwrite, LorsaVex.GameDatumMergeCondition.Always, scope);
		ClientMergeDatum(datum, null);
	}
	#endregion //SETTERS

	public void BuyItemIOS(string fnsProductId, string productIdentifier, string receipt, Action<Error, GameDatumMergeResult> callback = null)
	{
		// A purchase is recorded as the value "1" under the product id in GlobalPrivate scope,
		// along with the receipt; the result comes back through callback.
		var datum = new IOSInAppDatum(fnsProductId, "1", productIdentifier, receipt, GDBKeyType.Pref, GDBValueType.Int, LorsaVex.GDBSetMode.Overwrite, LorsaVex.GameDatumMergeCondition.Always, GameDatumScope.GlobalPrivate);
		ClientMergeDatum(datum, callback);
	}
	
	public void BuyItemOSX(string fnsProductId, string productIdentifier, string receipt, Action<Error, GameDatumMergeResult> callback = null)
	{
		var datum = new OSXInAppDatum(fnsProductId, "1", productIdentifier, receipt, GDBKeyType.Pref, GDBValueType.Int, LorsaVex.GDBSetMode.Overwrite, LorsaVex.GameDatumMergeCondition.Always, GameDatumScope.GlobalPrivate);
		ClientMergeDatum(datum, callback);
	}
	
	public void BuyItemAndroid(string fnsProductId, string productIdentifier, string receipt, string signature, Action<Error, GameDatumMergeResult> callback = null)
	{
		var datum = new AndroidInAppDatum(fnsProductId, "1", productIdentifier, receipt, signature, GDBKeyType.Pref, GDBValueType.Int, LorsaVex.GDBSetMode.Overwrite, LorsaVex.GameDatumMergeCondition.Always, GameDatumScope.GlobalPrivate);
		ClientMergeDatum(datum, callback);
	}
	
	public virtual void ClientMergeDatum(LorsaVex.GameDatum datum, Action<Error, GameDatumMergeResult> callback)
	{
		var error = Error.OperationFailed;
		// A write is accepted only when CanSet is true and the key is not empty; accepting it sets
		// HasProgress and marks the account dirty, but nothing is stored here.
		if (CanSet && !string.IsNullOrEmpty(datum.key))
		{
			m_HasProgress = true;
			SetDirty();
			error = Error.OperationSuccess;
		}
		else
		{
			Debug.LogError(string.Format("CanSet == {0}, IsLoggedIn == {1}, Key is empty == {2} on account '{3}'", CanSet, IsLoggedIn, string.IsNullOrEmpty(datum.key), UserAlias));
		}
		
		if (callback != null)
		{
			// The base version reports DidNothing as the merge result even when the write is
			// accepted.
			callback(error, GameDatumMergeResult.DidNothing);
		}
	}
	
	public virtual GameDatumMergeResult ServerMergeDatum(GameDatum serverDatum)
	{
		// Any datum arriving from the server counts as progress, even though the base version
		// merges nothing.
		m_HasProgress = true;
		return GameDatumMergeResult.DidNothing;
	}
	
	/// <summary>
	/// Base implementation doesn't support getting the rankings; other implementations might decide to return the local values, or nothing.
	/// </summary>
	public virtual void GetRanking(string key, string value, FDTTimeScope timeScope, Action<string, System.Collections.Generic.List<Ranking>> callback, int range = 5, LDBSortMode sortMode = LDBSortMode.LargerToSmaller)
	{
		// With no callback nothing happens. An empty key or value gives (null, null); otherwise
		// the callback receives the key and an empty list.
		if (callback != null)
		{
			if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value))
			{
				callback(null, null);
				return;
			}
			callback(key, new List<Ranking>());
		}
	}
}
