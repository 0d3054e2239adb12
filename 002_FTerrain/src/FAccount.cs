using System;
using System.Collections.Generic;
using System.Collections;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
public sealed class FAccount : FAccountBase {
	private LorsaVexConnection cloudConnection = null;
	private FAccountSendQueue m_SendQueue = null;

	public long m_LastSyncTimeBinUtc = 0;

	private static float loginStartTime = 0;
	
	override public FAccountsManager.ConnStatus ConnectionType {
		get {
			return FAccountsManager.ConnStatus.Online;
		}
	}

	// make sure online accounts indicate correctly that they should save in "normal once a day" save chain and favor "Last Sent DateTime" over "Last Played DateTime"
	protected override bool Internal_HashEverLoggedInOnline {
		get {
			return true;
		}
	}
	
	public FAccount () {
		cloudConnection = new LorsaVexConnection(FAccountsManager.sharedManager.GameIdentifier);
		m_SendQueue = new FAccountSendQueue(this);
	}

	[XmlIgnore]
	public System.DateTime LastSyncTime {
		get {
			return DateTime.FromBinary(m_LastSyncTimeBinUtc).ToLocalTime();
		}
		set {
			m_LastSyncTimeBinUtc = value.ToUniversalTime().ToBinary();
		}
	}

	#region internal setters for linked account sync
	
	protected override void SetUserAlias (string alias) {
		base.SetUserAlias (alias);
		
		if (isLinked) { // <- linked account should always be here, include failure case for safety!
			linkedAccount.Value.UserAlias = alias;
		}
	}
	
	protected override void SetUserID(string uid) {
		base.SetUserID (uid);

		if (isLinked) { // <- linked account should always be here, include failure case for safety!
			linkedAccount.Value.linkedAccount.Value = this;
		}
	}
	
	public override void SetPassword (string password, bool isPlainText, bool isTemporaryPassword) {
		base.SetPassword (password, isPlainText, isTemporaryPassword);

		if (isLinked) { // <- linked account should always be here, include failure case for safety!
			linkedAccount.Value.SetPassword(password, isPlainText, isTemporaryPassword);
		}
	}
	
	public override bool RemoveFromPool () {
		if (base.RemoveFromPool ()) {
			// our linked account might be in the same pool
			// e.g. FAccountsManager.sharedManager.accounts
			if (isLinked) {
				linkedAccount.Value.RemoveFromPool(); // easy, no recursion!
			}
			
			return true;
		}
		return false;
	}
	
	override public string DeviceID {
		set {
			base.DeviceID = value;

			if (isLinked) { // <- linked account should always be here, include failure case for safety!
				linkedAccount.Value.DeviceID = DeviceID;
			}
		}
		get {
			return base.DeviceID;
		}
	}
	
	#endregion
	
	#region shadow account linking

	/// <summary>
	/// Links this online account to an offline shadow and merges shadow data into it. Returns false
	/// for a null shadow, for this account itself, or when the shadow's offline data fails to load;
	/// otherwise it saves all accounts and returns true.
	/// </summary>
	public bool LinkToShadowAccount(FAccountShadow shadow) {
		if (shadow == null || (object)shadow == (object)this) {
			return false;
		}

		if (shadow.LoadOfflineGameData() != LorsaVex.Error.OperationSuccess) {
			return false;
		}

		// when shadow assigned to a guest account and online account to pass DELETED GUEST
		bool isShadowAccountObsolete = false;
		FAccountShadow previousShadow = shadow;

		// When already linked, the shadow we hold now is the one kept by default and the passed
		// shadow becomes the source of data to merge in.
		if (isLinked) {
			previousShadow = linkedAccount.ShadowAccount; // <- do NOT call own SHADOW here because we are an ONLINE account
		}

		// A different shadow with a different user ID means two data sets must be merged. The same
		// shadow, or one with the same ID, leaves nothing to merge, so shadow is set to null
		// below.
		if ((object)previousShadow != (object)shadow && previousShadow.UserID.CompareTo(shadow.UserID) != 0) {
			// we have a guest previousShadow linked to us and another shadow which is not the default account --> purge guest account and replace with new shadow
			if (!shadow.IsDefaultAccount && previousShadow.isTemporaryAccount) {
				Debug.Log (string.Format("Online account '{0}' <b>shadow merge</b>: '{1}' -> '{2}'", UserAlias, previousShadow.UserAlias, shadow.UserAlias));

				// The guest is unlinked first so that removing it later does not reach back into
				// this account through the mutual link.
				previousShadow.linkedAccount.Value = null; // break tick tack to avoid recursion!

				// now decide which shadow to go on with.
				FAccountShadow swap = previousShadow;
				previousShadow = shadow;
				shadow = swap;

				isShadowAccountObsolete = true;
			}
			else {
				Debug.Log (string.Format("Online account '{0}' <b>shadow merge</b>: '{1}' -> '{2}'", UserAlias, shadow.UserAlias, previousShadow.UserAlias));
			}

			// The kept shadow now stands for a merged, real account, so it stops being temporary.
			previousShadow.isTemporaryAccount = false;
		}
		else {
			shadow = null;
		}

		// clone our stuff magic
		previousShadow.UserAlias = UserAlias;
		previousShadow.SetPassword (PasswordHash, false, UsesTemporaryPassword);
		linkedAccount.Value = previousShadow;

		// make our link magic formula mutual l.<->r.
		previousShadow.linkedAccount.Value = this;

		// now transfer data from the other shadow into the linked one
		if (shadow != null) {
			// Each datum of the losing shadow goes through the client merge rules, so newer values
			// win and losing values may be queued for upload.
			foreach (var datum in shadow.GameDataCache) {
				ClientMergeDatum(datum, null);
			}
			
			// only clear account when !isShadowAccountObsolete
			if (!isShadowAccountObsolete) {
				// clear account !
				shadow.ClearGameData ();
				
				// if our target account is default account we need to change something so we can skip default account creation the next time app starts
				if (shadow.IsDefaultAccount) {
					// note: we may save some space later but for now we would like to keep data sanity and availibility
					shadow.UserAlias = "Guest";
					Debug.Log (string.Format ("<b>From now on default account's alias will be '{0}'</b>", shadow.UserAlias));
				}
			} else {
				shadow.RemoveFromPool();
			}
		}

		FAccountsManager.sharedManager.SaveAccounts (false);
		
		// no error occured
		return true;
	}
	
