/*
 * Holds one game database record on the client and reconciles it with copies from another source
 * or from the server. Records are built locally or by GDBResult, looked up in lists by key, value
 * type, scope and key id, and sent as indexed form fields through SetFormData. DoClientMerge and
 * DoServerMerge both run DoMerge, which compares the two values under the record's merge condition
 * and writes back the winning value. In Add mode, addValue holds the local delta until a server
 * merge or ApplyChangesAfterServerResult clears it. Subclasses change behaviour through the
 * virtual hooks MakeInstance, valueToSend, Internal_SetFormData, Internal_CopyClientValuesFrom,
 * OnBeforeMerge and Internal_MergeOverride.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace LorsaVex
{
	/// <summary>
	/// Handles a Game Database record from server.
	/// </summary>
    [Serializable]
    [XmlInclude(typeof(OSXInAppDatum))]
    [XmlInclude(typeof(AchievementDatum))]
    [XmlInclude(typeof(AndroidInAppDatum))]
    [XmlInclude(typeof(IOSInAppDatum))]
	public class GameDatum {
		//------------------------------------------------------------------------------
		// SET MODES TOKEN
		//------------------------------------------------------------------------------
		public const int KeyIdMasterKey = -1;
		/// <summary>
		/// No stored record is meant to carry this id; FindInList treats it as a request for the
		/// matching record with the highest keyId.
		/// </summary>
		public const int KeyIdLastEntry = -2;

		// merge types
		public enum MergeType
		{
			Client,
			Server
		};

		// scopes IDs
		public const int AnyScope = -1;
		/// <summary>
		/// These scope ids are compared with the integer value of the GameDatumScope field;
		/// AnyScope works as a wildcard in FindInList.
		/// </summary>
		public const int GameScope = 0;
		public const int GPubScope = 1;
		public const int GPvtScope = 2;

		//------------------------------------------------------------------------------
		// PUBLIC FIELDS
		//------------------------------------------------------------------------------
		public long uniqid;
		public int keyId;
		public string key;
		public string value;
		/// <summary>
		/// This is the Add-mode delta merged locally but not yet confirmed by the server. Neither
		/// Copy nor CopyFrom carries it over.
		/// </summary>
		public long addValue;
		public GDBKeyType keyType;
		public GDBValueType valueType;
		public GDBSetMode setMode;
		public GameDatumMergeCondition mergeCondition;
		public GameDatumScope scope;
		/// <summary>
		/// The value is in whole seconds counted from DateTime.MinValue, which matches both
		/// NewTimestampInSeconds and the Timestamp property.
		/// </summary>
		public long timestamp;

		//------------------------------------------------------------------------------
		// CONSTRUCTORS
		//------------------------------------------------------------------------------
        public GameDatum()
        {
            // A new record has no server id (-1), is a master record, and is stamped with the
            // current UTC time.
            this.uniqid = -1;
            this.MakeMasterDatum();

            this.key = null;
            this.value = null;
            this.addValue = 0L;
            this.keyType = GDBKeyType.Pref;
            this.valueType = GDBValueType.String;
            this.setMode = GDBSetMode.Overwrite;
            this.mergeCondition = GameDatumMergeCondition.Always;
            this.scope = GameDatumScope.Game;

            this.UpdateTimestamp();
        }

        public GameDatum(string key, string value,
						 GDBKeyType keyType=GDBKeyType.Pref,
						 GDBValueType valueType=GDBValueType.String,
						 GDBSetMode setMode=GDBSetMode.Overwrite,
                         GameDatumMergeCondition mergeCondition = GameDatumMergeCondition.Always,
						 GameDatumScope scope=GameDatumScope.Game) : this()
        {
            // The chained this() has already set uniqid, keyId and timestamp, so only the
            // caller-given fields are assigned here.
            this.key = key;
			this.value = value;
			this.keyType = keyType;
			this.valueType = valueType;
			this.setMode = setMode;
            this.mergeCondition = mergeCondition;
			this.scope = scope;
        }

        //------------------------------------------------------------------------------
        // PROTECTED FIELDS
        //------------------------------------------------------------------------------
        protected virtual string valueToSend { get { return value; } }

        //------------------------------------------------------------------------------
		// GLOBER GET/SET
		//------------------------------------------------------------------------------
		public DateTime Timestamp
		{
			get
			{
				DateTime origin = DateTime.MinValue;
				// Adding the stored seconds to MinValue reverses NewTimestampInSeconds; for
				// example, 63,000,000,000 gives a date in the year 1997.
				return origin.AddSeconds(timestamp);
			}
		}

		public bool IsAppendDatum
		{
			get
			{
				// Every set mode other than Overwrite and Add counts as an append mode, including
				// AppendAlways and the periodic modes.
				return !(setMode == GDBSetMode.Overwrite || setMode == GDBSetMode.Add);
			}
		}

		public DateTime ExpirationTime
		{
			get
			{
				return GetExpirationTime(setMode);
			}
		}

        public DateTime DeletionTime
		{
			get
			{
				return GetDeletionTime(setMode);
			}
		}

		public bool HasExpired
		{
			get
			{
				// The record is expired when it was stamped before the mode's window start. Under
				// AppendDaily, a record stamped 25 hours ago lies before now minus one day, so it
				// is expired. Modes outside the switch get MinValue, which no timestamp is below,
				// so they never expire.
				float result = Timestamp.CompareTo(ExpirationTime);
				return  result < 0;
			}
		}

		public bool IsTooOld
		{
			get
			{
                // Master records are never too old, whatever their set mode.
                if (this.IsMasterDatum)
                    return false;
				float result = Timestamp.CompareTo(DeletionTime);
				return  result < 0;
			}
		}

        public bool IsMasterDatum { get { return (keyId == KeyIdMasterKey); } }

		//------------------------------------------------------------------------------
		// STATIC METHODS
		//------------------------------------------------------------------------------
		public static int GDBKeyTypes2PropagationMask(params GDBKeyType[] keyTypes)
		{
			int propagationMask = 0;
			for(int i = 0; i < keyTypes.Length; ++i)
            {
				// Each key type sets one bit chosen by its integer value; masking with 0x1F keeps
				// the shift within 0 to 31. For example, key types with values 0 and 2 give 1 | 4
				// = 5.
				propagationMask |= 1 << ((int)keyTypes[i] & 0x1F); // safeguard against overshift
            }
			return propagationMask;
		}

		/// <summary>
		/// The comparison takes d1 before d0, so sorting with it orders records by keyId from
		/// highest to lowest.
		/// </summary>
		private static Comparison<GameDatum> compareByKeyId = (GameDatum d0, GameDatum d1) => { return d1.keyId.CompareTo(d0.keyId); };
        public static GameDatum FindInList(List<GameDatum> gameData
                                           , string key
                                           , GDBValueType type
                                           , int scope = AnyScope
                                           , int keyId = KeyIdMasterKey)
        {
            GameDatum result = null;
            // For a last-entry request, every record matching type, scope and key is collected.
            // The list is sorted by descending keyId, so the record with the highest keyId is
            // returned. An empty match gives null.
            if (keyId == KeyIdLastEntry)
            {
                var subList = gameData.FindAll(datum => {
                        return (datum != null) &&
                        (datum.valueType == type) &&
                        ((scope == AnyScope) || (scope == (int) datum.scope)) &&
                        (datum.key.CompareTo(key) == 0);
                    });
                
                if(subList.Count > 0)
                {
                    if (subList.Count > 1)
                        subList.Sort(compareByKeyId);
                    result = subList[0];
                }
            }
            else
            {
                // Otherwise the first record with exactly this keyId is returned. The default
                // keyId finds the master record, and null means no record matched.
                result = gameData.Find(datum => {
                        return (datum != null) && 
                        (datum.keyId == keyId) &&
                        (datum.valueType == type) &&
                        ((scope == AnyScope) || (scope == (int) datum.scope)) &&
                        (datum.key.CompareTo(key) == 0);
                    });
            }

			return result;
		}


		public static string MakeCounterKey(string key)
		{
			// For example, "score" gives "score.cnt".
			return string.Format("{0}.cnt", key);
		}

		public static string MakeIndexedKey(string key, int index)
		{
			// For example, "score" with index 3 gives "score.3".
			return string.Format("{0}.{1}", key, index);
		}


		public static DateTime NewTimestamp()
		{
			return DateTime.UtcNow;
		}

		public static long NewTimestampInSeconds()
		{
            // Ticks count from DateTime.MinValue, so dividing by ticks per second gives whole
            // seconds since that origin, and the fraction is truncated.
            return NewTimestamp().Ticks / TimeSpan.TicksPerSecond;
		}

		public static DateTime GetExpirationTime(GDBSetMode setMode)
		{
			DateTime now = NewTimestamp();
			switch(setMode)
			{
			case GDBSetMode.AppendAlways:
				// AppendAlways puts the window start at the current instant, so any earlier
				// timestamp is already expired.
				return now;
			case GDBSetMode.AppendHourly:
				return now.AddHours(-1.0);
			case GDBSetMode.AppendDaily:
				return now.AddDays(-1.0);
			case GDBSetMode.AppendWeekly:
				return now.AddDays(-7.0);
			case GDBSetMode.AppendMonthly:
				return now.AddMonths(-1);
			case GDBSetMode.AppendYearly:
				return now.AddYears(-1);
			default:
				return DateTime.MinValue;
			}
		}
		public static DateTime GetDeletionTime(GDBSetMode setMode)
		{
			DateTime now = NewTimestamp();
			switch(setMode)
			{
			case GDBSetMode.AppendAlways:
				return DateTime.MinValue;
			case GDBSetMode.AppendHourly:		// <-- 1 month of hourly entries
				return now.AddMonths(-1);
			case GDBSetMode.AppendDaily:		// <-- 1 year of daily entries
				return now.AddYears(-1);
			case GDBSetMode.AppendWeekly:		// <-- 5 years of weekly entries
				return now.AddYears(-5);
			case GDBSetMode.AppendMonthly:		// <-- 10 years of monthly entries
				return now.AddYears(-10);
			case GDBSetMode.AppendYearly:		// <-- 10 years of yearly entries
				return now.AddYears(-10);
			default:
				return DateTime.MinValue;
			}
		}

		//------------------------------------------------------------------------------
		// PUBLIC METHODS
		//------------------------------------------------------------------------------
		public void UpdateTimestamp()
		{
			// The result is seconds since DateTime.MinValue in UTC; for example, 10,000,000 ticks
			// become 1 second.
			timestamp = NewTimestampInSeconds();
		}

		public void MakeMasterDatum()
        {
			keyId = KeyIdMasterKey;
		}

		//------------------------------------------------------------------------------
		// VIRTUAL METHODS
		//------------------------------------------------------------------------------
		protected virtual GameDatum MakeInstance() {
			return new GameDatum();
		}

		public virtual GameDatum Copy() {
			// MakeInstance lets a subclass return its own type. A null instance is passed back
			// without any fields copied.
			GameDatum other = MakeInstance();
			if(other != null)
			{
				other.uniqid = uniqid;
				other.key = key;
				other.value = value;
				other.keyType = keyType;
				other.valueType = valueType;
				other.setMode = setMode;
				other.mergeCondition = mergeCondition;
				other.scope = scope;
				other.timestamp = timestamp;
				other.keyId = keyId;
			}
			return other;
		}

		public virtual void CopyFrom(GameDatum other) {
			if(other == null)
				return;
			uniqid = other.uniqid;
			keyId = other.keyId;
			key = other.key;
			value = other.value;
			keyType = other.keyType;
			valueType = other.valueType;
			setMode = other.setMode;
			mergeCondition = other.mergeCondition;
			scope = other.scope;
			timestamp = other.timestamp;
		}

		public void CopyClientValuesFrom(GameDatum other)
		{
			if(other != null)
				Internal_CopyClientValuesFrom(other);
		}

		protected virtual void Internal_CopyClientValuesFrom(GameDatum nullCheckedOther)
		{
			keyType = nullCheckedOther.keyType;
			valueType = nullCheckedOther.valueType;
			setMode = nullCheckedOther.setMode;
			mergeCondition = nullCheckedOther.mergeCondition;
			scope = nullCheckedOther.scope;
		}

		public bool ToLong (out long longValue, long defaultValue = 0)
		{
            longValue = defaultValue;
            if (valueType != GDBValueType.Int)
                return false;
            // The caller must check both outputs. A non-Int record returns false with the default.
            // An empty Int value returns true with the default, a parsed value returns true with
            // that value, and unparsable text returns false with the default.
            if (string.IsNullOrEmpty(this.value))
                return true;
            long intPayload;
            if (Int64.TryParse(this.value, out intPayload))
            {
                longValue = intPayload;
                return true;
            }
            return false;
        }

        public void FromLong(long longValue)
        {
            // Writing a number always turns the record into an Int record as well.
            value = longValue.ToString();
            valueType = GDBValueType.Int;
        }

		public bool SetFormData(WWWForm form, int index)
		{
			try {
				return Internal_SetFormData(form, index);
			}
			catch (Exception e) {
				Debug.LogError("Exceptions while setting form data");
				Debug.LogException(e);
			}
			return false;
		}

		protected virtual bool Internal_SetFormData(WWWForm form, int index)
		{
			// Fields are named `d[index][name]` so several records can share one form. The key
			// type is sent as a single-bit mask, and valueToSend lets a subclass send a value that
			// differs from the stored one.
			form.AddField(String.Format("d[{0}][kid]", index), keyId);
			form.AddField(String.Format("d[{0}][k]", index), LorsaVexConnection.EscapeURL(key));
			form.AddField(String.Format("d[{0}][kt]", index), GDBKeyTypes2PropagationMask(keyType));
			form.AddField(String.Format("d[{0}][v]", index), LorsaVexConnection.EscapeURL(valueToSend));
			form.AddField(String.Format("d[{0}][vt]", index), (int) valueType);
			form.AddField(String.Format("d[{0}][sm]", index), (int) setMode);
			form.AddField(String.Format("d[{0}][mm]", index), (int) mergeCondition);
			return true;
		}

		public virtual bool ApplyChangesAfterServerResult(Error serverError)
		{
			bool ret = false;
			// After a successful server reply, any pending Add delta is treated as applied. True
			// means the record changed.
			if(serverError == Error.OperationSuccess)
			{
				if (addValue != 0)
                {
					addValue = 0;
					ret = true;
				}
			}
			return ret;
		}

		public GameDatumMergeResult DoClientMerge(GameDatum remoteDatum)
		{
			string oldValue = "undefined";
			if(this.value != null)
				oldValue = string.Copy(this.value);
            // The remote record's type, modes and scope replace the local ones before merging. The
            // comparison therefore runs under the remote record's merge condition and value type.
            CopyClientValuesFrom(remoteDatum);
            // starting client merge
			GameDatumMergeResult result = DoMerge(LorsaVex.GameDatum.MergeType.Client, remoteDatum);

			if (result != GameDatumMergeResult.DidNothing) {
				Debug.Log(string.Format("<b>Client Merge</b> result=<b>{5}</b> key='<b>{0}</b>',old value='{6}',remote value='{7}',value='{1}'\n,valueType={2},setMode={3},mergeCondition={4},aid={8},scope={9}",
	                   key,
	                   value,
	                   valueType,
	                   setMode,
					   mergeCondition,
	                   result,
	                   oldValue,
					   remoteDatum.value,
					   keyId, scope
                    ));
			}
			return result;
		}

		public GameDatumMergeResult DoServerMerge(GameDatum serverDatum)
		{
			string oldValue = "undefined";
			if(this.value != null)
				oldValue = string.Copy(this.value);

            // starting server merge
			GameDatumMergeResult result = DoMerge(LorsaVex.GameDatum.MergeType.Server, serverDatum);

			// merge internal values..
			if (result != GameDatumMergeResult.DidNothing)
			{
				// A keyId of 0 or below is not yet tied to a server entry, so only a positive id
				// that disagrees with the server's id is reported.
				if(keyId > 0 && keyId != serverDatum.keyId)
				{
					Debug.LogError(string.Format("Server Merging datum with keyId {0} instead of {1}", keyId, serverDatum.keyId));
				}

				// Whenever the merge did anything, including discarding the remote value, the
				// record takes the server's identity, modes and timestamp.
				uniqid = serverDatum.uniqid;
				keyId = serverDatum.keyId;
				setMode = serverDatum.setMode;
				mergeCondition = serverDatum.mergeCondition;
				timestamp = serverDatum.timestamp;
			}

			if (result != GameDatumMergeResult.DidNothing) {
				Debug.Log(string.Format("<b>Server Merge</b> result=<b>{5}</b> key='<b>{0}</b>',old value='{6}',remote value='{7}',value='{1}'\n,valueType={2},setMode={3},mergeCondition={4},otherKey={8},aid={9},scope={10}",
	                   key,
	                   value,
	                   valueType,
	                   setMode,
					   mergeCondition,
	                   result,
	                   oldValue,
					   serverDatum.value,
					   serverDatum.key,
					   serverDatum.keyId, serverDatum.scope
                    ));
			}

            return result;
		}


        protected virtual void OnBeforeMerge(MergeType mergeType) { }

        protected virtual GameDatumMergeResult Internal_MergeOverride(MergeType mergeType, GameDatum datum) { return GameDatumMergeResult.DidNothing; }

        public GameDatumMergeResult DoMerge(MergeType mergeType, GameDatum datum) {
            OnBeforeMerge(mergeType);
            
			// Key and value type must match exactly, and an empty remote key fails; none of these
			// checks change the record.
			if(string.IsNullOrEmpty(datum.key))
				return GameDatumMergeResult.Failed;

			if(key.CompareTo(datum.key) != 0)
				return GameDatumMergeResult.Failed;

			if(datum.valueType != valueType)
				return GameDatumMergeResult.Failed;

			// A subclass can decide the merge itself by returning any result other than
			// DidNothing, which skips the generic comparison.
			GameDatumMergeResult mergeOverrideResult = Internal_MergeOverride(mergeType, datum);
			if(mergeOverrideResult != GameDatumMergeResult.DidNothing)
            {
				return mergeOverrideResult;
            }

			int strCompareResult = 0;
			bool isEqual = false, isLess = false, isGreater = false;

			long currentLValue = 0, remoteLValue = 0;
			string remoteValue = datum.value;
			if(datum.valueType == LorsaVex.GDBValueType.Int)
			{
				// A remote Int value that does not parse fails the merge before anything is
				// changed.
				if(!long.TryParse(remoteValue, out remoteLValue))
					return GameDatumMergeResult.Failed;

                // The default picks the losing side for a missing local value: MinValue under
                // Always and IfBigger and MaxValue under IfSmaller, so any remote number wins.
                if (mergeCondition == GameDatumMergeCondition.AlwaysFromClient)
                {
                    ToLong(out currentLValue, Int64.MinValue);
                }
                else if (mergeCondition == GameDatumMergeCondition.IfBigger)
                {
                    ToLong(out currentLValue, Int64.MinValue);
                }
                else if (mergeCondition == GameDatumMergeCondition.IfSmaller)
                {
                    ToLong(out currentLValue, Int64.MaxValue);
                }
                // The less and greater flags describe the remote value relative to the local one.
                // For example, local 10 and remote 7 set isLess.
                isEqual = (currentLValue == remoteLValue);
				isLess = remoteLValue < currentLValue;
				isGreater = remoteLValue > currentLValue;
			}
			else if(datum.valueType == LorsaVex.GDBValueType.String)
			{
				// A null local string is treated as empty, so any non-empty remote string compares
				// as greater.
				if(value == null)
					value = string.Empty;
				strCompareResult = remoteValue.CompareTo(value);

				isEqual = strCompareResult == 0;
				isLess = strCompareResult < 0;
				isGreater = strCompareResult > 0;
			}
			else
				return GameDatumMergeResult.Failed;

            if (mergeCondition == GameDatumMergeCondition.AlwaysFromClient)
            {
                // Under AlwaysFromClient, only a server merge can keep the local value, and only
                // when the local timestamp is newer; a client merge always takes the remote value.
                if((timestamp > datum.timestamp) && (mergeType != MergeType.Client))
                    return GameDatumMergeResult.DiscardedRemoteValue;
            }
            else if (mergeCondition == GameDatumMergeCondition.IfBigger)
            {
                // For example, local 10 and remote 7 under IfBigger keep the local 10.
                if(isLess)
                    return GameDatumMergeResult.DiscardedRemoteValue;
            }
            else if(mergeCondition == GameDatumMergeCondition.IfSmaller)
            {
                // Under IfSmaller, a larger remote value is rejected. Any merge condition not
                // handled here, including the constructor default Always, fails the merge.
                if(isGreater)
                    return GameDatumMergeResult.DiscardedRemoteValue;
            }
			else
				return GameDatumMergeResult.Failed;


			GameDatumMergeResult result = GameDatumMergeResult.DidNothing;
			if(this.setMode == LorsaVex.GDBSetMode.Add)
			{
                if (valueType == GDBValueType.Int)
                {
                    // In a client merge, the remote number is a delta. It is queued in addValue
                    // for the server and added to the stored value; for example, local 10 and
                    // remote 3 store 13 and add 3 to addValue.
                    if(mergeType == MergeType.Client)
                    {
						addValue += remoteLValue; 							// this is the value that should be sent to the server to Add
						remoteLValue = currentLValue + remoteLValue; 	// this is the value that was added locally
						result = GameDatumMergeResult.UpdatedLocalValue;
                    }
					else if(mergeType == MergeType.Server)
					{
						// If the server value now equals the local total, the server has already
						// applied the delta, so the pending amount is cleared.
						if(addValue != 0 && isEqual)
                        {
							Debug.Log("<b>Server Merge</b> server is up-to-date zeroing addValue.");
							addValue = 0;
							result = GameDatumMergeResult.UpdatedLocalValue;
						}
						// If a delta is still pending, the stored value becomes the server value
						// plus that delta, and the result reports the server value as discarded.
						// For example, server 10 with addValue 3 stores 13.
						if(addValue != 0)
						{
							remoteLValue += addValue; 	// this is the value that should be sent to the server to Add
							result = GameDatumMergeResult.DiscardedRemoteValue;
						}
					}
				}
                else if (valueType == GDBValueType.String)
                {
                    // In Add mode, strings are joined with the local text first, followed by the
                    // remote text.
                    if(mergeType == MergeType.Client)
                    {
						Debug.LogWarning("<b>Client Merge</b> AddValues with valueType != LorsaVex.GDBValueType.Int");
						remoteValue = value + remoteValue;
						result = GameDatumMergeResult.UpdatedLocalValue;
                    }
					else if(mergeType == MergeType.Server)
					{
						Debug.LogWarning("<b>Server Merge</b> AddValues with valueType != LorsaVex.GDBValueType.Int");
						remoteValue = value + remoteValue;
						result = GameDatumMergeResult.UpdatedLocalValue;
					}
                }
			}
			else if(!isEqual)
				result = GameDatumMergeResult.UpdatedLocalValue;

			// adjust value based on multiple sets if valueType == Int
			if (valueType == GDBValueType.Int)
			{
				// The value is written even when the result stays DidNothing. For example, a
				// server Add merge with no pending delta still stores the server's number.
				FromLong(remoteLValue);
			}
			else if(valueType == GDBValueType.String)
				value = remoteValue;

			return result;
		}
	}
}
