using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using LorsaVex;


/// <summary>
/// Cloud connection class
/// </summary>
public class LorsaVexConnection
{
	/// <summary>
	/// Pointer to the game name
	/// </summary>
	public string							GameName;

	// Connection and session details
	string									Cookie;
	string									AuthToken;
	string									GlobalPubToken;
	string									GlobalPvtToken;
	string									UrlGameDB;
	string									UrlPubUDB;
	string									UrlPvtUDB;
	bool									isConnected;

	// This cache maps UIDs to user data locations
	private	static	Dictionary<string, string>	uid2loc;
	/// <summary>
	/// Age is measured from the last full flush, not per entry.
	/// </summary>
	private	static	DateTime					utcUid2LocCacheBirthDate;		// Cache will expire after 1 hour

	// This cache maps a gd key to a URI (added with RAM in mind)
	private	static	Dictionary<string, string>	key2host;						// K-> host URI
	private	static	DateTime					utcKey2HostCacheBirthDate;		// The cache will be flushed after 30 mins

	// Metering
	private	static	long						s_lBytesSent = 0;
	private	static	long						s_lBytesReceived = 0;
	private	static long							s_lRequestCount = 0;
	private static	DateTime					s_dtNetIOStart;

	// SSL fix: plain http is kept when the settings say so (the local server stand-in)
	private static	bool						m_DisableSSL { get { return LorsaVexConnectionSettings.currentSettings.m_disableSSL; } }

	enum ParseRequestResult {
		Continue,					// Everything is fine! Continue processing the connection result
		Abort,						// Failure and not retry-able, abort connection processing
		Retry,						// Failure but retry-able, retry connection and do not process
	};

	/// <summary>
	/// Ctor and some stuff in it
	/// </summary>
	private LorsaVexConnection()
	{
		Cookie						= null;
		AuthToken					= null;
		GlobalPubToken				= null;
		GlobalPvtToken				= null;
		UrlGameDB					= null;
		UrlPubUDB					= null;
		UrlPvtUDB					= null;
		GameName					= null;
		isConnected					= false;
	}

	/// <summary>
	/// The actual ctor we can (and should) use
	/// </summary>
	/// <param name='gamename'>
	/// The name of the game to identify it at the cloud server
	/// </param>
	public LorsaVexConnection(string gamename) : this()
	{
		this.GameName	= gamename;
	}

	/// <summary>
	/// The static caches and their clocks start when the type is first used, so the expiry windows
	/// count from then.
	/// </summary>
	static LorsaVexConnection()
	{
		// Cache for key-value pairs that map to game cloud server database ip
		key2host					= new Dictionary<string, string>();
		utcKey2HostCacheBirthDate	= System.DateTime.UtcNow;
		// Cache for UIDs to user data locations
		uid2loc							= new Dictionary<string, string>();
		utcUid2LocCacheBirthDate		= System.DateTime.UtcNow;
	}

	/// <summary>
	/// returns true if there is an active (updated) connection to the cloud server
	/// </summary>
	public bool IsConnected
	{
		get { return isConnected; }
	}

	/// <summary>
	/// Reset the cloud connection, resetting these variables:
	/// 	Cookie
	/// 	AuthToken
	/// 	UrlGameDB
	/// 	UrlPubUDB
	/// 	UrlPvtUDB
	/// 	GlobalPubToken
	/// 	GlobalPvtToken
	/// Connection must be reestablished with LorsaVex::User::Login().
	/// </summary>
	public void Close()
	{
		// Kill all connection information, forcing reconnect by newer methods
		Cookie						= null;
		AuthToken					= null;
		GlobalPubToken				= null;
		GlobalPvtToken				= null;
		UrlGameDB					= null;
		UrlPubUDB					= null;
		UrlPvtUDB					= null;
		isConnected					= false;
	}

	// ===============================================================
	// PUBLIC user methods
	// ===============================================================

	/// <summary>
	/// Registration method, used by LorsaVex::User::Register().
	/// Should not be used by the user.
	/// </summary>
	public static IEnumerator Register(string username, string plainTextPassword, string mail,
			System.Action<CloudResult, object> callback, object userContext)
	{
		// All three fields are required; an empty field is rejected without any network request.
		if ((string.IsNullOrEmpty(username)) || (string.IsNullOrEmpty(plainTextPassword)) || (string.IsNullOrEmpty(mail))) {
			if (callback != null) {
				callback(new HashTableResult(Error.RegistrationDataIncorrect), userContext);
			}
			yield break;
		}

		bool hasCallback = (callback != null);

		// Only the hash leaves the client; a null hash is reported as HashOperationFailed and
		// nothing is sent.
		string hashedPassword = LorsaVexSecurity.PasswordHash(plainTextPassword);
		if (null == hashedPassword) {
			if (hasCallback) {
				callback(new CloudResult(Error.HashOperationFailed), userContext);
			}
		} else {
			WWWForm form		= new WWWForm();
			form.AddField("u",	EscapeURL(username));
			form.AddField("m",	EscapeURL(mail));
			form.AddField("p",	EscapeURL(hashedPassword));
			string url			= MakeURL(LorsaVexConst.kLoginServerURLBase, "register/register.php");
			int nRetryCounter	= 0;
			again:
				CloudResult connectionResult	= new CloudResult();

				using (WWW request = MakeRequest(url, form)) {
					yield return request;
					ParseRequestResult rr	= StaticParseRequest(request, connectionResult);
					switch (rr) {
						default :
						case ParseRequestResult.Abort :
							break;

						case ParseRequestResult.Retry :
							nRetryCounter++;
							// After one retry the second failure is reported as it is; this limit
							// is used by every request in this class.
							if (nRetryCounter <= 1)
								goto again;
							break;

						case ParseRequestResult.Continue :
							// Try to parse the reply
							if (!connectionResult.TryParse(request.text))
								connectionResult.error = Error.ServerError;
							break;
					}
				}

				if (hasCallback)
					callback(connectionResult, userContext);
			}
		
	}

	/// <summary>
	/// Single sign on request. Used by LorsaVex::User::SSRequest() if no user is logged in.
	/// Please use LorsaVex::User::SSRequest().
	/// </summary>
	public static IEnumerator SPLogin(string userAlias, LorsaVex.IDSignature signature,
			bool loginOnly, System.Action<HashTableResult, object> callback, object userContext)
	{
		if (string.IsNullOrEmpty(userAlias)) {
			if (callback != null) {
				callback(new HashTableResult(Error.RegistrationDataIncorrect), userContext);
			}
			yield break;
		}

		if (signature == null) {
			if (callback != null) {
				callback(new HashTableResult(Error.AuthenticationFailed), userContext);
			}
			yield break;
		}

		WWWForm form		= new WWWForm();
		form.AddField("u",	EscapeURL(userAlias));
		// The signature adds its own fields to the form after the alias.
		signature.WriteToWWWForm(form);

		string url			= MakeURL(LorsaVexConst.kLoginServerURLBase,
								loginOnly ? "login/sprenew.php" : "register/fastregister.php");
		int nRetryCounter	= 0;
		again:
		HashTableResult connectionResult	= new HashTableResult();
		using (WWW request = MakeRequest(url, form)) {
			yield return request;
			ParseRequestResult rr = StaticParseRequest(request, connectionResult);
			switch (rr) {
				default :
				case ParseRequestResult.Abort :
					break;

				case ParseRequestResult.Retry :
					nRetryCounter++;
					if (nRetryCounter <= 1)
						goto again;
					break;

				case ParseRequestResult.Continue :
					if (!connectionResult.TryParse(request.text))
						connectionResult.error = Error.ServerError;
					break;
			}
		}

		if (callback != null) {
			callback(connectionResult, userContext);
		}
	}