	private void EnforceLinkToShadowAccount () {
		if (isLinked) {
			return;
		}

		var shadow = GetShadow ();
		if (! LinkToShadowAccount(shadow)) {
			Debug.LogError(string.Format("Could not enforce shadow link for online account: '{0}'", UserAlias));
		}else{
			Debug.Log(string.Format("Online account '{0}' linked to shadow account '{1}' isTemporary: {2}", UserAlias, shadow.UserAlias, shadow.isTemporaryAccount));
		}
	}

	/// <summary>
	/// Creates a new temporary shadow whose user ID is not yet taken by any shadow. Returns null
	/// when creation fails.
	/// </summary>
	private FAccountShadow GetShadow() {
		FAccountShadow shadow = null;
		// Caps the search for a free ID at 50 attempts, after which an exception is thrown instead
		// of looping forever.
		int sanity = 50;
		
		string userId = UserID;
		while (true) {
			// On a taken ID the next attempt uses the user ID plus a random suffix. Random.Range
			// on ints excludes its upper bound, so the suffix lies in 65535..131069, e.g.
			// "abc(70000)".
			shadow = FAccountsManager.sharedManager.FindShadowAccountByID(userId);
			if (shadow != null) {
				userId = string.Format ("{0}({1})", UserID, UnityEngine.Random.Range(ushort.MaxValue, ushort.MaxValue * 2));
				if (--sanity <= 0) {
					throw new Exception(string.Format("Could not enforce link to shadow account for online account '{0}'", UserAlias));
				}
			}
			else {
				break;
			}
		}

		// The loop only exits once no shadow was found, so this is always reached with null and
		// always creates a new shadow.
		if (shadow == null) {
			shadow = FAccountsManager.sharedManager.CreateShadowAccount (userId);
			if (shadow != null) {
				shadow.isTemporaryAccount = true;
			}
		}
		
		// in case we could not create an offline version for our pretty loved and undespicable online account
		if (shadow == null) {
			Debug.LogError(string.Format("Could not create shadow account: '{0}'", UserAlias));
			return null;
		}

		return shadow;
	}

	#endregion

	#region login and cloud connection
	
	override protected void DoLogin(System.Action<LorsaVex.Error> callback) {

		// A shadow link must exist before login because all game data lives in the shadow. Without
		// it login fails at once.
		EnforceLinkToShadowAccount();
		
		if (!isLinked) {
			if (callback != null) {
				Debug.LogError("Bug");
				callback(LorsaVex.Error.OperationFailed);
			}
			return;
		}

		base.DoLogin (delegate(LorsaVex.Error result) {
			// finish up login by doing cloud connection specific stuff
			FinishLogin(result, callback);
		});

	}
	
	/// <summary>
	/// Runs only after the base login succeeds. It then signs in to the cloud and takes on the
	/// server's user ID, alias, mail and password flags.
	/// </summary>
	private void FinishLogin(LorsaVex.Error error, System.Action<LorsaVex.Error> callback) {

		if (error == LorsaVex.Error.OperationSuccess) {
			// the stopwatch where we take how long we are taking to retrieve & upload our data
			loginStartTime = Time.unscaledTime;

			FAccountsManager.sharedManager.StartCoroutine(
				cloudConnection.RawLogin(UserAlias, PasswordHash, UsesTemporaryPassword, delegate(LorsaVexConnection conn, LorsaVex.HashTableResult result, object context) {
					// take user's real userId and alris (user alias is immutable except by security shit later)
					if (result.error == LorsaVex.Error.OperationSuccess) {
						string newUserAlias, newUserId;
						result.hashTable.TryGetValue("uid", out newUserId);
						result.hashTable.TryGetValue("ua", out newUserAlias);
						// Missing values keep the local ID or alias rather than overwriting it
						// with empty text.
						if (! string.IsNullOrEmpty(newUserId)) {
							UserID = newUserId;
						}else{
							Debug.LogError(string.Format("Online account '{0}' has not received any user userid during login.", UserAlias));
						}
						
						if (! string.IsNullOrEmpty(newUserAlias)) {
							UserAlias = newUserAlias;
						}else{
							Debug.LogError(string.Format("Online account '{0}' has not received any user alias during login.", UserAlias));
						}
						
						// update email of the user
						string userMail;
						result.hashTable.TryGetValue("uml", out userMail);
						if (! string.IsNullOrEmpty(userMail)) {
							// A mail made of optional F plus hex digits at the game's own domain
							// counts as a generated default address, not one the user entered.
							// HasDefaultMail gates password requests and social linking below.
							var match = Regex.Match(userMail, @"^F{0,1}[0-9A-Fa-f]+\@dorvelin\.it$");
							HasDefaultMail = match != null && match.Success;
							if (Debug.isDebugBuild) {
								Debug.Log(string.Format("Online account '{0}' has mail '{1}' HasDefaultMail : {2}", UserAlias, userMail, HasDefaultMail));
							}
						}else{
							Debug.LogError(string.Format("Online account '{0}' has not received any user mail during login.", UserAlias));
						}

						string hasSavedPassword, hasSavedTemporaryPassword;
						result.hashTable.TryGetValue("hasp", out hasSavedPassword);
						HasPasswordStored = LorsaVex.CloudResult.IsSetAndTrue(hasSavedPassword);
						result.hashTable.TryGetValue("hastp", out hasSavedTemporaryPassword);
						HasTmpPasswordStored = LorsaVex.CloudResult.IsSetAndTrue(hasSavedTemporaryPassword);
					}

					// call callback finally let caller know about our success or failure
					if (callback != null) {
						// The callback gets the cloud login result. A failure here still leaves
						// the base login state in place.
						callback(result.error);
					}
				}
			));
		}
		else if (callback != null) {
			callback (error);
		}
	}
	
