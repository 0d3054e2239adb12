/*
 * Scene-wide registry of Database entries. Awake publishes this instance as the static
 * sharedController, warning if one was already set, and lets the last one win. It also precomputes
 * each grid's derived sizes. The indexer returns the first non-null sub-database of the requested
 * type, or null.
 */
using UnityEngine;

namespace FTerrain
{
	/// <summary>
	/// Controls all planet databases.
	/// </summary>
	public class PlanetDatabaseController : MonoBehaviour
	{
		public static PlanetDatabaseController sharedController;
		
		public string databaseName;
		public Database[] subDatabases;
		
		public Database this[Database.Type t]
		{
			get
			{
				Database result= null;
				if (this.subDatabases != null)
				{
					Database db= null;
					for (int i= 0; i < this.subDatabases.Length; i++)
					{
						db= this.subDatabases[i];
						if (db != null)
						{
							if (db.dbType == t)
							{
								result= db;
								break;
							}
						}
					}
				}						
				return result;
			}
		}
		
		void Awake()
		{
			if (sharedController != null)
			{
				Debug.LogWarning("Only one PlanetDatabaseController should be in scene.");
			}
			sharedController= this;
			if (this.subDatabases != null)
				foreach (Database db in this.subDatabases)
					if (db != null) db.ProcessSize();
		}
		
		void OnDestroy()
		{
			// This check stops the destruction of an older controller from clearing a newer one.
			if (sharedController == this)
			{
				sharedController= null;
			}
		}
	}
}