	/// <summary>
	/// Creates an immutable user and gives back his (immutable) user id.
	/// </summary>
	/// <param name='userAlias'>User alias.</param>
	public static IEnumerator FrozenFastRegister(string userAlias,
			System.Action<HashTableResult, object> callback, object userContext)
	{
		if (string.IsNullOrEmpty(userAlias)) {
			if (callback != null) {
				callback(new HashTableResult(Error.RegistrationDataIncorrect), userContext);
			}
			yield break;
		}

		WWWForm form		= new WWWForm();
		form.AddField("u",	EscapeURL(userAlias));

		string url			= MakeURL(LorsaVexConst.kLoginServerURLBase, "register/frozenfastregister.php");
		int nRetryCounter	= 0;
		again:
		HashTableResult connectionResult	= new HashTableResult();
		using (WWW request = MakeRequest(url, form)) {
			yield return request;
			ParseRequestResult rr = StaticParseRequest(request, connectionResult);
			switch (rr) {
				default :
				case ParseRequestResult.Abort :
					break;

				case ParseRequestResult.Retry :
					nRetryCounter++;
					if (nRetryCounter <= 1)
						goto again;
					break;

				case ParseRequestResult.Continue :
					if (!connectionResult.TryParse(request.text))
						connectionResult.error = Error.ServerError;
					break;
			}
		}

		if (callback != null) {
			callback(connectionResult, userContext);
		}
	}

	/// <summary>
	/// Login to a LorsaVex::Connection with a user name (or mail address) and a password
	/// Informations like UID, global pub/pvt access token will be processed and saved in LorsaVexConnection class
	/// Don't use this, use LorsaVexUser::Login(login, password, callback)
	/// </summary>
	public IEnumerator Login(string userAlias, string plainTextPassword,
			System.Action<LorsaVexConnection, HashTableResult, object> callback, object userContext)
	{
		Debug.Log("LorsaVex Login");

		if (string.IsNullOrEmpty(userAlias) || string.IsNullOrEmpty(plainTextPassword)) {
			if (callback != null) {
				callback(this, new HashTableResult(Error.LoginDataRequired), userContext);
			}
			yield break;
		}

		string hashedPassword = LorsaVexSecurity.PasswordHash(plainTextPassword);
		if (null == hashedPassword) {
			if (callback != null) {
				callback(this, new HashTableResult(Error.HashOperationFailed), userContext);
			}
		} else {
			IEnumerator ie	= RawLogin(userAlias, hashedPassword, false, callback, userContext);
			while (ie.MoveNext())
				yield return ie.Current;
		}
	}

	/// <summary>
	/// Raw login.
	/// </summary>
	/// <param name="userAlias">User alias.</param>
	/// <param name="hashedPassword">Hashed password.</param>
	/// <param name="isTemporaryPassword">Valid Values: true, false.</param>
	/// <param name="callback">Callback.</param>
	/// <param name="userContext">User context.</param>
	public IEnumerator RawLogin(string userAlias, string hashedPassword, bool isTemporaryPassword,
			System.Action<LorsaVexConnection, HashTableResult, object> callback, object userContext = null)
	{
		if (Debug.isDebugBuild) {
			Debug.Log(string.Format("LorsaVex Raw Login ({0}, {1})", userAlias, isTemporaryPassword));
		}

		// Any earlier session is dropped before validation, so a failed or rejected login always
		// leaves the connection closed.
		Close();

		if (string.IsNullOrEmpty(userAlias) || string.IsNullOrEmpty(hashedPassword)) {
			if (callback != null) {
				callback(this, new HashTableResult(Error.LoginDataRequired), userContext);
			}
		} else {
			WWWForm form		= new WWWForm();
			form.AddField("g",	EscapeURL(GameName));
			form.AddField("u",	EscapeURL(userAlias));
			form.AddField("p",	EscapeURL(hashedPassword));
			if (isTemporaryPassword) {
				form.AddField("tp",	1);
			}
			string url			= MakeURL(LorsaVexConst.kLoginServerURLBase, "login/login.php");
			int nRetryCounter	= 0;
			again:
				HashTableResult connectionResult    = new HashTableResult();

				using (WWW request = MakeRequest(url, form)) {
					yield return request;
					ParseRequestResult rr	= StaticParseRequest(request, connectionResult);
					switch (rr) {
						default :
						case ParseRequestResult.Abort :
							break;

						case ParseRequestResult.Retry :
							nRetryCounter++;
							if (nRetryCounter <= 1)
								goto again;
							break;

						case ParseRequestResult.Continue :
							// Try to parse the reply
							if (!connectionResult.TryParse(request.text)) {
								connectionResult.error = Error.ServerError;
							} else {
								// Login succeeded?
								if (connectionResult.error == Error.OperationSuccess) {
									Dictionary<string, string> globalData = connectionResult.hashTable;
									// Game level details
									if (globalData.ContainsKey("url"))
										UrlGameDB		= globalData["url"];
									if (globalData.ContainsKey("at"))
										AuthToken		= globalData["at"];
									// Globals public scope
									if (globalData.ContainsKey("puburl"))
										UrlPubUDB		= globalData["puburl"];
									if (globalData.ContainsKey("pubat"))
										GlobalPubToken	= globalData["pubat"];
									// Globals private scope
									if (globalData.ContainsKey("pvturl"))
										UrlPvtUDB		= globalData["pvturl"];
									if (globalData.ContainsKey("pvtat"))
										GlobalPvtToken	= globalData["pvtat"];
								
									// We're connected!
									isConnected			= !(string.IsNullOrEmpty(UrlGameDB) ||
															string.IsNullOrEmpty(AuthToken) ||
															string.IsNullOrEmpty(UrlPubUDB) ||
															string.IsNullOrEmpty(GlobalPubToken) ||
															string.IsNullOrEmpty(UrlPvtUDB) ||
															string.IsNullOrEmpty(GlobalPvtToken));
								} else {
									isConnected			= false;
								}

								if (!isConnected) {
									if (connectionResult.error == Error.OperationSuccess) {
										connectionResult.error	= Error.ObsoleteProtocolVersion;
									}

									// Something is wrong, problably the user's SDK is outdated...
									Close();
								}

								// Reset metering counters
								s_lBytesSent		= 0;
								s_lBytesReceived	= 0;
								s_lRequestCount		= 0;
							}
							break;
					}
				}

				if (callback != null)
					callback(this, connectionResult, userContext);
			}
	}

	/// <summary>
	/// Close or tell the cloud server that the user is logged out, session ID will be destroyed
	/// </summary>
	public IEnumerator Logout(string userId, System.Action<Error> callback = null)
	{
		// The logout request is sent only while connected; its reply is not checked and success is
		// always reported.
		if (isConnected) {
			// Counters are zeroed before the logout request, so that request is counted in the new
			// metering period.
			s_lBytesSent = 0;
			s_lBytesReceived = 0;
			s_lRequestCount = 0;

			WWWForm form		= new WWWForm();
			form.AddField("u",	EscapeURL(userId));
			if (AuthToken != null)
				form.AddField("at",	AuthToken);
			string url			= MakeURL(UrlGameDB, "logout.php");
			using (WWW request = MakeRequest(url, form)) {
				yield return request;
				Debug.Log("LorsaVex Logout request was not interrupted.");
			}

			if (callback != null)
				callback(Error.OperationSuccess);
		} else if (callback != null) {
			callback(Error.OperationSuccess);
		}

		// Local state is cleared whatever happened on the server.
		Close();
	}