	internal override void OnLoggedIn (System.Action<LorsaVex.Error> callback) {
		if (isLinked) {
			linkedAccount.Value.IsLoggedIn = true;
		}
		
		base.OnLoggedIn (callback);
	}

	#endregion

	#region data exchange

	/// <summary>
	/// Order matters: the base loads first, then the shadow's offline data, then online data, which
	/// is merged over the shadow. A shadow load failure is only logged, so online data still loads
	/// onto whatever the shadow holds.
	/// </summary>
	internal override void Internal_LoadGameData (System.Action<LorsaVex.Error> callback) {
		EnforceLinkToShadowAccount();

		if (! isLinked) {
			if (callback != null) {
				callback(LorsaVex.Error.OperationFailed);
			}
			return;
		}

		// load all data from shadow first and then go for online data
		base.Internal_LoadGameData (delegate(LorsaVex.Error baseError) {
			if (baseError == LorsaVex.Error.OperationSuccess) {
				linkedAccount.Value.Internal_LoadGameData(delegate(LorsaVex.Error err) {
					if (err != LorsaVex.Error.OperationSuccess) {
						Debug.LogError(string.Format("Shadow account '{0}' could not load game data. {1}", UserAlias, err));
					}
					
					LoadOnlineData(delegate(LorsaVex.Error onlineErr) {
						if (callback != null) {
							callback(onlineErr);
						}
					});
				});
			}
			else if (callback != null) {
				callback(baseError);
			}
		});
	}

	protected override void Internal_OnLoggedInWithDataLoaded () {
		base.Internal_OnLoggedInWithDataLoaded ();

		// Login duration in unscaled seconds since loginStartTime, so pausing or time scaling does
		// not skew it.
		SetStatDouble("_llt", Time.unscaledTime - loginStartTime, LorsaVex.GameDatumMergeCondition.Always, LorsaVex.GDBSetMode.Overwrite);
	}

	/// <summary>
	/// Loads global public, then global private, then game scope. Each stage starts only after the
	/// previous one succeeds, and the first error ends the chain. Without a link the callback is
	/// never called.
	/// </summary>
	private void LoadOnlineData (System.Action<LorsaVex.Error> callback) {
		Debug.Log (string.Format("'{0}': Loading Online Game Data", UserAlias));
		if (!isLinked) {
			Debug.LogError("LoadOnlineGameData isLinked == false!");
			return;
		}
		
		LoadOnlineGPubData (delegate(LorsaVex.Error gpuberr) {
			if (gpuberr == LorsaVex.Error.OperationSuccess) {
				LoadOnlineGPvtData (delegate(LorsaVex.Error gpvterr) {
					if (gpvterr == LorsaVex.Error.OperationSuccess) {
						LoadOnlineGameData (callback);
					}
					else if (callback != null) {
						callback (gpvterr);
					}
				});
			}
			else if (callback != null) {
				callback (gpuberr);
			}
		});
	}
	
	/// <summary>
	/// Downloads string values first, then int values, in that order. The callback fires once,
	/// after the int download or on the first error. An unexpected value type is reported as
	/// BadRequest.
	/// </summary>
	private void LoadOnlineGPubData (System.Action<LorsaVex.Error> callback) {
		Debug.Log (string.Format("'{0}': Loading Online GPub Data", UserAlias));
		if (!isLinked) {
			Debug.LogError("LoadOnlineGPubData isLinked == false!");
			return;
		}
		
		FAccountsManager.sharedManager.StartCoroutine (
			cloudConnection.DownloadAllValuesGlobalPublic (
				UserID, 
				LorsaVex.GDBValueType.String, 
				delegate(LorsaVexConnection conn, LorsaVex.GDBValueType type, LorsaVex.GDBResult result, object context) {
			LorsaVex.Error err = result.error;
					if (err == LorsaVex.Error.OperationSuccess) {
						if (type == LorsaVex.GDBValueType.String) {
							MergeOnlineDataWithShadowData(result.gameData, type, LorsaVex.GameDatumScope.GlobalPublic);
							
							// switch success case to integer
							FAccountsManager.sharedManager.StartCoroutine (
								cloudConnection.DownloadAllValuesGlobalPublic (
									UserID, 
									LorsaVex.GDBValueType.Int, 
									delegate(LorsaVexConnection conn2, LorsaVex.GDBValueType type2, LorsaVex.GDBResult result2, object context2) {
								LorsaVex.Error err2 = result2.error;
								if (err2 == LorsaVex.Error.OperationSuccess) {
									if (type2 == LorsaVex.GDBValueType.Int) {
										MergeOnlineDataWithShadowData(result2.gameData, type2, LorsaVex.GameDatumScope.GlobalPublic);
									}
									else {
										err2 = LorsaVex.Error.BadRequest;
									}
								}
								
								if (callback != null) {
									callback(err2);
								}
							})
							);
							
							// The int download's callback reports the result, so returning here
							// keeps the callback from firing twice.
							return;
						}
						else if (callback != null) {
							callback(LorsaVex.Error.BadRequest);
						}
					}
					else if (callback != null) {
						callback(err);
					}
				}
			));
	}
	
