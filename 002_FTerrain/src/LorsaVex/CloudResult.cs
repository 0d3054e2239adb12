/*
 * Turns an XML reply string from the cloud service into typed result objects. TryParse loads the
 * text into an XmlDocument, logs and returns false if it is malformed, and then passes the
 * document to the virtual InternalTryParse. Each subclass calls its base first and stops if that
 * returns false. So the root error code and time are read first. HashTableResult then gathers
 * key/value tables, and GDBResult or LDBResult turn those tables into GameDatum or Ranking lists.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

namespace LorsaVex {
	// Cloud Generic Result
	public class CloudResult
	{
		//------------------------------------------------------------------------------
		// PUBLIC FIELDS
		//------------------------------------------------------------------------------
		public Error error;
		public float executionTime;

		//------------------------------------------------------------------------------
		// CONSTRUCTORS
		//------------------------------------------------------------------------------		
		public CloudResult() {
			// A result that is never filled from a reply reads as CloudUnavailable rather than as
			// a success.
			error = Error.CloudUnavailable;
			executionTime = 0.0f;
		}
		
		public CloudResult(Error e) {
			error = e;
			executionTime = 0.0f;
		}
		
		//------------------------------------------------------------------------------
		// VIRTUAL METHODS
		//------------------------------------------------------------------------------
		public bool TryParse (string xml) {
			// In development builds the raw reply is logged before parsing, so a reply that fails
			// to parse can still be seen.
			if(Debug.isDebugBuild)
			{
				Debug.Log("<b>Cloud Result</b>: "+xml);
			}
			
			XmlDocument xmlDoc = new XmlDocument ();
			// With no resolver, the loader does not fetch external DTDs or entities referenced by
			// the reply text.
			xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.LoadXml(xml);
            }
            catch (Exception e)
            {
				Debug.LogException(e);
                Debug.LogError("Offending result:\n" + xml);
                return false;
            }
			
			// Virtual dispatch runs the most derived override, which in turn chains down to this
			// class's version.
			return InternalTryParse (xmlDoc);
        }
		
		public virtual bool InternalTryParse (XmlDocument xmlDoc)
		{
			bool ret = true;
			// The root element must be named `r`; a reply with another root skips the loop and
			// returns true with the constructor defaults. The `c` text goes through Enum.Parse,
			// which accepts either an Error member name or its numeric value. A missing `c` marks
			// the parse as failed, so every subclass override stops early.
			foreach (XmlNode xn in xmlDoc.SelectNodes("/r"))
			{
				if(xn["c"] != null)
					this.error = (Error) Enum.Parse(typeof(Error), xn["c"].InnerText);
				else
					ret = false;

				// float.TryParse writes 0 to executionTime when the `t` text is not a number, so a
				// bad value resets the field rather than keeping the old one.
				if(xn["t"] != null)
					float.TryParse(xn["t"].InnerXml, out this.executionTime);
			}
			return ret;
		}

        public virtual string _toString()
        {
            var str = "Error:\t" + error + "\n";
            str += "ExecutionTime:\t" + executionTime;

            return str;
        }

		/// <summary>
		/// Only the exact text "1" counts as set; "true", "01" or " 1" all give false.
		/// </summary>
		public static bool IsSetAndTrue(string value)
		{
			return !string.IsNullOrEmpty(value) && value.CompareTo("1") == 0;
		}
	}

	public class HashTableResult : CloudResult
	{
		//------------------------------------------------------------------------------
		// PUBLIC FIELDS
		//------------------------------------------------------------------------------
		public List<Dictionary<string, string> > hashTables;

		//------------------------------------------------------------------------------
		// CONSTRUCTORS
		//------------------------------------------------------------------------------
		public HashTableResult() {}

		public HashTableResult(Error e) : base(e) {}

		//------------------------------------------------------------------------------
		// GLOBER GET/SET
		//------------------------------------------------------------------------------
		public Dictionary<string, string> hashTable { get {
			// When no table was parsed, a new empty dictionary is returned each time, so entries
			// added to it are not kept.
			return (hashTables != null && hashTables.Count > 0) ? hashTables[0] : new Dictionary<string, string>();
		}}
		//------------------------------------------------------------------------------
		// VIRTUAL METHODS
		//------------------------------------------------------------------------------
		public override bool InternalTryParse (XmlDocument xmlDoc)
		{
			if(!base.InternalTryParse (xmlDoc))
				return false;

			bool ret = true;
			// The list is created once and then reused, so parsing a second reply into the same
			// object appends to the tables already there.
			if(hashTables == null)
				hashTables = new List<Dictionary<string, string>>();

			foreach (XmlNode xn in xmlDoc.SelectNodes("/r"))
			{
				// Each `d` element under the root becomes one dictionary built from its `kv`
				// children. A `kv` without both `k` and `v` is skipped.
				foreach (XmlNode xd in xn.SelectNodes("d"))
				{
					Dictionary<string, string> dict = new Dictionary<string, string>();
					foreach (XmlNode xkv in xd.SelectNodes("kv"))
					{
						XmlElement xk = xkv["k"];
						XmlElement xv = xkv["v"];
						if(xk != null && xv != null)
						{
							// On a duplicate key within one `d`, the later value overwrites the
							// earlier one.
							dict[xk.InnerText] = xv.InnerText;							
						}
					}
					// Empty tables are dropped, so positions in hashTables need not match the
					// order of `d` elements in the reply.
					if(dict.Count > 0)
						hashTables.Add(dict);
				}
			}

			return ret;
		}

		public override string _toString()
		{
			string str = base._toString();
			str+= "\n";
			// Only the first table, via hashTable, is printed, even when the reply held several.
			foreach (var kv in hashTable)
				str += "["+kv.Key+" - "+kv.Value+"]\n";
			return str;
		}
	}

	public class GDBResult : HashTableResult
	{
		//------------------------------------------------------------------------------
		// PUBLIC FIELDS
		//------------------------------------------------------------------------------
		public List<GameDatum> gameData;

		//------------------------------------------------------------------------------
		// CONSTRUCTORS
		//------------------------------------------------------------------------------
		public GDBResult() {}

		public GDBResult(Error e) : base(e) {}

		//------------------------------------------------------------------------------
		// VIRTUAL METHODS
		//------------------------------------------------------------------------------
		public override bool InternalTryParse (XmlDocument xmlDoc)
		{
			if(!base.InternalTryParse (xmlDoc))
				return false;

			bool ret = true;
			if(gameData == null)
				gameData = new List<GameDatum>();

			GameDatum d = null;
			// A table becomes a GameDatum only when all eight fields are present; any other table
			// is silently ignored.
			foreach(var kv in hashTables)
			{
				if( kv.ContainsKey("uniqid") && kv.ContainsKey("key") && kv.ContainsKey("value") &&
				    kv.ContainsKey("value_type") && kv.ContainsKey("setmode") && kv.ContainsKey("mergemode") && kv.ContainsKey("key_id") && kv.ContainsKey("ts"))
				{
					try {
						d = new GameDatum();
						d.uniqid = Convert.ToInt64(kv["uniqid"]);
						d.key = string.Copy(kv["key"]);
						d.value = string.Copy(kv["value"]);
						// The numeric codes are cast straight to the enums, so the server's
						// integers must match the enum values on the client.
						d.valueType = (GDBValueType) Convert.ToInt32(kv["value_type"]);
						d.setMode = (GDBSetMode) Convert.ToInt32(kv["setmode"]);
						d.mergeCondition = (GameDatumMergeCondition) Convert.ToInt32(kv["mergemode"]);
						d.keyId = Convert.ToInt32(kv["key_id"]);
						d.timestamp = Convert.ToInt64(kv["ts"]);
					} catch (Exception e) {
						// Any conversion failure drops just this entry and moves on to the next
						// table, so one bad record never fails the whole parse.
						Debug.LogError("Error while converting key: '"+kv["key"]+"', value: '"+kv["value"]+"'.\nKey will be Ignored.\n"+e.Message+"\n"+e.Source+"\n"+e.StackTrace);
						continue;
					}
					gameData.Add(d);
				}
			}

			return ret;
		}
	}

	public class LDBResult : HashTableResult
	{
		//------------------------------------------------------------------------------
		// PUBLIC FIELDS
		//------------------------------------------------------------------------------
		public List<Ranking> ranking;
		
		//------------------------------------------------------------------------------
		// CONSTRUCTORS
		//------------------------------------------------------------------------------		
		public LDBResult() {}
		
		public LDBResult(Error e) : base(e) {}
		
		//------------------------------------------------------------------------------
		// VIRTUAL METHODS
		//------------------------------------------------------------------------------
		public override bool InternalTryParse (XmlDocument xmlDoc)
		{
			if(!base.InternalTryParse (xmlDoc))
				return false;
			
			bool ret = true;
			if(ranking == null)
				ranking = new List<Ranking>();
			
			Ranking r;
			foreach(var kv in hashTables)
			{
				// A table needs all four fields to become a Ranking entry. The `value` field is
				// read as the score, and rank is parsed as an unsigned number.
				if( kv.ContainsKey("rank") && kv.ContainsKey("user_id") && kv.ContainsKey("user_alias") && kv.ContainsKey("value") ) {
					r = new Ranking();
					r.rank = Convert.ToUInt64(kv["rank"]);
					r.userId = string.Copy(kv["user_id"]);
					r.userAlias = string.Copy(kv["user_alias"]);
					r.score = Convert.ToInt64(kv["value"]);
					ranking.Add (r);
				}
			}
			
			return ret;
		}
	}
	
	
}