	/// <summary>
	/// Asks the server to mail to given mail address all userids that correspond to that mail address
	/// </summary>
	public static IEnumerator ForgotUsername(string mail,
			System.Action<CloudResult, object> callback, object userContext)
	{
		WWWForm form		= new WWWForm();
		form.AddField("a",	EscapeURL("fu"));
		form.AddField("m",	EscapeURL(mail));
		string url			= MakeURL(LorsaVexConst.kLoginServerURLBase, "recovery/forgot.php");
		int nRetryCounter	= 0;
		again:
		CloudResult connectionResult	= new CloudResult();
		using (WWW request = MakeRequest(url, form)) {
			yield return request;
			ParseRequestResult rr	= StaticParseRequest(request, connectionResult);
			switch (rr) {
				default :
				case ParseRequestResult.Abort :
					break;

				case ParseRequestResult.Retry :
					nRetryCounter++;
					if (nRetryCounter <= 1)
						goto again;
					break;

				case ParseRequestResult.Continue :
					if (!connectionResult.TryParse(request.text))
						connectionResult.error = Error.ServerError;
					break;
			}
		}

		if (callback != null) {
			callback(connectionResult, userContext);
		}
	}
	
    // ---------------------------------------------------------------

	/// <summary>
	/// Asks the server to mail to the mail address associated with the given user id a new temporary password
	/// </summary>
	public static IEnumerator ForgotPassword(string userId,
			System.Action<CloudResult, object> callback, object userContext)
	{
		WWWForm form		= new WWWForm();
		form.AddField("a",	EscapeURL("fp"));
		form.AddField("u",	EscapeURL(userId));
		string url			= MakeURL(LorsaVexConst.kLoginServerURLBase, "recovery/forgot.php");
		int nRetryCounter	= 0;
		again:
		CloudResult connectionResult    = new CloudResult();
		using (WWW request = MakeRequest(url, form)) {
			yield return request;
			ParseRequestResult rr	= StaticParseRequest(request, connectionResult);
			switch (rr) {
			default :
			case ParseRequestResult.Abort :
				break;

			case ParseRequestResult.Retry :
				nRetryCounter++;
				if (nRetryCounter <= 1)
					goto again;
				break;

			case ParseRequestResult.Continue :
				// Try to parse the reply
				if (!connectionResult.TryParse(request.text))
					connectionResult.error = Error.ServerError;
				break;
			}
		}

		if (callback != null) {
			callback(connectionResult, userContext);
		}
	}

    // ---------------------------------------------------------------

	/// <summary>
	/// Asks the server to apply the effects of a promotional code.
	/// </summary>
	public static IEnumerator ActivatePromoCode(string userId, string promoCode,
			System.Action<CloudResult, object> callback, object userContext = null)
	{
		WWWForm form		= new WWWForm();
		form.AddField("u",	EscapeURL(userId));
		form.AddField("c",	EscapeURL(promoCode));
		string url			= MakeURL(LorsaVexConst.kLoginServerURLBase, "account/promo.uid.php");
		int nRetryCounter	= 0;
		again:
			CloudResult connectionResult	= new CloudResult();

			using (WWW request = MakeRequest(url, form)) {
				yield return request;
				ParseRequestResult rr	= StaticParseRequest(request, connectionResult);
				switch (rr) {
				default :
				case ParseRequestResult.Abort :
					break;

				case ParseRequestResult.Retry :
					nRetryCounter++;
					if (nRetryCounter <= 1)
						goto again;
					break;

				case ParseRequestResult.Continue :
					// Try to parse the reply
					if (!connectionResult.TryParse(request.text))
						connectionResult.error = Error.ServerError;
					break;
				}
			}

			if (callback != null)
				callback(connectionResult, userContext);

	}

    // ---------------------------------------------------------------

	/// <summary>
	/// Asks the server to link the user with a Single-Sign-On ID
	/// </summary>
	public static IEnumerator LinkToSocialPlatform(string userAlias, string hashedPassword, LorsaVex.IDSignature signature,
			System.Action<CloudResult, object> callback, object userContext = null)
	{
		WWWForm form		= new WWWForm();
		form.AddField("u",	EscapeURL(userAlias));
		form.AddField("p",	EscapeURL(hashedPassword));
		// Unlike SPLogin, no null check is done here, so a null signature throws.
		signature.WriteToWWWForm(form);

		string url			= MakeURL(LorsaVexConst.kLoginServerURLBase, "account/linktoplat.php");
		int nRetryCounter	= 0;
		again:
		CloudResult connectionResult	= new CloudResult();

		using (WWW request = MakeRequest(url, form)) {
			yield return request;
			ParseRequestResult rr	= StaticParseRequest(request, connectionResult);
			switch (rr) {
			default :
			case ParseRequestResult.Abort :
				break;

			case ParseRequestResult.Retry :
				nRetryCounter++;
				if (nRetryCounter <= 1)
					goto again;
				break;

			case ParseRequestResult.Continue :
				// Try to parse the reply
				if (!connectionResult.TryParse(request.text))
					connectionResult.error = Error.ServerError;
				break;
			}
		}

		if (callback != null)
			callback(connectionResult, userContext);

	}

	/// <summary>
	/// Changes the alias of the user account.
	/// </summary>
	/// <param name='userAlias'>Existing user alias.</param>
	/// <param name='hashedPassword'>Hashed password.</param>
	/// <param name='newUserAlias'>New user alias.</param>
	/// <param name='isTemporaryPassword'>Temporary password mode.</param>
	/// <param name='callback'>Callback.</param>
	/// <param name='userContext'>User context.</param>
	public static IEnumerator ChangeAlias(string userAlias, string hashedPassword, string newUserAlias, bool isTemporaryPassword,
			System.Action<CloudResult, object> callback, object userContext) {
		WWWForm form		= new WWWForm();
		form.AddField("u",	EscapeURL(userAlias));
		form.AddField("p",	EscapeURL(hashedPassword));

		form.AddField("a",	EscapeURL("ca"));
		form.AddField("ua",	EscapeURL(newUserAlias));
		if (isTemporaryPassword) {
			form.AddField("tp",	1);
		}
		
		string url			= MakeURL(LorsaVexConst.kLoginServerURLBase, "account/edit.php");
		int nRetryCounter	= 0;
		again:
		CloudResult connectionResult	= new CloudResult();
		
	    using (WWW request = MakeRequest(url, form)) {
	        yield return request;
	        ParseRequestResult rr	= StaticParseRequest(request, connectionResult);
	        switch (rr) {
	        default :
	        case ParseRequestResult.Abort :
	            break;
	
	        case ParseRequestResult.Retry :
	            nRetryCounter++;
	            if (nRetryCounter <= 1)
	                goto again;
	            break;
	
	        case ParseRequestResult.Continue :
	            // Try to parse the reply
	            if (!connectionResult.TryParse(request.text))
	                connectionResult.error = Error.ServerError;
	            break;
	        }
	    }
	    
	    if (callback != null)
			callback(connectionResult, userContext);
			
	}
	