	private void LoadOnlineGPvtData (System.Action<LorsaVex.Error> callback) {
		Debug.Log (string.Format("'{0}': Loading Online GPvt Data", UserAlias));
		if (!isLinked) {
			Debug.LogError("LoadOnlineGPvtData isLinked == false!");
			return;
		}
		
		FAccountsManager.sharedManager.StartCoroutine (
			cloudConnection.DownloadAllValuesGlobalPrivate (
				UserID, 
				LorsaVex.GDBValueType.String, 
				delegate(LorsaVexConnection conn, LorsaVex.GDBValueType type, LorsaVex.GDBResult result, object context) {
			LorsaVex.Error err = result.error;
					if (err == LorsaVex.Error.OperationSuccess) {
						if (type == LorsaVex.GDBValueType.String) {
							MergeOnlineDataWithShadowData(result.gameData, type, LorsaVex.GameDatumScope.GlobalPrivate);
							
							// switch success case to integer
							FAccountsManager.sharedManager.StartCoroutine (
								cloudConnection.DownloadAllValuesGlobalPrivate (
									UserID, 
									LorsaVex.GDBValueType.Int, 
									delegate(LorsaVexConnection conn2, LorsaVex.GDBValueType type2, LorsaVex.GDBResult result2, object context2) {
								LorsaVex.Error err2 = result2.error;
								if (err2 == LorsaVex.Error.OperationSuccess) {
									if (type2 == LorsaVex.GDBValueType.Int) {
										MergeOnlineDataWithShadowData(result2.gameData, type2, LorsaVex.GameDatumScope.GlobalPrivate);
									}
									else {
										err2 = LorsaVex.Error.BadRequest;
									}
								}
								
								if (callback != null) {
									callback(err2);
								}
							})
							);
							
							return;
						}
						else if (callback != null) {
							callback(LorsaVex.Error.BadRequest);
						}
					}
					else if (callback != null) {
						callback(err);
					}
				}
			));
	}
	
	private void LoadOnlineGameData (System.Action<LorsaVex.Error> callback) {
		FAccountsManager.sharedManager.StartCoroutine (
			cloudConnection.DownloadAllValues (
				UserID, 
				LorsaVex.GDBValueType.String, 
				delegate(LorsaVexConnection conn, LorsaVex.GDBValueType type, LorsaVex.GDBResult result, object context) {
			LorsaVex.Error err = result.error;
					if (err == LorsaVex.Error.OperationSuccess) {
						if (type == LorsaVex.GDBValueType.String) {
							MergeOnlineDataWithShadowData(result.gameData, type, LorsaVex.GameDatumScope.Game);
							
							// switch success case to integer
							FAccountsManager.sharedManager.StartCoroutine (
								cloudConnection.DownloadAllValues (
									UserID, 
									LorsaVex.GDBValueType.Int, 
									delegate(LorsaVexConnection conn2, LorsaVex.GDBValueType type2, LorsaVex.GDBResult result2, object context2) {
								LorsaVex.Error err2 = result2.error;
								if (err2 == LorsaVex.Error.OperationSuccess) {
									if (type2 == LorsaVex.GDBValueType.Int) {
										MergeOnlineDataWithShadowData(result2.gameData, type2, LorsaVex.GameDatumScope.Game);
									}
									else {
										err2 = LorsaVex.Error.BadRequest;
									}
								}
								
								if (callback != null) {
									callback(err2);
								}
							}
							)
							);
							
							return;
						}
						else if (callback != null) {
							callback(LorsaVex.Error.BadRequest);
						}
					}
					else if (callback != null) {
						callback(err);
					}
				}
			)
			);
	}

