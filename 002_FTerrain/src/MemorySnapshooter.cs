/*
 * Writes a pair of CSV memory reports into persistentDataPath/memsnap: a general snapshot and a
 * per-object listing. As a component, it arms a flag on enable and on each level load that
 * levelWhitelist allows, and the next Update takes one snapshot with the inspector settings. The
 * static TakeSnapshot can also be called directly, as MemoryScavenger does. Unloading unused
 * assets can run before the readings, after them, both or never.
 */
using System;
using System.IO;
using FMemoryTools;
using UnityEngine;

public class MemorySnapshooter : MonoBehaviour
{
	public UnloadUnused m_whenToUnloadUnused;
	public bool m_searchResources = true;
	public int[] levelWhitelist;
	public int numberOfObjectsPerPage = 2000;
	
	public enum UnloadUnused
	{
		Never,
		AfterSnapshot,
		BeforeSnapshot,
		BeforeAndAfterSnapshot
	}
	
	
	private bool	takeSnapshot; 
	
	
	private void OnEnable()
	{
		DontDestroyOnLoad(gameObject);
		// The level current at enable time is treated as just loaded, so the first level is
		// covered too.
		OnLevelWasLoaded(Application.loadedLevel);
	}

	private void OnLevelWasLoaded (int level)
	{
		// A null or empty whitelist allows every level.
		if ( levelWhitelist == null || levelWhitelist.Length==0 || Array.IndexOf(levelWhitelist, level)>=0 )
			takeSnapshot = true;
	}
	
	private void Update()
	{
		if ( takeSnapshot )
		{
			// The flag is cleared first, so one load produces one snapshot.
			takeSnapshot = false;
			TakeSnapshot(m_searchResources, m_whenToUnloadUnused, numberOfObjectsPerPage, null);
		}
	}
	
	private static void UnloadUnusedAssetsSync()
	{
		var operation = Resources.UnloadUnusedAssets ();

		// Polls the async unload every 1 ms and returns only once Unity reports it done.
		while( !operation.isDone ) {
			System.Threading.Thread.Sleep (1);
		}
	}
	
	public static void TakeSnapshot(
		bool searchResources = true,
	    UnloadUnused whenToUnloadUnused = UnloadUnused.BeforeAndAfterSnapshot, 
		int numberOfObjectsPerPage = 0, 
		Predicate<UnityEngine.Object> match = null
		)
	{
		if ( whenToUnloadUnused == UnloadUnused.BeforeSnapshot || whenToUnloadUnused == UnloadUnused.BeforeAndAfterSnapshot )
			UnloadUnusedAssetsSync();
		
		using ( GeneralMemorySnapshot gen_msnap = new GeneralMemorySnapshot() )
		{
			using ( ObjectsMemorySnapshot obj_msnap = new ObjectsMemorySnapshot() )
			{
				gen_msnap.SnapshotMemory();
				obj_msnap.SnapshotMemoryFor<UnityEngine.Object>(searchResources);
				
				// This unload happens after the readings above, so AfterSnapshot records the state
				// before anything is freed.
				if ( whenToUnloadUnused == UnloadUnused.AfterSnapshot || whenToUnloadUnused == UnloadUnused.BeforeAndAfterSnapshot )
					UnloadUnusedAssetsSync();
				
				string filePath = string.Format("{0}/memsnap", Application.persistentDataPath);
				if ( !Directory.Exists(filePath) )
	                Directory.CreateDirectory(filePath);
				// Both files share one stamp and level name, so a pair can be matched. The object
				// file holds only the first page, where 0 per page means every object.
				string stamp	= DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
				File.WriteAllText(string.Format("{0}/gen_msnap_{1}_{2}.csv", filePath, Application.loadedLevelName, stamp ), gen_msnap.ToString());
				File.WriteAllText(string.Format("{0}/obj_msnap_{1}_{2}.csv", filePath, Application.loadedLevelName, stamp ), obj_msnap.ToString(0, numberOfObjectsPerPage));
			}
		}
	}
}