	/// <summary> 
	/// Changes the mail of the user account.
	/// </summary>
	/// <param name='userAlias'>User alias.</param>
	/// <param name='hashedPassword'>Hashed password.</param>
	/// <param name='newMail'>New mail.</param>
	/// <param name='isTemporaryPassword'>Indicates if the password protecting the mail is temporary or not.</param>
	/// <param name='callback'>Callback.</param>
	/// <param name='userContext'>User context.</param>
	public static IEnumerator ChangeMail(string userAlias, string hashedPassword, string newMail, bool isTemporaryPassword,
			System.Action<CloudResult, object> callback, object userContext) {
		WWWForm form		= new WWWForm();
		form.AddField("u",	EscapeURL(userAlias));
		form.AddField("p",	EscapeURL(hashedPassword));

		form.AddField("a",	EscapeURL("cm"));
		form.AddField("m",	EscapeURL(newMail));
		if (isTemporaryPassword) {
			form.AddField("tp",	1);
		}
		
		string url			= MakeURL(LorsaVexConst.kLoginServerURLBase, "account/edit.php");
		int nRetryCounter	= 0;
		again:
		CloudResult connectionResult	= new CloudResult();
		
	    using (WWW request = MakeRequest(url, form)) {
	        yield return request;
	        ParseRequestResult rr	= StaticParseRequest(request, connectionResult);
	        switch (rr) {
	        default :
	        case ParseRequestResult.Abort :
	            break;
	
	        case ParseRequestResult.Retry :
	            nRetryCounter++;
	            if (nRetryCounter <= 1)
	                goto again;
	            break;
	
	        case ParseRequestResult.Continue :
	            // Try to parse the reply
	            if (!connectionResult.TryParse(request.text))
	                connectionResult.error = Error.ServerError;
	            break;
	        }
	    }
	    
	    if (callback != null)
			callback(connectionResult, userContext);
			
	}

	/// <summary>
	/// Asks the server to change the password of a specified user by providing either it's
	/// password hash or the temporary password from which that hash has been built.
	/// </summary>
	public static IEnumerator ChangePassword(string userAlias, string hashedPassword, string newHashedPassword, bool isTemporaryPassword,
			System.Action<CloudResult, object> callback, object userContext = null)
	{
		WWWForm form		= new WWWForm();
		form.AddField("u",	EscapeURL(userAlias));
		form.AddField("p",	EscapeURL(hashedPassword));
		form.AddField("np",	EscapeURL(newHashedPassword));
		if (isTemporaryPassword) {
			form.AddField("tp",	1);
		}


		string url			= MakeURL(LorsaVexConst.kLoginServerURLBase, "account/chgpwd.php");
		int nRetryCounter	= 0;
		again:
		CloudResult connectionResult	= new CloudResult();
		
	    using (WWW request = MakeRequest(url, form)) {
	        yield return request;
	        ParseRequestResult rr	= StaticParseRequest(request, connectionResult);
	        switch (rr) {
	        default :
	        case ParseRequestResult.Abort :
	            break;
	
	        case ParseRequestResult.Retry :
	            nRetryCounter++;
	            if (nRetryCounter <= 1)
	                goto again;
	            break;
	
	        case ParseRequestResult.Continue :
	            // Try to parse the reply
	            if (!connectionResult.TryParse(request.text))
	                connectionResult.error = Error.ServerError;
	            break;
	        }
	    }
	    
	    if (callback != null)
			callback(connectionResult, userContext);
	    
	}
	
	/// <summary>
	/// Submit either a password change request or a password reset request
	/// </summary>
	public static IEnumerator RequestPasswordChange(string userAlias, string hashedPassword,
			bool isTemporaryPassword, string mailAddressIfAccountHasNone,
			System.Action<CloudResult, object> callback, object userContext = null)
	{
		if (string.IsNullOrEmpty(userAlias) || string.IsNullOrEmpty(hashedPassword)) {
			if (callback != null)
				callback(new CloudResult(Error.BadRequest), userContext);
			yield break;
		}

		WWWForm form					= new WWWForm();
		form.AddField("u",				EscapeURL(userAlias));
		form.AddField("p",				EscapeURL(hashedPassword));
		if (isTemporaryPassword)
			form.AddField("tp",			1);
		// The mail address is sent only when given; it is meant for accounts that have none on
		// record.
		if (!string.IsNullOrEmpty(mailAddressIfAccountHasNone))
			form.AddField("m",			EscapeURL(mailAddressIfAccountHasNone));
		
		string url						= MakeURL(LorsaVexConst.kLoginServerURLBase, "account/psw.reset.conf.php");
		int nRetryCounter				= 0;
		again:
		CloudResult connectionResult	= new CloudResult();
		
	    using (WWW request = MakeRequest(url, form)) {
	        yield return request;
	        ParseRequestResult rr	= StaticParseRequest(request, connectionResult);
	        switch (rr) {
	        default :
	        case ParseRequestResult.Abort :
	            break;
	
	        case ParseRequestResult.Retry :
	            nRetryCounter++;
	            if (nRetryCounter <= 1)
	                goto again;
	            break;
	
	        case ParseRequestResult.Continue :
	            // Try to parse the reply
	            if (!connectionResult.TryParse(request.text))
	                connectionResult.error = Error.ServerError;
	            break;
	        }
	    }
	    
	    if (callback != null)
			callback(connectionResult, userContext);
	    
	}
	
	// 'DownloadValues' methods
	// ========================
	//

	/// <summary>
	/// Gets global cross-game key-values, probably those of the globals.
	/// Don't use this method, use LorsaVex::User::GetGlobalKeysPublic().
	/// </summary>
	public IEnumerator DownloadValuesGlobalPublic(string userId,
			string[] keys, GDBValueType type,
			System.Action<LorsaVexConnection, GDBValueType, GDBResult, object> callback, object userContext)
	{
		return DownloadValues(this.UrlPubUDB, this.GlobalPubToken, "gpub", userId, keys, type, callback, userContext);
	}

	/// <summary>
	/// Gets global cross-game key-values, probably those of the globals.
	/// Don't use this method, use LorsaVex::User::GetGlobalKeysPrivate().
	/// </summary>
	public IEnumerator DownloadValuesGlobalPrivate(string userId,
			string[] keys, GDBValueType type,
			System.Action<LorsaVexConnection, GDBValueType, GDBResult, object> callback, object userContext)
	{
		return DownloadValues(this.UrlPvtUDB, this.GlobalPvtToken, "gpvt", userId, keys, type, callback, userContext);
	}

	/// <summary>
	/// Gets key-value pairs from the cloud server
	/// Don't use this method, use LorsaVex::User::GetLocalKeys().
	/// </summary>
	public IEnumerator DownloadValues(string userId,
			string[] keys, GDBValueType type,
			System.Action<LorsaVexConnection, GDBValueType, GDBResult, object> callback, object userContext)
	{
		return DownloadValues(this.UrlGameDB, this.AuthToken, this.GameName, userId, keys, type, callback, userContext);
	}

	/// <summary>
	/// Gets a list of game keys from the cloud server with specific key types
	/// </summary>
	public IEnumerator DownloadValues(string dbUrl, string token, string gameId, string userId,
			string[] keys, GDBValueType type,
			System.Action<LorsaVexConnection, GDBValueType, GDBResult, object> callback, object userContext)
	{
		if (!isConnected) {
			if (callback != null)
				callback(this, type, new GDBResult(Error.LoginRequired), userContext);
			yield break;
		}
		
		WWWForm form		= new WWWForm();
		form.AddField("g",	EscapeURL(gameId));
		form.AddField("u",	EscapeURL(userId));
		form.AddField("t",	(int) type);
		// Keys are sent as d[0]..d[n-1] in array order; a null keys array throws here.
		for(int i = 0; i < keys.Length; i++) {
			form.AddField(string.Format("d[{0}]", i), EscapeURL(keys[i]));
		}
		// A missing token is sent as an empty "at" field rather than left out.
		if (null != token)
			form.AddField("at",	token);
		else
			form.AddField("at",	string.Empty);

		string url			= MakeURL(dbUrl, "getter.php");
		int nRetryCounter	= 0;
		again:
		GDBResult connectionResult	= new GDBResult();
		
		using (WWW request = MakeRequest(url, form)) {
			yield return request;
			switch (StaticParseRequest(request, connectionResult)) {
				default :
				case ParseRequestResult.Abort :
					break;

				case ParseRequestResult.Retry :
					nRetryCounter++;
					if (nRetryCounter <= 1)
						goto again;
					break;

				case ParseRequestResult.Continue :
					// Try to parse the reply
					if (!connectionResult.TryParse(request.text))
						connectionResult.error			= Error.ServerError;
					break;
			}
		}

		if (callback != null)
			callback(this, type, connectionResult, userContext);
	}