	/// <summary>
	/// Merges one downloaded batch (one value type and scope) into the shadow. It also uploads
	/// shadow values the server lacks and queues newer local values. It throws when not linked.
	/// </summary>
	private void MergeOnlineDataWithShadowData (List<LorsaVex.GameDatum> gameData, LorsaVex.GDBValueType type, LorsaVex.GameDatumScope scope) {
		if (!isLinked) {
			throw new InvalidOperationException("Merging online data with shadow data is only possible when account is linked!");
		}

		// we assume game data has been loaded for shadowservers should close the gap to send data which have never been sent
		var shadowAccount = linkedAccount.ShadowAccount;
		if (shadowAccount.CanGet) {
			// remove too old entries which could never be sent from cache
			var removed = shadowAccount.GameDataCache.RemoveAll(dd => dd != null && dd.IsTooOld);
			if (removed > 0) {
				Debug.Log("Removed " + removed + " <b>too old entries</b>");
				shadowAccount.SaveGameData(false);
			}

			// local versions of server data searched already loaded
			LorsaVex.GameDatum localDatum = null;

			// check server reset before sending the never sent data
			if (type == LorsaVex.GDBValueType.String) {
				var resetDatum = gameData.Find(dat => dat != null && dat.key.CompareTo("rst") == 0);
				if (resetDatum != null) {
					var localResetDatum = shadowAccount.GetDatum("rst", type, (int)scope);
					// A differing or missing local token means the server data was reset. Local
					// data of this scope, of any type, is folded into the download list, keeping
					// the newer timestamp per key, and the shadow is cleared. Data of other scopes
					// is merged back under its own scope. The server list then
					// becomes the full data set.
					if (localResetDatum == null || resetDatum.value.CompareTo(localResetDatum.value) != 0) {
						Debug.Log(string.Format("Account '{0}' <b>server reset!</b> reset token: {1}\nscope: {2}, local reset token: {3}",
						                        UserAlias, resetDatum.value, scope, localResetDatum != null ? localResetDatum.value : "null")
						          );


						// decied which data to be transfered to server
						var otherScopeData = new List<LorsaVex.GameDatum>();
						foreach (var datum in shadowAccount.GameDataCache) { // <- a reverse iteration is not required because we are calling Add(datum) not Remove(datum)
							if (datum == null) continue;
							if (datum.scope != scope) {
								otherScopeData.Add(datum);
								continue;
							}

							localDatum = gameData.Find(dd => dd != null && dd.keyId == datum.keyId && dd.key.CompareTo(datum.key) == 0);
							if (localDatum == null) {
								gameData.Add(datum);
							}
							else if (localDatum.timestamp < datum.timestamp) {
								localDatum.CopyFrom(datum);
							}
						}

						shadowAccount.ClearGameData();

						foreach (var otherDatum in otherScopeData) {
							DoShadowMerge(otherDatum, otherDatum.scope, shadowAccount);
						}
					}
				}
			}

			// find "never sent" data on shadow 
			foreach (var datum in shadowAccount.GameDataCache) { // <- a reverse iteration is not required because we are calling Add(datum) not Remove(datum)
				// Only data of this batch's type and scope is handled here. The other batches
				// cover the rest.
				if (datum == null || datum.valueType != type || datum.scope != scope) continue;

				// note about local data which can't be found on server:
				// 
				// a) local data is always newer than server so merge those with client merge strategies
				//	  note: client MergeIfWins == server MergeIfWins !
				// b) local data will be sent to server!

				localDatum = gameData.Find(dd => dd != null && dd.keyId == datum.keyId && dd.key.CompareTo(datum.key) == 0);

				if (localDatum != null) {

					// if it was available in cloud then merge it but do NOT send it back because it'll be fetched by local merge procedure
					DoShadowMerge(localDatum, scope, shadowAccount);

					// so remove it from download container!
					gameData.Remove(localDatum);
				}
				else {
					// can't be found on server
					Debug.Log (string.Format("Sending NEVER sent datum: {0}", datum.key));
					// With no callback, game-scope data goes to the send queue and other scopes
					// upload at once.
					SendDatum(datum, null);
				}
			}
		}

		// what is left inside the download container is to be merged with shadow account
		// because shadow account IS the source for all server data after server data is 
		// dowloaded in it's entirety!
		foreach (var datum in gameData) {
			DoShadowMerge(datum, scope);
		}

		// send any "after login -and" data in queue
		SyncProgress (null);
	}

	public void SyncProgress (System.Action<LorsaVex.Error> callback = null) {
		m_SendQueue.Sync (callback);
	}
	
	/// <summary>
	/// On quit nothing is written locally; the account only logs out, which flushes the queue
	/// first. Otherwise saving goes to the shadow, which holds all the data.
	/// </summary>
	override public void SaveGameData (bool onBeforeQuit) {
		if (!onBeforeQuit) {
			EnforceLinkToShadowAccount();

			// save shadow account
			if (isLinked) {
				linkedAccount.Value.SaveGameData(false);
			}
		}
		else {
			// AppQuit
			// also logout from server
			Logout();
		}
	}

	override public void ClearGameData () {
		// clear shadow account and keep the server data!
		if (isLinked) {
			linkedAccount.Value.ClearGameData();
		}
	}

	override protected void DoLogout () {
		if (cloudConnection != null) {
			// send some session info
			var sent = LorsaVexConnection.BytesSent;
			var recv = LorsaVexConnection.BytesReceived;
			var sessiont = LorsaVexConnection.SessionTime;

			Debug.Log (string.Format("<b>LorsaVex Stats</b> Session time: {0}, sent: {1}, received: {2}", sessiont, LorsaVexConnection.ByteSizeDesc(sent), LorsaVexConnection.ByteSizeDesc(recv)));
			
			SetStatDouble("_sdt", sessiont.TotalSeconds, LorsaVex.GameDatumMergeCondition.Always, LorsaVex.GDBSetMode.Overwrite);
			SetStat("_tbs", sent, LorsaVex.GameDatumMergeCondition.Always, LorsaVex.GDBSetMode.Add, LorsaVex.GameDatumScope.Game);
			SetStat("_sbs", sent, LorsaVex.GameDatumMergeCondition.Always, LorsaVex.GDBSetMode.Overwrite, LorsaVex.GameDatumScope.Game);
			SetStat("_tbr", recv, LorsaVex.GameDatumMergeCondition.Always, LorsaVex.GDBSetMode.Add, LorsaVex.GameDatumScope.Game);
			SetStat("_sbr", recv, LorsaVex.GameDatumMergeCondition.Always, LorsaVex.GDBSetMode.Overwrite, LorsaVex.GameDatumScope.Game);
			
			// Logout waits for the sync callback, whatever its result, so queued data is sent
			// while the session is still valid.
			SyncProgress(delegate(LorsaVex.Error e) {
				FAccountsManager.sharedManager.
					StartCoroutine
						( cloudConnection.Logout(UserID, null) );
			});
		}
	}

	#endregion

	#region online account security
	
