/*
 * Holds an offline account's game data in memory as a list of GameDatum, stored as an XML string
 * through FAccDataManagement's encrypted save and load calls. The list is read from storage only
 * after the base account load succeeds, and it is written back on explicit saves, on clears and
 * whenever a client or server merge reports an updated local value. Client merges keep a master
 * datum alongside numbered append datums and feed each append back into its master. The account
 * can also register and link an online account, and it adds local scoreboard entries to rankings
 * fetched by the base class.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using LorsaVex;

/// <summary>
/// The shadow account is for Guests and Non-Polishing users.
/// It refers to the current active online account if there is one.
/// </summary>
[System.Serializable]
[XmlInclude(typeof(List<GameDatum>))]
public sealed class FAccountShadow : FAccountBase
{
	/// <summary>
	/// Null means the data is not loaded yet: CanGet and CanSet return false while it is null, and
	/// once it is set, LoadOfflineGameData stops reading storage.
	/// </summary>
	[XmlIgnore] public List<GameDatum> GameDataCache;

	public FAccountShadow()
	{
		GameDataCache = null;
	}

	public override FAccountsManager.ConnStatus ConnectionType
	{	get { return FAccountsManager.ConnStatus.Offline; }
	}

	public override bool CanLogin
	{	get { return true; }
	}

	/// <summary>
	/// An unlinked shadow account reports false here; otherwise the answer comes from the linked
	/// account.
	/// </summary>
	protected override bool Internal_HashEverLoggedInOnline
	{	get { return isLinked && linkedAccount.Value.HasEverLoggedInOnline; }
	}

	string GdataSaveName
	{
		// The storage key comes from UserID, so UserID "42" gives "42_gdata"; load and save must
		// use the same key.
		get { return string.Format("{0}_gdata", UserID); }
	}

	internal override void Internal_LoadGameData(Action<LorsaVex.Error> callback)
	{
		// Offline data is loaded only after the base load succeeds; a base failure goes to the
		// callback unchanged.
		base.Internal_LoadGameData((LorsaVex.Error baseError) =>
		{
			if(baseError == LorsaVex.Error.OperationSuccess)
			{
				baseError = LoadOfflineGameData();
			}

			if(callback != null) { callback(baseError); }
		});
	}

	public LorsaVex.Error LoadOfflineGameData()
	{
		// Storage is read only while the cache is null, so a cache that is already loaded is never
		// overwritten by stored data.
		if(GameDataCache == null)
		{
			Debug.Log(string.Format("'{0}': Loading Offline Game Data.", UserAlias));

			string gdataSerial;
			// A null or empty stored string reaches DeserializeGameData and yields an empty list.
			FAccDataManagement.LoadEncryptedString(GdataSaveName, out gdataSerial);

			GameDataCache = DeserializeGameData(gdataSerial);
			if(GameDataCache == null) { return LorsaVex.Error.OperationFailed; }
		}

		return LorsaVex.Error.OperationSuccess;
	}

    public override void SaveGameData(bool onBeforeQuit)
    {
	    // Nothing is written while the cache is null, so a save before loading cannot overwrite
	    // stored data with an empty list.
	    if(GameDataCache != null)
	    {
		    if(onBeforeQuit) { Debug.Log(string.Format("'{0}': Saving Offline Game Data.", UserAlias)); }

		    string gdataSerial;
			// When serialization fails, the stored data is left as it was and only an error is
			// logged.
			if(SerializeGameData(out gdataSerial))
			{
				FAccDataManagement.SaveStringEncrypted(GdataSaveName, gdataSerial);
			}
		    else { Debug.LogError(string.Format("[CRITICAL]: could not save game data for shadow account '{0}'", UserAlias)); }
	    }
    }

	public override void ClearGameData()
	{
		Debug.Log(string.Format("Account '{0}' <b>Clear Game Data</b>", UserAlias));

		// The list is emptied in place, or created if it was null so Get and Set work afterwards;
		// the empty list is then saved at once and replaces the stored data.
		if(GameDataCache != null) { GameDataCache.Clear(); }
		else { GameDataCache = new List<GameDatum>(); }

		m_HasProgress = false;
		SaveGameData(false);
	}

	static List<GameDatum> DeserializeGameData(string serial)
	{
		// An empty input, a parse exception (logged) and a result that is not a List<GameDatum>
		// all give an empty list.
		if(string.IsNullOrEmpty(serial)) { return new List<GameDatum>(); }

		XmlSerializer deserializer = new XmlSerializer(typeof(List<GameDatum>));

		List<GameDatum> result = null;
		using(MemoryStream ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(serial)))
		{
			try { result = deserializer.Deserialize(ms) as List<GameDatum>; }
			catch(Exception ex) { Debug.LogException(ex); }
		}

		if(result == null) { result = new List<GameDatum>(); }

		return result;
	}

	bool SerializeGameData(out string serial)
	{
		serial = string.Empty;

		XmlSerializer serializer = new XmlSerializer(typeof(List<GameDatum>));
		using(MemoryStream ms = new MemoryStream())
		{
			try
			{
				XmlTextWriter writer = new XmlTextWriter(ms, System.Text.Encoding.UTF8);
				serializer.Serialize(writer, this.GameDataCache);

				// Rewinding the stream lets the StreamReader read back from the start what the
				// writer put into it.
				ms.Position = 0;
				using(StreamReader sr = new StreamReader(ms))
				{
					serial = sr.ReadToEnd();			
				}
			}
			catch(Exception ex)
			{
				Debug.LogException(ex);
				// On any exception the method returns false and serial stays empty.
				return false;
			}
		}

		return true;
	}

	protected override void DoLogout()
	{
	}

	public void AutoCreateOnlineAccount(System.Action<LorsaVex.Error, FAccount> callback, string userAlias = null)
	{
		// A linked account is handed back at once without registering; the cast gives null if the
		// linked account is not an FAccount.
		if(isLinked)
		{
			if(callback != null) { callback(LorsaVex.Error.OperationSuccess, linkedAccount.Value as FAccount); }
			return;
		}

		if(string.IsNullOrEmpty(userAlias)) { userAlias = UserAlias; }

		// The registration coroutine runs on the shared accounts manager. Its result must hold
		// "uid", "ua" and "pwd"; if any of them is missing, the callback gets ServerError.
		FAccountsManager.sharedManager.StartCoroutine(LorsaVexConnection.FrozenFastRegister(userAlias, (LorsaVex.HashTableResult result, object context) =>
		{
			if(result.error == LorsaVex.Error.OperationSuccess)
			{
				string id, ua, pwd;
				bool accountRetrievalSucess = result.hashTable.TryGetValue("uid", out id);
				accountRetrievalSucess &= result.hashTable.TryGetValue("ua", out ua);
				accountRetrievalSucess &= result.hashTable.TryGetValue("pwd", out pwd);

				if(accountRetrievalSucess)
				{
                    // The online account is created from the returned "ua" value and linked to
                    // this shadow account; if either step fails, the callback gets OperationFailed
                    // and null. A password is set only when one came back.
                    FAccount account = FAccountsManager.sharedManager.CreateOnlineAccount(ua);
					if(account != null && account.LinkToShadowAccount(this))
					{
                        if (!string.IsNullOrEmpty(pwd))
                            account.SetPassword(pwd, false, false);

                        if (callback != null) { callback(LorsaVex.Error.OperationSuccess, account); }
					}
					else if(callback != null) { callback(LorsaVex.Error.OperationFailed, null); }
				}
				else if(callback != null) { callback(LorsaVex.Error.ServerError, null); }
			}
			else if(callback != null) { callback(result.error, null); }
		}, null));
	}

	public override void LinkToSocialPlatform(string currentPasswordInPlainText, LorsaVex.IDSignature idSig, System.Action<LorsaVex.Error> callback)
	{
		// This function is unusable with the shadow account. You should create an online account to link to one or more social platforms.
		if(callback != null) { callback(LorsaVex.Error.OperationFailed); }
	}

	// <<-- GameData

	public override bool CanGet
	{
		get
		{
			// Both CanGet and CanSet depend only on whether the cache has been loaded.
			bool result = GameDataCache != null;
			if(!result) { Debug.LogError("!CanGet because GameDataCache == NULL on account: " + UserAlias + " (too early to get!)"); }
			return result;
		}
	}

	public override bool CanSet
	{
		get
		{
			bool result = GameDataCache != null;
			if(!result) { Debug.LogError("!CanSet because GameDataCache == NULL on account: " + UserAlias + " (too early to set!)"); }
			return result;
		}
	}

    public override bool HasKey(string key, GDBValueType type, int scope = -1)
    {
        // Only entries with keyId -1 match, and they need the same value type and key; scope -1
        // matches any scope. Null entries are skipped.
        return CanGet && GameDataCache.FindIndex(datum => 
        {
            return datum != null && datum.keyId == -1 && datum.valueType == type && (scope == -1 || scope == (int)datum.scope) && datum.key.CompareTo(key) == 0;
        }) >= 0;
    }

	public override GameDatum GetDatum(string key, GDBValueType type, int scope = -1, int keyId = -1) // please do not use default keystore or default value
	{
	    return !CanGet ? null : GameDatum.FindInList(GameDataCache, key, type, scope, keyId);
	}
	public override void ClientMergeDatum(GameDatum datum, System.Action<LorsaVex.Error, GameDatumMergeResult> callback)
	{
		// The shadow-side merge runs only when the base call succeeded and did nothing; any other
		// base result goes to the callback as it is.
		base.ClientMergeDatum(datum, (LorsaVex.Error error, GameDatumMergeResult mergeResult) =>
		{
			if(error == LorsaVex.Error.OperationSuccess && mergeResult == GameDatumMergeResult.DidNothing)
			{
				bool resultFromSubCopy = false;
				GameDatum subCopy = GetDatum(datum.key, datum.valueType, (int)datum.scope, -2); // expecting master datum
				// With no existing entry, a copy of the client datum is added, and the result is
				// UpdatedLocalValue without calling DoClientMerge.
				if(subCopy == null)
				{
					resultFromSubCopy = true;
					subCopy = datum.Copy();
					GameDataCache.Add(subCopy);

					Debug.Log("<b>Creating Master Datum</b> '" + subCopy.key +"'=>'" + subCopy.value + "' type " + subCopy.valueType + " aid: " + subCopy.keyId + " from client.");
				}
				else if(datum.IsAppendDatum) // client datum is not master
				{
					subCopy.CopyClientValuesFrom(datum); // getting average ping value

					bool wasMasterDatum = subCopy.IsMasterDatum;

					// A found master is copied first, so the master stays in the cache and the
					// copy is added with the next keyId. For example, master keyId 3 gives a new
					// entry with keyId 4. A found expired non-master entry is overwritten in place
					// and also gets keyId + 1.
					if(wasMasterDatum || subCopy.HasExpired) // create new instance if master datum or expired (and of course append datum)
					{
						resultFromSubCopy = true;
						int wasKeyId = subCopy.keyId;

						if(wasMasterDatum) { subCopy = subCopy.Copy(); }
						subCopy.CopyFrom(datum);
						subCopy.keyId = wasKeyId + 1; // update key Id

						if(wasMasterDatum) { GameDataCache.Add(subCopy); }

						Debug.Log("<b>Appending Datum</b> '" + subCopy.key +"'=>'" + subCopy.value + "' type " + subCopy.valueType + " aid: " + subCopy.keyId + " from client.");
					}
				}

				// If the entry was neither created nor replaced, it merges the client datum
				// itself.
				if(resultFromSubCopy) { mergeResult = GameDatumMergeResult.UpdatedLocalValue; }
				else { mergeResult = subCopy.DoClientMerge(datum); }
				// This result may be ignored if the index of the GDD is -1 afterwards

				if(mergeResult == GameDatumMergeResult.Failed) { error = LorsaVex.Error.OperationFailed; }
				else
				{
					// If the entry is in the cache, the caller's datum object takes its values and
					// replaces it there, so later changes to that instance affect the cache.
					int gddindex = GameDataCache.IndexOf(subCopy);
                    if (gddindex >= 0) // if it is, make it the new Client GDD!
                    {
                        datum.CopyFrom(subCopy); // keeping local pings...
                        subCopy = datum; // store average ping

                        GameDataCache[gddindex] = subCopy;

                        // if it is an append datum, perform client merging on master datum. Do no use the return value
                        if (subCopy.IsAppendDatum && !subCopy.IsMasterDatum)
                        {
                            GameDatum masterDatum = GetDatum(subCopy.key, subCopy.valueType, (int)subCopy.scope, -1);
                            if (masterDatum != null)
                            {
                                // The master entry (keyId -1) also merges the append datum. It
                                // saves here only when the save below will not run, so the data is
                                // never saved twice.
                                GameDatumMergeResult mergeResultMaster = masterDatum.DoClientMerge(subCopy); //Perform client side merging on corresponding master datum

                                if (mergeResult != GameDatumMergeResult.UpdatedLocalValue && mergeResultMaster == GameDatumMergeResult.UpdatedLocalValue)
                                { SaveGameData(false); }
                            }
                            else { Debug.LogError("No master datum for key: " + subCopy.key + " when there should be one!"); }
                        }
                    }

					if(mergeResult == GameDatumMergeResult.UpdatedLocalValue) { SaveGameData(false); }
				}
			}

			if(callback != null) { callback(error, mergeResult); }
		});
	}

	public override GameDatumMergeResult ServerMergeDatum(GameDatum serverDatum)
	{
		GameDatumMergeResult result = GameDatumMergeResult.Failed;

		// The lookup uses the server datum's own keyId, so each append entry is matched exactly.
		GameDatum datum = GetDatum(serverDatum.key, serverDatum.valueType, (int)serverDatum.scope, serverDatum.keyId);

		if(datum == null)
		{
			// A datum missing locally is copied from the server, added and saved.
			datum = serverDatum.Copy();

			if(datum.IsAppendDatum) { Debug.Log("<b>Adding Local Datum</b> '" + datum.key +"'=>'" + datum.value + "' type " + datum.valueType + " (aid: " + datum.keyId +") from server."); }

			GameDataCache.Add(datum);

			result = GameDatumMergeResult.UpdatedLocalValue;
		}
		else { result = datum.DoServerMerge(serverDatum); }
		
		if(result == GameDatumMergeResult.UpdatedLocalValue) { SaveGameData(false); }
		
		return result;
	}

	public override void GetRanking(string key, string value, FDTTimeScope timeScope, System.Action<string, List<LorsaVex.Ranking>> callback, int range = 5, LorsaVex.LDBSortMode sortMode = LorsaVex.LDBSortMode.Ascending)
	{
		base.GetRanking(key, value, timeScope, (string baseKey, List<LorsaVex.Ranking> baseRank) =>
		{
			// Local scores are added only when the base call returned both a list and a key.
			if(baseRank != null && !string.IsNullOrEmpty(baseKey))
			{
				long score;
				// The value must parse as a long; "abc", for example, makes the callback receive a
				// null ranking.
				if(long.TryParse(value, out score))
				{
					// Local scoreboard entries around this score, up to range, are converted and
					// appended to the base list.
					List<FLocalScoreboard.Score> scores = FLocalScoreboard.GetRanking(key, UserID, UserAlias, score, timeScope, range);
					for(int i = 0; i < scores.Count; i++) { baseRank.Add(scores[i].ToLorsaVexRanking()); }
					if(callback != null) { callback(baseKey, baseRank); }
				}
				else if(callback != null) { callback(baseKey, null); }
			}
			else if(callback != null) { callback(baseKey, baseRank); }
		}, range, sortMode);
	}
}