	/// <summary>
	/// Gets all globals public key-values-pairs from the cloud server
	/// </summary>
	public IEnumerator DownloadAllValuesGlobalPublic(string userId, GDBValueType type,
			System.Action<LorsaVexConnection, GDBValueType, GDBResult, object> callback, object userContext = null)
	{
		return DownloadAllValues(this.UrlPubUDB, this.GlobalPubToken, "gpub", userId, type, callback, userContext);
	}
	
	/// <summary>
	/// Gets all globals private key-values-pairs from the cloud server
	/// </summary>
	public IEnumerator DownloadAllValuesGlobalPrivate(string userId, GDBValueType type,
			System.Action<LorsaVexConnection, GDBValueType, GDBResult, object> callback, object userContext = null)
	{
		return DownloadAllValues(this.UrlPvtUDB, this.GlobalPvtToken, "gpvt", userId, type, callback, userContext);
	}
	
	/// <summary>
	/// Gets all game key-values-pairs from the cloud server
	/// </summary>
	public IEnumerator DownloadAllValues(string userId, GDBValueType type,
			System.Action<LorsaVexConnection, GDBValueType, GDBResult, object> callback, object userContext = null)
	{
		return DownloadAllValues(this.UrlGameDB, this.AuthToken, this.GameName, userId, type, callback, userContext);
	}

	/// <summary>
	/// Gets a list of key-values-pairs from the cloud server
	/// </summary>
	public IEnumerator DownloadAllValues(string dbUrl, string token, string gameId, string userId, GDBValueType type,
			System.Action<LorsaVexConnection, GDBValueType, GDBResult, object> callback, object userContext)
	{
		if (!isConnected) {
			if (callback != null)
				callback(this, type, new GDBResult(Error.LoginRequired), userContext);
			yield break;
		}
		
		WWWForm form		= new WWWForm();
		form.AddField("g",	EscapeURL(gameId));
		form.AddField("u",	EscapeURL(userId));
		form.AddField("t",	(int) type);
		if (null != token)
			form.AddField("at",	token);
		else
			form.AddField("at",	string.Empty);
		string url			= MakeURL(dbUrl, "getall.php");
		int nRetryCounter	= 0;
		again:
		GDBResult connectionResult	= new GDBResult();
		
		using (WWW request = MakeRequest(url, form)) {
			yield return request;
			switch (StaticParseRequest(request, connectionResult)) {
				default :
				case ParseRequestResult.Abort :
					break;
					
				case ParseRequestResult.Retry :
					nRetryCounter++;
					if (nRetryCounter <= 1)
						goto again;
					break;
					
				case ParseRequestResult.Continue :
					// Try to parse the reply
					if (!connectionResult.TryParse(request.text))
						connectionResult.error			= Error.ServerError;
					break;
			}
		}

		if (callback != null)
			callback(this, type, connectionResult, userContext);
	}

	// --------------

	/// <summary>
	/// LorsaVex.User::UserDataLocation() uses this method so it doesn't have to deal with a
	/// decoupled LorsaVex.Connection instance
	/// </summary>
	public static IEnumerator UserDataLocation(string userId, System.Action<Dictionary<string, string>> callback)
	{
		// Check if we can save time
		DateTime utcNow		= System.DateTime.UtcNow;
		TimeSpan cacheAge	= utcNow - utcUid2LocCacheBirthDate;
		// The UID-to-location cache is cleared entirely once it is an hour (3600 s) old.
		if (cacheAge.TotalSeconds >= 3600.0) {
			uid2loc.Clear();
			utcUid2LocCacheBirthDate	= utcNow;
		}
		if (uid2loc.ContainsKey(userId)) {
			if (callback != null) {
				callback(uid2loc);
			}
			yield break;
		}
		
		Dictionary<string, string> result	= null;

		WWWForm form		= new WWWForm();
		form.AddField("u",	EscapeURL(userId));
		string url			= MakeURL(LorsaVexConst.kLoginServerURLBase, "where/udata.php");
		int nRetryCounter	= 0;
		again:
		HashTableResult connectionResult	= new HashTableResult();
		using (WWW request = MakeRequest(url, form)) {
			yield return request;
			ParseRequestResult resl = StaticParseRequest(request, connectionResult);
			switch (resl) {
				default :
				case ParseRequestResult.Abort :
					break;

				case ParseRequestResult.Retry :
					nRetryCounter++;
					if (nRetryCounter <= 1)
						goto again;
					break;

				case ParseRequestResult.Continue :
					// Try to parse the reply
					if (!connectionResult.TryParse(request.text)) {
						connectionResult.error		= Error.ServerError;
					} else {
						result						= connectionResult.hashTable;
						if (null != result) {
							foreach (string k in result.Keys) {
								// Server entries are merged into the cache; later replies
								// overwrite earlier values for the same key.
								uid2loc[k]			= result[k];
							}
						}
					}
					break;
			}
		}

		if (callback != null) {
			// The callback gets the shared cache in every outcome, including failure, and never
			// the error; callers must check that their UID is present.
			callback(uid2loc);
		}
	}

	// ------------------------------------------------------------------------
	//

	/// <summary>
	/// Sets a global cross-game key-value pair.
	/// Don't use this method, use LorsaVex::User::SetGlobalDataPublic().
	/// </summary>
	public IEnumerator UploadValuesGlobalPublic(string userId, List<GameDatum> data,
			System.Action<LorsaVexConnection, HashTableResult, object> callback, object userContext = null)
	{
		return UploadValues(this.UrlPubUDB, this.GlobalPubToken, "gpub", this.GameName, userId, data, callback, userContext);
	}

	/// <summary>
	/// Sets a global cross-game key-value pair.
	/// Don't use this method, use LorsaVex::User::SetGlobalDataPrivate().
	/// </summary>
	public IEnumerator UploadValuesGlobalPrivate(string userId, List<GameDatum> data,
			System.Action<LorsaVexConnection, HashTableResult, object> callback, object userContext = null)
	{
		return UploadValues(this.UrlPvtUDB, this.GlobalPvtToken, "gpvt", this.GameName, userId, data, callback, userContext);
	}

	/// <summary>
	/// Sets a local key-value pair.
	/// Don't use this method, use LorsaVex::User::SetLocalData().
	/// </summary>
	public IEnumerator UploadValues(string userId, List<GameDatum> data,
			System.Action<LorsaVexConnection, HashTableResult, object> callback, object userContext = null)
	{
		return UploadValues(this.UrlGameDB, this.AuthToken, this.GameName, this.GameName, userId, data, callback, userContext);
	}