	/// <summary>
	/// Changes the server password. Without a temporary password the old one must be given and must
	/// match the stored hash. A temporary password serves as the old hash itself. A new password
	/// equal to the current one succeeds without a server call.
	/// </summary>
	public void ChangeOnlinePassword(string oldPlaintextPassword, string newPlaintextPassword, Action<LorsaVex.Error> callback) {
		if (string.IsNullOrEmpty(newPlaintextPassword)) {
			if (callback != null) {
				callback(LorsaVex.Error.BadRequest);
			}
			return;
		}
		
		if (!IsLoggedIn) {
			if (callback != null) {
				callback(LorsaVex.Error.LoginRequired);
			}
			return;
		}
		if (!UsesTemporaryPassword && string.IsNullOrEmpty(oldPlaintextPassword)) {
			if (callback != null) {
				callback(LorsaVex.Error.BadRequest);
			}
			return;
		}
		
		var hashedPsw = LorsaVexSecurity.PasswordHash(newPlaintextPassword);
		string passwordHash = null;
		
		if (UsesTemporaryPassword) {
			passwordHash = PasswordHash;
		}
		else {
			passwordHash = LorsaVexSecurity.PasswordHash(oldPlaintextPassword);
			if (HasPassword && PasswordHash.CompareTo(passwordHash) != 0) {
				// provided password does not match current password
				Debug.Log("<b>ChangeOnlinePassword</b>: Provided password does not match current password.");
				if (callback != null) {
					callback(LorsaVex.Error.AuthenticationFailed);
				}
				return;
			}
		}
		
		if (HasPassword && hashedPsw.CompareTo(PasswordHash) == 0) {
			// no need to do anything because password is the same
			Debug.Log("<b>ChangeOnlinePassword</b>: Provided password matches current password.");
			if (callback != null) {
				callback(LorsaVex.Error.OperationSuccess);
			}
			return;
		}
		
		if (string.IsNullOrEmpty(passwordHash)) {
			if (callback != null) {
				callback(LorsaVex.Error.BadRequest);
			}
			return;
		}
		
		FAccountsManager.sharedManager.StartCoroutine(
			LorsaVexConnection.ChangePassword(
				UserAlias, 
				passwordHash, 
				hashedPsw, 
				UsesTemporaryPassword, 
				delegate(LorsaVex.CloudResult res, object ctx) {
			if (res.error == LorsaVex.Error.OperationSuccess) {
				// The local hash changes only after the server accepts the change, and it is
				// marked as no longer temporary.
				SetPassword(hashedPsw, false, false);
			}
			
			if (callback != null) {
				callback(res.error);
			}
		})
			);
	}
	
	/// <summary>
	/// Needs a stored password. An account with only a generated default mail must supply a real
	/// address for the request to go to.
	/// </summary>
	public void RequestOnlinePasswordChange(string emailIfAccountHasNone, Action<LorsaVex.Error> callback) {
		if (!HasPassword) {
			if (callback != null) {
				callback(LorsaVex.Error.LoginDataRequired);
			}
			return;
		}
		
		if (HasDefaultMail && string.IsNullOrEmpty(emailIfAccountHasNone)) {
			if (callback != null) {
				callback(LorsaVex.Error.InvalidEmailAddress);
			}
			return;
		}
		
		FAccountsManager.sharedManager.StartCoroutine(
			LorsaVexConnection.RequestPasswordChange(UserAlias, PasswordHash, UsesTemporaryPassword, emailIfAccountHasNone, delegate(LorsaVex.CloudResult res, object ctx) {
			if (callback != null) {
				callback(res.error);
			}
		})
			);
	}
	
	public void ActivatePromoCode(string promoCode, Action<LorsaVex.Error> callback) {
		
		if (!IsLoggedIn) {
			if (callback != null) {
				callback(LorsaVex.Error.LoginRequired);
			}
			return;
		}
		
		FAccountsManager.sharedManager.StartCoroutine(
			LorsaVexConnection.ActivatePromoCode(UserID, promoCode, delegate(LorsaVex.CloudResult res, object ctx) {
			if (res.error == LorsaVex.Error.OperationSuccess) {
				// A code that succeeds reloads all game data, so the rewards it grants reach the
				// shadow. The caller sees the reload result, not the code result.
				LoadGameData(delegate(LorsaVex.Error err) {
					if (callback != null) {
						callback(err);
					}
				});
			}
			else if (callback != null) {
				callback(res.error);
			}
		})
			);
	}

	public override void LinkToSocialPlatform (string currentPasswordInPlainText, LorsaVex.IDSignature idSig, System.Action<LorsaVex.Error> callback) {
		if (!IsLoggedIn) {
			if (callback != null) {
				callback(LorsaVex.Error.LoginRequired);
			}
			return;
		}
		
		// A plain-text password is needed unless a temporary password exists, or the account is a
		// frozen fast-register account with a default mail. In those cases the stored hash is sent
		// instead.
		if (string.IsNullOrEmpty(currentPasswordInPlainText) && !UsesTemporaryPassword) {
			if (!IsFrozenFastRegisterAccount || !HasDefaultMail) {
				if (callback != null) {
					callback(LorsaVex.Error.LoginDataRequired);
				}
				return;
			}
		}

		string currentPasswordHash = null;
		if (UsesTemporaryPassword || (IsFrozenFastRegisterAccount && HasDefaultMail)) {
			currentPasswordHash = PasswordHash;
		}
		else {
			currentPasswordHash = LorsaVexSecurity.PasswordHash(currentPasswordInPlainText);
		}
		
		FAccountsManager.sharedManager.StartCoroutine(
			LorsaVexConnection.LinkToSocialPlatform(UserAlias, currentPasswordHash, idSig, delegate(LorsaVex.CloudResult res, object ctx) {
			if (res.error == LorsaVex.Error.OperationSuccess) {
				LastLoginWasThroughSocialPlatform = true;
				// The platform player ID is kept as a private global value keyed by the platform
				// name.
				SetString(idSig.PlatformName, idSig.PlatformPlayerID, LorsaVex.GameDatumScope.GlobalPrivate);
			}
			
			if (callback != null) {
				callback(res.error);
			}
		})
			);
	}

	#endregion
	
	#region data container methods

	/// <summary>
	/// Reading needs only a readable linked shadow. Writing also needs a login, so offline play can
	/// read but not change online data.
	/// </summary>
	public override bool CanGet {
		get {
			bool ok = isLinked && linkedAccount.Value.CanGet;
			if (!ok) {
				Debug.LogError("!CanGet on account: " + UserAlias + " isLinked: " + isLinked + (isLinked ? " linkedAccount.Value.CanSet: " + linkedAccount.Value.CanSet : string.Empty));
			}
			return ok;
		}
	}
	
	public override bool CanSet {
		get {
			bool ok = IsLoggedIn && isLinked && linkedAccount.Value.CanSet;
			if (!ok) {
				Debug.LogError("!CanSet on account: " + UserAlias + " IsLoggedIn: " + IsLoggedIn + " isLinked: " + isLinked + (isLinked ? " linkedAccount.Value.CanSet: " + linkedAccount.Value.CanSet : string.Empty));
			}
			return ok;
		}
	}

	// offline methods	
	public override bool HasKey (string key, LorsaVex.GDBValueType type, int scope = -1) {
		if (CanGet) {
			// just forward request to shadow account as we don't have our own data registry anyway
			return linkedAccount.Value.HasKey(key, type, scope);
		}
		return false;
	}
	
	public override LorsaVex.GameDatum GetDatum(string key, LorsaVex.GDBValueType type, int scope = -1, int keyId = -1) {
		if (!CanGet) {
			return null;
		}
		
		// just forward request to shadow account as we don't have our own data registry anyway
		return linkedAccount.Value.GetDatum(key, type, scope, keyId);
	}

	/// <summary>
	/// Only when the base merge kept the client value is the datum passed to the shadow. If the
	/// shadow then takes it, the stored shadow datum is uploaded. A callback makes the upload
	/// immediate; without one, game-scope data is queued.
	/// </summary>
	public override void ClientMergeDatum (LorsaVex.GameDatum datum, System.Action<LorsaVex.Error, LorsaVex.GameDatumMergeResult> callback) {
		base.ClientMergeDatum (datum, delegate(LorsaVex.Error error, LorsaVex.GameDatumMergeResult mergeResult) {
			if (error == LorsaVex.Error.OperationSuccess && mergeResult == LorsaVex.GameDatumMergeResult.DidNothing) {
				// client data was kept
				// get out from local merge attempt and lets find out if our value should be synced with the cloud
				if (IsLoggedIn) {
					// search all client data and send if we find server is too old to serve any client resume requests
					if (isLinked) {
						linkedAccount.Value.ClientMergeDatum(datum, delegate(LorsaVex.Error shadowError, LorsaVex.GameDatumMergeResult shadowMergeResult) {
							// This tests the outer error, which is always success on this path, so
							// a shadow failure still goes on to the result handling.
							if (error == LorsaVex.Error.OperationSuccess) {
								if (shadowMergeResult == LorsaVex.GameDatumMergeResult.UpdatedLocalValue) {
									// send datum which has just been put on the way to be accepted and update QUEUE
									var ourDatum = linkedAccount.Value.GetDatum(datum.key, datum.valueType, (int)datum.scope, datum.keyId);
									if (callback != null) {
										SendDatum (ourDatum, delegate(LorsaVex.Error sendError) {
											callback(sendError, shadowMergeResult);
										});
									}
									else {
										SendDatum(ourDatum);
									}
								}
								else {
									if (callback != null) {
										callback(shadowError, shadowMergeResult);
									}
								}
							}
							else if (callback != null) {
								callback(shadowError, shadowMergeResult);
							}
						});

						return;
					}

					// A kept client value cannot be synced without a link (OperationFailed) or a
					// login (LoginRequired).
					error = LorsaVex.Error.OperationFailed;
				}
				else {
					error = LorsaVex.Error.LoginRequired;
				}
			}

			if (callback != null) {
				callback(error, mergeResult);
			}
		});
	}

	public override LorsaVex.GameDatumMergeResult ServerMergeDatum (LorsaVex.GameDatum serverDatum) {
		if (isLinked) {
			// delegate to shadow account!
			return DoShadowMerge (serverDatum, serverDatum.scope);
		}
		else {
			return base.ServerMergeDatum (serverDatum); // say hello to client!
		}
	}

	/// <summary>
	/// Merges a server datum into the shadow under the given scope, writing the scope into the
	/// datum. When the shadow discards the server value, the local value is newer and is sent back.
	/// </summary>
	private LorsaVex.GameDatumMergeResult DoShadowMerge (LorsaVex.GameDatum serverDatum, LorsaVex.GameDatumScope scope, FAccountShadow shadow = null) {
		if (shadow == null) {
			shadow = linkedAccount.ShadowAccount;
		}

		if (shadow == null) {
			return LorsaVex.GameDatumMergeResult.Failed;
		}

		serverDatum.scope = scope;
		var mergeResult = shadow.ServerMergeDatum (serverDatum);
		
		// check if shadow account has a locally updated value and send it back to server if we should do that
		// which simply translates to sending merge result UpdatedLocalValue from shadow account
		if (mergeResult == LorsaVex.GameDatumMergeResult.DiscardedRemoteValue) {
			var ourDatum = shadow.GetDatum(serverDatum.key, serverDatum.valueType, (int)serverDatum.scope, serverDatum.keyId);
			SendDatum (ourDatum);
		}

		return mergeResult;
	}

	private void SendDatum (LorsaVex.GameDatum datum, System.Action<LorsaVex.Error> callback = null) {
		// Only game scope is batched by the queue. Other scopes, and any send that needs a
		// callback, are uploaded at once as a single-item list.
		if (callback != null || datum.scope != LorsaVex.GameDatumScope.Game) {
			SendData (datum.scope, new List<LorsaVex.GameDatum>{datum}, callback);
		}
		else {
			// add to queue which is especially GameDatumScope.Game cpable!
			m_SendQueue.Add (datum);
		}
	}