	/// <summary>
	/// Sets a list of key-value pair values in the cloud
	/// </summary>
	public IEnumerator UploadValues(string dbUrl, string token, string scope, string sourceGameId, string userId, List<GameDatum> data,
			System.Action<LorsaVexConnection, HashTableResult, object> callback, object userContext)
	{
		if (!isConnected) {
			if (callback != null) {
				callback(this, new HashTableResult(Error.LoginRequired), userContext);
			}
			yield break;
		}

		if (data == null) {
			if (callback != null) {
				callback(this, new HashTableResult(Error.BadRequest), userContext);
			}
			yield break;
		}
		
		// Remove empty entries and the reserved "rst" key
		data.RemoveAll(delegate(GameDatum d) {
			return ((d == null) || (d.key == null) || ("rst".Equals(d.key)));
		});
		// A list left empty after filtering counts as success and nothing is sent.
		if (data.Count == 0) {
			if (callback != null) {
				callback(this,  new HashTableResult(Error.OperationSuccess), userContext);
			}
			yield break;
		}

		WWWForm form		= new WWWForm();
		form.AddField("s",	EscapeURL(sourceGameId));	// Source game ID
		form.AddField("g",	EscapeURL(scope));			// Write scope
		form.AddField("u",	EscapeURL(userId));			// User ID

		// Add key and value to the DB
		int kindex = 0;
		foreach(GameDatum datum in data) {
			if (datum == null)
				continue;
			// Form indices are dense and start at 0, following list order after filtering.
			datum.SetFormData(form, kindex);
			kindex++;
		}
		
		if (null != token)
			form.AddField("at",	token);
		else
			form.AddField("at",	string.Empty);
		string url			= MakeURL(dbUrl, "setter.php");
		int nRetryCounter	= 0;
		again:
		HashTableResult connectionResult	= new HashTableResult();
		
		using (WWW request = MakeRequest(url, form)) {
			yield return request;
			switch (StaticParseRequest(request, connectionResult)) {
				default :
				case ParseRequestResult.Abort :
					break;
					
				case ParseRequestResult.Retry :
					nRetryCounter++;
					if (nRetryCounter <= 1)
						goto again;
					break;
					
				case ParseRequestResult.Continue :
					// Try to parse the reply
					if (!connectionResult.TryParse(request.text))
						connectionResult.error			= Error.ServerError;
					break;
			}
		}
		
		if (callback != null)
			callback(this, connectionResult, userContext);
	}

	/// <summary>
	/// Write a new stat value that will be aggregated with previous ones.
	/// </summary>
	public static IEnumerator UploadAnonymousStat(string gameId, LorsaVex.GameDatum stat,
			System.Action<CloudResult, object> callback, object userContext)
	{
		// Only Stat keys can be sent anonymously; anything else is a BadRequest before any network
		// use.
		if ((null == stat) || (stat.keyType != GDBKeyType.Stat)) {
			if (callback != null)
				callback(new CloudResult(Error.BadRequest), userContext);
			yield break;
		}
		
		// Search the host mapped to the stat key
		Dictionary<string, string> k2h = null;
		// The stat host is resolved through the static cache; when it is not cached this costs one
		// extra round trip to the login server.
		IEnumerator ie = WhereIsKey(gameId, stat.key, stat.keyType,
			delegate(Dictionary<string, string> r) {
				k2h = r;
			}
		);
		while (ie.MoveNext())
			yield return ie.Current;
	
		// Fail if no host is mapped to the stat key
		if ( (null == k2h) || (!k2h.ContainsKey(stat.key)) ) {
			if (callback != null)
				callback(new CloudResult(Error.OperationFailed), userContext);
			yield break;
		}
		
		// We got the host URI, now building the request
		string dbUrl		= k2h[stat.key];
		WWWForm form		= new WWWForm();
		form.AddField("g",	EscapeURL(gameId));				// Game ID
		stat.SetFormData(form, 0);							// Add key and value to the DB

		string url			= MakeURL(dbUrl, "astat.php");
		int nRetryCounter	= 0;
		again:
		CloudResult connectionResult	= new CloudResult();

		using (WWW request = MakeRequest(url, form)) {
			yield return request;
			ParseRequestResult resl = StaticParseRequest(request, connectionResult);
			switch (resl) {
				default :
				case ParseRequestResult.Abort :
					break;
					
				case ParseRequestResult.Retry :
					nRetryCounter++;
					if (nRetryCounter <= 1)
						goto again;
					break;
					
				case ParseRequestResult.Continue :
					// Try to parse the reply
					if (!connectionResult.TryParse(request.text))
						connectionResult.error			= Error.ServerError;
					break;
			}
		}

		if (callback != null) {
			callback(connectionResult, userContext);
		}
	}

	// ---------------------------------------------------------------

	/// <summary>
	/// Given a FDTTimeScope selector, seta the appropriate timeMode/timeScale pairs for cloud DB rankings.
	/// </summary>
	public static void GetTimeModeAndScope(FDTTimeScope timeScope, ref LorsaVex.LDBTimeMode cloudTimeMode, ref LorsaVex.LDBTimeScope cloudTimeScope)
	{
		switch (timeScope) {
		case FDTTimeScope.All :
			cloudTimeMode	= LDBTimeMode.This;
			cloudTimeScope	= LDBTimeScope.Always;
			break;
		case FDTTimeScope.PastHour :
			cloudTimeMode	= LDBTimeMode.Past;
			cloudTimeScope	= LDBTimeScope.Hour;
			break;
		case FDTTimeScope.ThisHour :
			cloudTimeMode	= LDBTimeMode.This;
			cloudTimeScope	= LDBTimeScope.Hour;
			break;
		case FDTTimeScope.PastDay :
			cloudTimeMode	= LDBTimeMode.Past;
			cloudTimeScope	= LDBTimeScope.Day;
			break;
		case FDTTimeScope.ThisDay :
			cloudTimeMode	= LDBTimeMode.This;
			cloudTimeScope	= LDBTimeScope.Day;
			break;
		case FDTTimeScope.PastWeek :
			cloudTimeMode	= LDBTimeMode.Past;
			cloudTimeScope	= LDBTimeScope.Week;
			break;
		case FDTTimeScope.ThisWeek :
			cloudTimeMode	= LDBTimeMode.This;
			cloudTimeScope	= LDBTimeScope.Week;
			break;
		case FDTTimeScope.PastMonth :
			cloudTimeMode	= LDBTimeMode.Past;
			cloudTimeScope	= LDBTimeScope.Month;
			break;
		case FDTTimeScope.ThisMonth :
			cloudTimeMode	= LDBTimeMode.This;
			cloudTimeScope	= LDBTimeScope.Month;
			break;
		default :
			Debug.LogError("Unknown timeScope: " + timeScope);
			break;
		}
	}

	/// <summary>
	/// Determines where is a specific key, of a given key type.
	/// This request is mapped to a single instance from the LorsaVex cluster.
	/// </summary>
	public IEnumerator WhereIsKey(string userId, string key, GDBKeyType keyType,
		System.Action<LorsaVexConnection, Error, Dictionary<string, string>> callback)
	{
		if (!isConnected) {
			if (callback != null) {
				callback(this, Error.LoginRequired, null);
			}
			yield break;
		}
		if (GDBKeyType.AnyUserData == keyType) {
			if (callback != null) {
				// For user-data keys the host is always this connection's game DB, so the cache
				// entry is written directly with no server query; the entry is skipped when there
				// is no callback.
				key2host[key] = UrlGameDB;
				callback(this, Error.OperationSuccess, key2host);
			}
			yield break;
		}

		// Check if we can save time
		DateTime utcNow		= System.DateTime.UtcNow;
		TimeSpan cacheAge	= utcNow - utcKey2HostCacheBirthDate;
		// The key-to-host cache is flushed as a whole once it is 30 minutes (1800 s) old, not per
		// entry; the static overload below shares the same cache and clock.
		if (cacheAge.TotalSeconds >= 1800.0) {
			key2host.Clear();
			utcKey2HostCacheBirthDate	= utcNow;
		}
		// A cache hit returns the whole shared map; callers look up their key in it themselves.
		if (key2host.ContainsKey(key)) {
			if (callback != null) {
				callback(this, Error.OperationSuccess, key2host);
			}
			yield break;
		}
		
		Dictionary<string, string> result = null;

		WWWForm form		= new WWWForm();
		form.AddField("u",	EscapeURL(userId));
		form.AddField("g",	EscapeURL(GameName));
		// Only one key is asked for, at index 0, yet every key/host pair in the reply is merged
		// into the cache.
		form.AddField("d[0]", EscapeURL(key));
		form.AddField("t",	GameDatum.GDBKeyTypes2PropagationMask(new GDBKeyType [] {keyType}));
		if (AuthToken != null) {
			form.AddField("at",	AuthToken);
		}
		string url			= MakeURL(UrlGameDB, "where.php");
		int nRetryCounter	= 0;
		again:
		HashTableResult connectionResult	= new HashTableResult();
		using (WWW request = MakeRequest(url, form)) {
			yield return request;
			switch (StaticParseRequest(request, connectionResult)) {
				default :
				case ParseRequestResult.Abort :
					break;

				case ParseRequestResult.Retry :
					nRetryCounter++;
					if (nRetryCounter <= 1)
						goto again;
					break;

				case ParseRequestResult.Continue :
					// Try to parse the reply
					if (!connectionResult.TryParse(request.text)) {
						connectionResult.error		= Error.ServerError;
					} else {
						result						= connectionResult.hashTable;
						if (null != result) {
							foreach (string k in result.Keys) {
								key2host[k]			= result[k];
							}
						}
					}
					break;
			}
		}

		if (callback != null) {
			// The shared map is handed back even on failure, so callers must check the error and
			// that their key is present.
			callback(this, connectionResult.error, key2host);
		}
	}
	