	/// <summary>
	/// Uploads a list under one scope; every datum is assumed to share it. Other scope values start
	/// no upload and never call the callback.
	/// </summary>
	public void SendData (LorsaVex.GameDatumScope scope, List<LorsaVex.GameDatum> data, System.Action<LorsaVex.Error> callback) {
		switch (scope) {
		case LorsaVex.GameDatumScope.Game:
			FAccountsManager.sharedManager
				.StartCoroutine(
					cloudConnection
						.UploadValues(
							UserID, data,
							(conn, result, context) => { HandleSendDatumResult(data, conn, result, context, callback); }
							)
						);
			break;
			
		case LorsaVex.GameDatumScope.GlobalPublic:
			FAccountsManager.sharedManager
				.StartCoroutine(
					cloudConnection
						.UploadValuesGlobalPublic(
							UserID, data,
							delegate(LorsaVexConnection conn, LorsaVex.HashTableResult result, object context) { HandleSendDatumResult(data, conn, result, context, callback); }
							)
						);
			break;
			
		case LorsaVex.GameDatumScope.GlobalPrivate:
			FAccountsManager.sharedManager
				.StartCoroutine(
					cloudConnection
						.UploadValuesGlobalPrivate(
							UserID, data,
							delegate(LorsaVexConnection conn, LorsaVex.HashTableResult result, object context) { HandleSendDatumResult(data, conn, result, context, callback); }
							)
						);
			break;
		}
	}

	private void HandleSendDatumResult (List<LorsaVex.GameDatum> data, LorsaVexConnection conn, LorsaVex.HashTableResult result, object context, System.Action<LorsaVex.Error> callback) {
		// error handling
		if (result.error != LorsaVex.Error.OperationSuccess) {
			if (data.Count > 0) {	// unclear if safety measure is needed here....
				if (result.error == LorsaVex.Error.LoginRequired) {
					Debug.LogWarning("HandleSendDatumResult: <b>Account Login Session Expired</b> (logged in form another device?)\nForcing Offline Mode.");
					// LoginRequired during a send means the session was taken over, so the manager
					// switches to offline mode.
					FAccountsManager.sharedManager.ForceOfflineMode(null, true);
				}

				Debug.LogError(string.Format("HandleSendDatumResult: Could not send key '{0}' to '{1}'. Error: {2}.",
				                             data[0].key,
				                             data[0].value,
				                             result.error
				                             )
				               );
			}
			else {
				Debug.LogError(string.Format("HandleSendDatumResult: Could not send data, and data array is empty. this is strange, please report.")
				               );
			}
		}
		else {
			// The sync time is stored in UTC binary form and changes only on success. LastSyncTime
			// converts it to local time on read.
			m_LastSyncTimeBinUtc = DateTime.UtcNow.ToBinary();
		}
		
		// local success case handling
		bool needsSave = false;
		// Every datum is told the result, success or error, so each can update its own sent state.
		// Only real changes lead to a save.
		for (int i = 0; i < data.Count; ++i) {
			if (data[i].ApplyChangesAfterServerResult(result.error)) {
				needsSave = true;
			}
		}
		
		// only save if we really have a datum in GameDataCache which has been changed
		if (needsSave) {
			SaveGameData(false);
		}
		
		// on success on error we always need to let caller know
		if (callback != null) {
			callback(result.error);
		}
	}

	#endregion
	
	#region rankings
	
	/// <summary>
	/// Empty key or value returns null rankings at once. Range and sort mode pass through to the
	/// server.
	/// </summary>
	public override void GetRanking(string key, string value, FDTTimeScope timeScope, Action<string, List<LorsaVex.Ranking>> callback, int range = 5, LorsaVex.LDBSortMode sortMode = LorsaVex.LDBSortMode.HighestValueFirst) {
		if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value)) {
			if (callback != null) {
				callback(key, null);
			}
			return;
		}
		
		FAccountsManager.sharedManager
			.StartCoroutine(
				Internal_GetRanking(key, value, range, sortMode, timeScope, callback)
				);
	}

	/// <summary>
	/// First asks which host holds the score key, then asks that host for the ranking. Both
	/// routines are driven inline so the callbacks have run before the next step reads their
	/// results.
	/// </summary>
	private IEnumerator Internal_GetRanking(string key, string value, int range, LorsaVex.LDBSortMode sortMode, FDTTimeScope timeScope, Action<string, List<LorsaVex.Ranking>> callback) {
		Dictionary<string, string> key2host = null;

		IEnumerator routine = cloudConnection
			.WhereIsKey(UserID, key, LorsaVex.GDBKeyType.Score, delegate(LorsaVexConnection conn, LorsaVex.Error err, Dictionary<string, string> foundKey2host) {
				if (foundKey2host != null) {
					key2host = foundKey2host;
				}
			});
		while (routine.MoveNext()) {
			yield return routine.Current;
		}

		if (key2host != null && key2host.ContainsKey(key)) {
			routine = cloudConnection
				.GetRanking(UserID, key2host[key], key, value,
				            range, sortMode, timeScope, 
				            delegate(LorsaVexConnection conn2, string keyShortOrLong, LorsaVex.LDBResult res, object context) {
					// show our own current alias in the ranking
					if (res != null && res.ranking != null) {
						int count = res.ranking.Count;
						LorsaVex.Ranking ranking;

						for (int i = 0; i < count; ++i) {
							ranking = res.ranking[i];
							// Ranking entries for this user show the local alias. The entry is
							// written back so the change holds even if Ranking is a value type.
							if (UserID.Equals(ranking.userId) && UserAlias.CompareTo(ranking.userAlias) != 0) {
								ranking.userAlias = UserAlias;
								res.ranking[i] = ranking;
							}
						}
					}

					if (callback != null) {
						callback(keyShortOrLong, res != null ? res.ranking : null);
					}
				});
			while (routine.MoveNext()) {
				yield return routine.Current;
			}
		}
		else {
			Debug.LogError(string.Format("Key '<b>{0}</b>' location could not be retrieved", key));
			if (callback != null) {
				callback(key, null);
			}
		}
	}

	#endregion
}