	/// <summary>
	/// This method is used by LorsaVex.User.GetRanking(), don't use it directly
	/// </summary>
	public IEnumerator GetRanking(string userId, string dbUrl, string key, string value, int entryRange,
			LDBSortMode sortMode, FDTTimeScope timeScope,
			System.Action<LorsaVexConnection, string, LDBResult, object> callback, object userContext = null)
	{
		// When not connected the callback gets a null result, not a result with an error, so
		// callers cannot tell this apart from a failed query.
		if (!isConnected) {
			if (callback != null)
				callback(this, key, null, userContext);
			yield break;
		}
		
		LDBResult result		= null;

		LDBTimeMode cloudTimeMode	= LDBTimeMode.This;
		LDBTimeScope cloudTimeScope	= LDBTimeScope.Week;
		// An unknown timeScope only logs an error and keeps the defaults set above (This/Week).
		GetTimeModeAndScope(timeScope, ref cloudTimeMode, ref cloudTimeScope);
		
		WWWForm form		= new WWWForm();
		form.AddField("u",	EscapeURL(userId));
		form.AddField("g",	EscapeURL(GameName));
		form.AddField("k",	EscapeURL(key));
		form.AddField("v",	EscapeURL(value));
		form.AddField("er",	entryRange);
		form.AddField("o",	(int) sortMode);
		form.AddField("tm",	(int) cloudTimeMode);
		form.AddField("ts",	(int) cloudTimeScope);
		
		string url			= MakeURL(dbUrl, "rank.php");
		int nRetryCounter	= 0;
		
		again:
			LDBResult connectionResult			= new LDBResult();
		
			using (WWW request = MakeRequest(url, form)) {
				yield return request;
				switch (StaticParseRequest(request, connectionResult)) {
					default :
					case ParseRequestResult.Abort :
						break;
						
					case ParseRequestResult.Retry :
						nRetryCounter++;
						if (nRetryCounter <= 1)
							goto again;
						break;
						
					case ParseRequestResult.Continue :
						// Try to parse the reply and export good results
						if (!connectionResult.TryParse(request.text)) {
							connectionResult.error			= Error.ServerError;
						} else {
							// Result stays null unless the reply parsed, so callers get null for
							// every kind of failure.
							result							= connectionResult;
						}
						break;
				}
			}

			if (callback != null)
				callback(this, key, result, userContext);
	}

	/// <summary>
	/// Determines where is a specific key, of a given key type.
	/// </summary>
	public static IEnumerator WhereIsKey(string gameId, string key, GDBKeyType keyType, System.Action<Dictionary<string, string>> callback)
	{
		// The static overload does not add a host for user-data keys; it returns the cache as it
		// is, which may not contain the key.
		if (GDBKeyType.AnyUserData == keyType) {
			if (callback != null) {
				callback(key2host);
			}
			yield break;
		}

		// Check if we can save time
		DateTime utcNow		= System.DateTime.UtcNow;
		TimeSpan cacheAge	= utcNow - utcKey2HostCacheBirthDate;
		if (cacheAge.TotalSeconds >= 1800.0) {
			key2host.Clear();
			utcKey2HostCacheBirthDate	= utcNow;
		}
		if (key2host.ContainsKey(key)) {
			if (callback != null) {
				callback(key2host);
			}
			yield break;
		}
		
		Dictionary<string, string> result = null;

		WWWForm form		= new WWWForm();
		form.AddField("g",	EscapeURL(gameId));
		form.AddField("d[0]", EscapeURL(key));
		form.AddField("t",	GameDatum.GDBKeyTypes2PropagationMask(new GDBKeyType [] {keyType}));
		string url			= MakeURL(LorsaVexConst.kLoginServerURLBase, "where/key.php");
		int nRetryCounter	= 0;
		again:
		HashTableResult connectionResult	= new HashTableResult();
		using (WWW request = MakeRequest(url, form)) {
			yield return request;
			ParseRequestResult resl = StaticParseRequest(request, connectionResult);
			switch (resl) {
				default :
				case ParseRequestResult.Abort :
					break;

				case ParseRequestResult.Retry :
					nRetryCounter++;
					if (nRetryCounter <= 1)
						goto again;
					break;

				case ParseRequestResult.Continue :
					// Try to parse the reply
					if (!connectionResult.TryParse(request.text)) {
						connectionResult.error		= Error.ServerError;
					} else {
						result						= connectionResult.hashTable;
						if (null != result) {
							foreach (string k in result.Keys) {
								key2host[k]			= result[k];
							}
						}
					}
					break;
			}
		}

		if (callback != null) {
			callback(key2host);
		}
	}
	
	// ----------
	
	/// <summary>
	/// This method is used by LorsaVex.LDB.HighScores(), don't use it directly.
	/// LorsaVex.LDB.HighScores() is an alias for LorsaVex.LDB.GetRanking().
	/// </summary>
	public static IEnumerator GetHighScores(string gameId, string dbUrl, string key,
			int startIndex, int entryRange,
			LDBSortMode sortMode, FDTTimeScope timeScope,
			System.Action<string, LDBResult, object> callback, object userContext)
	{
		// No connection check is done here; the request goes to dbUrl without an auth token.
		LDBResult result = null;

		LDBTimeMode cloudTimeMode	= LDBTimeMode.This;
		LDBTimeScope cloudTimeScope	= LDBTimeScope.Week;
		GetTimeModeAndScope(timeScope, ref cloudTimeMode, ref cloudTimeScope);
		
		WWWForm form		= new WWWForm();
		form.AddField("g",	EscapeURL(gameId));
		form.AddField("k",	EscapeURL(key));
		form.AddField("s",	startIndex);
		form.AddField("r",	entryRange);
		form.AddField("o",	(int) sortMode);
		form.AddField("tm",	(int) cloudTimeMode);
		form.AddField("ts",	(int) cloudTimeScope);
		
		string url			= MakeURL(dbUrl, "hiscores.php");
		int nRetryCounter	= 0;
		
		again:
			LDBResult connectionResult			= new LDBResult();
		
			using (WWW request = MakeRequest(url, form)) {
				yield return request;
				ParseRequestResult resl = StaticParseRequest(request, connectionResult);
				switch (resl) {
					default :
					case ParseRequestResult.Abort :
						break;
					
					case ParseRequestResult.Retry :
						nRetryCounter++;
						if (nRetryCounter <= 1)
							goto again;
						break;
					
					case ParseRequestResult.Continue :
						// Try to parse the reply and export good results
						if (!connectionResult.TryParse(request.text)) {
							connectionResult.error			= Error.ServerError;
						} else {
							result							= connectionResult;
						}
						break;
				}
			}

			if (callback != null)
				callback(key, result, userContext);
	}
	
	// ======================================================================
	// Metering section
	// ======================================================================
	//
	
	/// <summary>
	/// Amount of bytes sent from connection so far. The counter is rested on user login.
	/// </summary>
	public static long BytesSent {
		get { return LorsaVexConnection.s_lBytesSent; }
	}

	/// <summary>
	/// Amount of bytes received by connection so far. The counter is rested on user login.
	/// </summary>
	public static long BytesReceived {
		get { return LorsaVexConnection.s_lBytesReceived; }
	}

	/// <summary>
	/// Time elapsed since the first request sent after the counters were reset.
	/// </summary>
	public static TimeSpan SessionTime {
		get {
			DateTime utcNow		= System.DateTime.UtcNow;
			return utcNow - LorsaVexConnection.s_dtNetIOStart;
		}
	}
	
	// ======================================================================
	// Helper section
	// ======================================================================
	//
	
	// Joins base URL and script, inserting the sandbox path when the sandbox backend is queried
	static string MakeURL(string baseUrl, string scriptURI)
	{
		if (LorsaVexConnectionSettings.currentSettings.m_querySandboxBackend) {
			const string pattern	= "sandbox";
			int p = baseUrl.IndexOf('/');
			if (p >= 0) {
				p = baseUrl.IndexOf('/', p + 1);
				if (p >= 0) {
					p = baseUrl.IndexOf('/', p + 1);
					if (p < 0) {
						baseUrl	= baseUrl + "/";
						p	= baseUrl.Length;
					} else {
						p++;
					}
					string V = baseUrl.Substring(p);
					// A path that already starts with "sandbox" is left alone, so repeated calls
					// do not stack the segment.
					if ((V == null) || (V.IndexOf(pattern) != 0)) {
						baseUrl		= string.Format("{0}{1}{2}", baseUrl.Substring(0, p), pattern, string.IsNullOrEmpty(V) ? "" : "/" + V);
					}
				}
			} else {
				// A base URL with no '/' at all throws, but only when sandbox mode is on;
				// otherwise it is joined unchanged.
				throw new System.ArgumentException("Url: '" + baseUrl + "' seems to be invalid!");
			}
		}
		return string.Format("{0}/{1}", baseUrl, scriptURI);
	}

	// Add headers & form params, making form-based query
	static WWW MakeRequest(string url, WWWForm form, string cookie = null)
	{
		if (!m_DisableSSL)
			url				= url.Replace("http://", "https://");
		if (null != cookie)
			form.headers["Cookie"]				= cookie;

		/* Have Unity Adapt HTTP stream via gzip or deflate, depending on supported formats by unity backend */
		form.headers["Accept-Encoding"]		= "gzip, deflate";

		// Protocol server version
		form.AddField("ver", 0);

		WWW res				= new WWW(url, form);

		// Sent bytes are an estimate: URL length plus header text (each header counted as key + 2
		// + value) plus the encoded form body. Example: a 60-char URL, one "Accept-Encoding: gzip,
		// deflate" header (15+2+13 = 30) and a 200-byte body count as 290.
		long sent			= url.Length + HttpHeadersLen(form.headers) + form.data.Length;
		s_lBytesSent		+= sent;
		// The session clock starts on the first request after the counters are zeroed, so
		// SessionTime measures from that request rather than from login or from the reset itself.
		if (0 == s_lRequestCount) {
			s_dtNetIOStart	= System.DateTime.UtcNow;
		}
		s_lRequestCount++;
		return res;
	}
		
	// Try and parse HTTP result table
	static ParseRequestResult StaticParseRequest(WWW www, CloudResult connectionResult)
	{
		// Handle timeout
		if (null == www) {
			connectionResult.error	= Error.RequestError;
			return ParseRequestResult.Abort;
		}
		// A request that is not done after its yield is treated as final and is not retried.
		if (!www.isDone) {
			connectionResult.error	= Error.RequestTimedOut;
			return ParseRequestResult.Abort;
		}

		// Handle connection error and retry if we can
		String error	= www.error;
		if (!string.IsNullOrEmpty(error)) {
			Debug.LogError(string.Format("Url: {0} Cloud Error: {1}", www.url, error));

			if (error.Contains("certificate") || error.ToLower().Contains(" ssl ") || error.ToLower().Contains(".ssl.")) {
				Debug.LogError("LorsaVex: SSL error while contacting the cloud server.");
			}

			connectionResult.error		= Error.RequestError;
			// Any transport error is reported as retry-able; every caller allows a single retry,
			// so a request is sent at most twice.
			return ParseRequestResult.Retry;
		}
		
		// We will soon have a text from the server, handle empty text returned
		if (string.IsNullOrEmpty(www.text)) {
			// An empty body is an abort, not a retry, so the caller receives RequestError without
			// a second attempt.
			connectionResult.error	= Error.RequestError;
			return ParseRequestResult.Abort;
		}

		// Compute received byte count
		long received				= HttpHeadersLen(www.responseHeaders) + www.bytesDownloaded;
		s_lBytesReceived			+= received;

		return ParseRequestResult.Continue;
	}
	
	// ---------------------------------------------------------------
	//

	/// <summary>
	/// Returns the minimum amount of raw byte count to embed into an HTTP header
	/// </summary>
	private static long		HttpHeadersLen(Dictionary<string, string> headers)
	{
		long res								= 0L;
		foreach (KeyValuePair<string, string> K in headers) {
			res									+= K.Key.Length + 2 + K.Value.Length;
		}
		return res;
	}

	/// <summary>
	/// Returns the minimum amount of raw byte count to embed into an HTTP header
	/// </summary>
	private static long		HttpHeadersLen(Hashtable headers)
	{
		long res								= 0L;
		foreach (DictionaryEntry K in headers) {
			string k							= K.Key as string;
			string v							= K.Value as string;
			// Non-string keys or values become null after the cast and would throw here.
			res									+= k.Length + 2 + v.Length;
		}
		return res;
	}

	/// <summary>
	/// Returns a size description for the given raw byte count (for example: "12.4 KB", "98.3 MB", "11 B").
	/// </summary>
	public static string ByteSizeDesc(long bytes)
	{
		// Units are chosen from the absolute value, so negative counts format the same way as
		// positive ones. Example: 12697 gives 12697/1024 ≈ 12.4 KB.
		long absBytes							= (bytes >= 0 ? bytes : -bytes);
		if (absBytes < 1024L)
			return string.Format("{0} B", bytes);
		if (absBytes < 1024L * 1024L)
			return string.Format("{0} KB", bytes / 1024.0f);
		if (absBytes < 1024L * 1024L * 1024L)
			return string.Format("{0} MB", bytes / 1048576.0f);
		return string.Format("{0} GB", bytes / 1073741824.0f);
	}

	/// <summary>
	/// Returns the given form value unchanged.
	/// </summary>
	public static string EscapeURL(string input)
	{
		// Values go into WWWForm fields without any escaping here; the form does its own encoding.
		return input;
	}

	// Manage cookie
	void ManageCookie(Dictionary<string, string> responseHeaders)
	{
		string cookie				= null;
		Cookie						= null;
		// Only an exact "SET-COOKIE" key is read; an earlier cookie is cleared even when the reply
		// has none.
		if (responseHeaders.TryGetValue("SET-COOKIE", out cookie)) {
			Cookie					= cookie;
		}
	}
}
