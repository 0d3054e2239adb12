/*
 * A debug-only component that records memory use over time into CSV files under the persistent
 * data path. Each frame, Update reads Mono used and heap size plus Unity allocated and reserved
 * memory, and derives the change since the previous frame. It writes one row to the log that
 * OnEnable opens and OnDisable closes. Inspector settings can hide the delta columns unless they
 * pass a comparison, and can trigger a full object snapshot when the frame-to-frame change jumps
 * past a limit. A separate analyzer runs the same sampling on a background thread with its own
 * context, file and local state, taking a snapshot at each new peak.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;
using FMemoryTools;

public class MemoryScavenger : MonoBehaviour
{
#region NESTED_TYPES
    /// <summary>
    /// Holds per-run settings for the analyzer thread. The main thread sets stop and the thread
    /// reads it on each pass, so each run gets a fresh instance and an old thread keeps its own
    /// flag.
    /// </summary>
    private class AnalyzerCtx
    {
        public string persispath;
        public string phasename;
        public int loadedLevel;
        public int phase;
        public bool stop;
        public int sleepMs;
    }

    /// <summary>
    /// Selects the comparison against memDeltaCmpValue that a delta must pass before Update writes
    /// it. The Abs variants compare absolute values against the absolute comparison value.
    /// </summary>
    public enum LogIfMemDeltaIs
    {
        NonZero,
        LessThan,
        GraterThan,
        EqualTo,
        LessThanAbs,
        GreaterThenAbs
    }
#endregion NESTED_TYPES

#region DATA
	/// <summary>
	/// This value is in KB and is multiplied by 1024 in Update, so the default 4096 gives a limit
	/// of 4,194,304 bytes.
	/// </summary>
	[Tooltip("Min. memory delta to trigger Automatic Object Snapshotting")]
	public int			aosMemDeltaLimitKB =	4*1024;
	[Tooltip("Do a memory snapshot when memory varies consistently")]
	public bool			automaticObjectSnapshotting;
	public bool			conditionedLogging;
	public LogIfMemDeltaIs logOnlyIfMemDeltaIs;
	/// <summary>
	/// This value is compared directly with byte deltas, so it is in bytes, unlike
	/// aosMemDeltaLimitKB.
	/// </summary>
	public int			memDeltaCmpValue;

    /// <summary>
    /// A value of -1 marks that there is no reading yet. Update treats a negative previous reading
    /// as the first frame and writes "--" for its delta.
    /// </summary>
    private long        totalMem = -1; // reserved
    private long        currMem = -1; // used
    private long        prevTotal = -1;
    private long        memDelta = -1;
	private long        unityTotalMem = -1;
	private long        unityCurrMem = -1;
	private long        unityPrevTotal = -1;
	private long        unityMemDelta = -1;

	private FileStream	memlog				= null;
	private StreamWriter wrt				= null;
	private DateTime	startTime			= DateTime.Now;
	private DateTime	time				= DateTime.Now;
	private TimeSpan	wrtSpan;
	private string		memlog_filename		= null;
	private Thread		analyzer			= null;
	private AnalyzerCtx	ctx					= null;
    private long        memoryPressure		= -1;

	/// <summary>
	/// This holds the delta from the frame before, so the automatic trigger can compare two
	/// consecutive deltas.
	/// </summary>
	private long 		lastMemDelta		= -1;
	private long 		lastUnityMemDelta	= -1;
#endregion DATA

#region METHODS
	#region BASIC_OVERRIDES

	private void OnEnable()
	{
		// Release builds get no log: the component destroys its GameObject and returns before
		// opening any file.
		if ( !Debug.isDebugBuild )
		{
			Debug.LogError("Memory Scavenger: this is not a debug build!");
			GameObject.Destroy(gameObject);
			return;
		}

		// The object is kept across level loads, so one log covers the whole session.
		DontDestroyOnLoad(gameObject);
        ctx = new AnalyzerCtx();
        ctx.persispath = string.Format("{0}/mem.scavenger/", Application.persistentDataPath);
        ctx.loadedLevel = Application.loadedLevel;
        ctx.phase = 0;
        ctx.phasename = "memory_curve";
        ctx.stop = false;
        
		// reset variables
		totalMem		= -1;
		currMem			= -1;
		prevTotal		= -1;
		memDelta		= -1;
		
		unityTotalMem	= -1;
		unityCurrMem	= -1;
		unityPrevTotal	= -1;
		unityMemDelta	= -1;

		lastUnityMemDelta = -1;
		lastMemDelta	= -1;

		startTime		= DateTime.Now;
		time			= DateTime.Now;
        
		if ( !Directory.Exists(ctx.persispath) )
            Directory.CreateDirectory(ctx.persispath);
            
	    // The name carries the phase name and a timestamp to the second. FileMode.CreateNew throws
	    // IOException if that file already exists, for example on a second enable within the same
	    // second.
	    memlog_filename = string.Format("{0}/memlog_{1}_{2}.csv", ctx.persispath, ctx.phasename, DateTime.Now.ToString("[HH.mm.ss dd.MM.yyyy]"));
        Console.WriteLine("[MemoryScavenger]: memlog_filename = {0}", memlog_filename);
	    memlog = new FileStream(memlog_filename, FileMode.CreateNew, FileAccess.Write );
        wrt = new StreamWriter( memlog, Encoding.UTF8 );
		// The header's column order matches the write order in Update.
		wrt.WriteLine("Time; dT; Mono Used; Mono Tot. Reserved; Mono Delta; Unity Used; Unity Tot. Reserved; Unity Delta");
	}
	
	private void OnDisable()
	{
		// The log is closed here, so a later OnEnable starts a new file instead of appending.
		if ( memlog != null )
			memlog.Dispose();
		memlog = null;
		if ( wrt != null )
			wrt.Dispose();
		wrt = null;
		memlog_filename = null;
        ctx = null;
	}
	
	private void Update()
	{
        // The previous readings are saved before the new ones overwrite currMem and unityCurrMem.
        prevTotal = currMem;
		unityPrevTotal = unityCurrMem;
		// used memory within a Mono collection heap
		// WARNING: don't allocate any managed memory between prevTotal and totalMem!!!
		currMem = UnityEngine.Profiler.GetMonoUsedSize();
		unityCurrMem = UnityEngine.Profiler.GetTotalAllocatedMemory();
		// total allocated Mono collection heap size
		totalMem = UnityEngine.Profiler.GetMonoHeapSize();
		unityTotalMem = UnityEngine.Profiler.GetTotalReservedMemory();
		
		// lastMemDelta is kept before memDelta is replaced. On the first frame prevTotal is -1, so
		// memDelta is set to -1 as a placeholder.
		lastMemDelta = memDelta;
		if ( prevTotal >= 0 )
		{
	        memDelta    = currMem - prevTotal;
		}
		else
		{
			memDelta = -1;
		}
		lastUnityMemDelta = unityMemDelta;
		if ( unityPrevTotal >= 0 )
		{
	        unityMemDelta    = unityCurrMem - unityPrevTotal;
		}
		else
		{
			unityMemDelta = -1;
		}
        
        // object snapshotting
        if ( automaticObjectSnapshotting )
        {
            long memDeltaLimit = 1024*aosMemDeltaLimitKB;
            // This fires on a jump against the previous direction, for either Mono or Unity
            // memory. That is a rise of at least the limit after a flat or falling delta, or a
            // drop of at least the limit after a flat or rising one. Example: lastMemDelta 0 then
            // memDelta 5 MB triggers, but two 5 MB rises in a row trigger only the first.
            if ( ( 
                    ( lastMemDelta <= 0 && memDelta >= memDeltaLimit ) ||
                    ( lastMemDelta >= 0 && memDelta <= -memDeltaLimit )
                )
                ||
                (
                    ( lastUnityMemDelta <= 0 && unityMemDelta >= memDeltaLimit ) ||
                    ( lastUnityMemDelta >= 0 && unityMemDelta <= -memDeltaLimit )
                )
                )
            {
                Debug.Log("MemoryScavenger: <b>taking automatic memory snapshot</b> lastMemDelta: " +lastMemDelta +" memDelta: " +memDelta +" lastUnityMemDelta: " +lastUnityMemDelta +" unityMemDelta: " +unityMemDelta );
                using ( ObjectsMemorySnapshot objmsnap = new ObjectsMemorySnapshot() )
                {
                    // This snapshots every loaded object, including assets, and writes all of them
                    // to persistentDataPath itself rather than the mem.scavenger folder.
                    objmsnap.SnapshotMemoryFor<UnityEngine.Object>(searchResources:true);
                    string stamp = DateTime.Now.ToString("(HH.mm.ss dd.MM.yyyy)");
                    File.WriteAllText(string.Format("{0}/obj_msnap_{1}_{2}.csv", Application.persistentDataPath, Application.loadedLevelName, stamp ), objmsnap.ToString(0, 0));                
                }
            }
        }
        
        time = DateTime.Now;
		wrtSpan = time-startTime;
        // The row columns are: wall-clock time, time since enable, Mono used, Mono heap, Mono
        // delta, Unity allocated, Unity reserved, Unity delta.
        wrt.Write(time.ToString("HH:mm:ss.fffffff"));
		wrt.Write(";\t");
		wrt.Write(wrtSpan.ToString());
		wrt.Write(";\t");
        wrt.Write(currMem);
        wrt.Write(";\t");
		wrt.Write(totalMem);
        wrt.Write(";\t");
        // With conditionedLogging off, the delta is always written. With it on, the delta becomes
        // "--" unless it passes the chosen comparison. In the Mono column, LessThan and
        // LessThanAbs include equality.
        if ( !conditionedLogging ||
	        ( (logOnlyIfMemDeltaIs == LogIfMemDeltaIs.NonZero && memDelta != 0) ||
		      (logOnlyIfMemDeltaIs == LogIfMemDeltaIs.GraterThan && memDelta >= memDeltaCmpValue) ||
	          (logOnlyIfMemDeltaIs == LogIfMemDeltaIs.LessThan && memDelta <= memDeltaCmpValue) || 
	          (logOnlyIfMemDeltaIs == LogIfMemDeltaIs.EqualTo && memDelta == memDeltaCmpValue) || 
	          (logOnlyIfMemDeltaIs == LogIfMemDeltaIs.GreaterThenAbs && Math.Abs(memDelta) >= (memDeltaCmpValue>0?memDeltaCmpValue:-memDeltaCmpValue)) || 
	          (logOnlyIfMemDeltaIs == LogIfMemDeltaIs.LessThanAbs && Math.Abs(memDelta) <= (memDeltaCmpValue>0?memDeltaCmpValue:-memDeltaCmpValue)) 
	        )
        )
        {
			if ( prevTotal >= 0 )
			{
		        wrt.Write(memDelta);
			}
			else
			{
				wrt.Write("--");
			}
        }
        else
        {
			wrt.Write("--");
        }
		wrt.Write(";\t");
        wrt.Write(unityCurrMem);
        wrt.Write(";\t");
		wrt.Write(unityTotalMem);
        wrt.Write(";\t");
        // The Unity column differs from the Mono one. NonZero passes when either delta is nonzero,
        // and LessThan and LessThanAbs are strict, so a delta equal to memDeltaCmpValue is hidden.
        if ( !conditionedLogging ||
	        ( (logOnlyIfMemDeltaIs == LogIfMemDeltaIs.NonZero && (memDelta != 0 || unityMemDelta != 0)) ||
		      (logOnlyIfMemDeltaIs == LogIfMemDeltaIs.GraterThan && unityMemDelta >= memDeltaCmpValue) ||
	          (logOnlyIfMemDeltaIs == LogIfMemDeltaIs.LessThan && unityMemDelta < memDeltaCmpValue) || 
	          (logOnlyIfMemDeltaIs == LogIfMemDeltaIs.EqualTo && unityMemDelta == memDeltaCmpValue) || 
	          (logOnlyIfMemDeltaIs == LogIfMemDeltaIs.GreaterThenAbs && Math.Abs(unityMemDelta) >= (memDeltaCmpValue>0?memDeltaCmpValue:-memDeltaCmpValue)) || 
	          (logOnlyIfMemDeltaIs == LogIfMemDeltaIs.LessThanAbs && Math.Abs(unityMemDelta) < (memDeltaCmpValue>0?memDeltaCmpValue:-memDeltaCmpValue)) 
	        )
        )
        {
			if ( unityPrevTotal >= 0 )
			{
		        wrt.Write(unityMemDelta);
			}
			else
			{
				wrt.Write("--");
			}
        }
        else
        {
			wrt.Write("--");
        }
		wrt.Write("\n");
        // The writer is flushed every frame, so each row reaches the file as soon as it is
        // written.
        wrt.Flush();
	}
	#endregion BASIC_OVERRIDES

#region ANALYSIS
	/// <summary>
	/// Stops any running analyzer, then starts a background thread with a new context. The new
	/// thread logs to persistentDataPath itself and samples about every 33 ms.
	/// </summary>
	private void AnalyzerStart(int phase, string phasename)
	{
		AnalyzerStop();
		ctx = new AnalyzerCtx();
        ctx.persispath = Application.persistentDataPath;
        ctx.loadedLevel = Application.loadedLevel;
        ctx.phase = phase;
        ctx.phasename = phasename;
        ctx.stop = false;
        ctx.sleepMs = 33;
		analyzer = new Thread(Thread_Analyzer);
		analyzer.IsBackground = true;
		analyzer.Start(ctx);
	}
	
	private void AnalyzerStop()
	{
		if ( ctx != null )
		{
			ctx.stop = true;
			if ( analyzer != null )
			{
				// The thread gets one second to see the stop flag and exit cleanly; .NET cannot abort
				// a thread, so one still busy ends itself at its next check of the flag.
				analyzer.Join(1000);
			}
		}
	}
	
	/// <summary>
	/// All readings are local, so this loop shares nothing with Update except through ctx. The file
	/// is closed by the using blocks when the loop ends.
	/// </summary>
	private void Thread_Analyzer( System.Object obj )
	{
        AnalyzerCtx ctx		= obj as AnalyzerCtx;
		long totalMem		= -1; // unity
		long currMem		= -1; // mono
		long prevTotal		= -1;
		long memDelta		= -1;
		long memoryUsage	= -1;
		long unityTotalMem	= -1;
		long unityCurrMem	= -1;
		long unityPrevTotal	= -1;
		long unityMemDelta	= -1;
		long unityUsage		= -1;

        string memlog_filename = string.Format("{0}/memlog_{1}_{2}.csv", ctx.persispath, ctx.phasename, DateTime.Now.ToString("[HH.mm.ss dd.MM.yyyy]"));
        Console.WriteLine("[MemoryScavenger]: memlog_filename = {0}", memlog_filename);
	    using ( FileStream memlog	= new FileStream(memlog_filename, FileMode.CreateNew, FileAccess.Write ) )
		{
	        using ( StreamWriter writer	= new StreamWriter( memlog, Encoding.UTF8 ) )
			{
    			writer.WriteLine("Time;\tDelta\tTime;\tMono Used;\tMono Delta;\tMono Max;\tUnity Used;\tUnity Delta;\tUnity Max;\t");
                
				DateTime startTime	= DateTime.Now;
				DateTime time		= DateTime.Now;
				TimeSpan wrtSpan;
			
		        while ( !ctx.stop )
		        {
					bool anySnap = false;
					
                    prevTotal = currMem;
					unityPrevTotal = unityCurrMem;
					// used memory within a Mono collection heap
					currMem = UnityEngine.Profiler.GetMonoUsedSize();
					// A new Mono peak, including the first sample since memoryUsage starts at -1,
					// triggers a snapshot.
					if ( memoryUsage == -1 || memoryUsage < currMem ) 
					{
						memoryUsage = currMem;
						if ( !anySnap )
						{
							anySnap = true;
							// memory snapshot!
							MemorySnapshooter.TakeSnapshot(
							                               searchResources:true,
														   whenToUnloadUnused:MemorySnapshooter.UnloadUnused.BeforeAndAfterSnapshot,
														   numberOfObjectsPerPage:0);
						}
					}
					// Unity allocated memory is tracked the same way, but anySnap limits each pass
					// to one snapshot even when both peaks rise together.
					unityCurrMem = UnityEngine.Profiler.GetTotalAllocatedMemory();
					if ( unityUsage == -1 || unityUsage < unityCurrMem ) 
					{
						unityUsage = unityCurrMem;
						if ( !anySnap )
						{
							anySnap = true;
							// memory snapshot!
							MemorySnapshooter.TakeSnapshot(
							                               searchResources:true,
														   whenToUnloadUnused:MemorySnapshooter.UnloadUnused.BeforeAndAfterSnapshot,
														   numberOfObjectsPerPage:0);
						}
					}
					// total allocated Mono collection heap size
					totalMem = UnityEngine.Profiler.GetMonoHeapSize();
					unityTotalMem = UnityEngine.Profiler.GetTotalReservedMemory();
			        if ( prevTotal >= 0 )
			        {
				        memDelta    = currMem - prevTotal;
			        }
			        else
			        {
						memDelta = -1;
			        }
			        if ( unityPrevTotal >= 0 )
			        {
				        unityMemDelta    = unityCurrMem - unityPrevTotal;
			        }
			        else
			        {
						unityMemDelta = -1;
			        }

					time = DateTime.Now;
					wrtSpan = time - startTime;
					writer.Write(time.ToString("HH:mm:ss.fffffff"));
					writer.Write(";\t");
					writer.Write(wrtSpan.ToString());
					writer.Write(";\t");
			        // profile memory status
			        writer.Write(currMem);
			        writer.Write(";\t");
			        if ( prevTotal >= 0 )
			        {
				        writer.Write(memDelta);
			        }
			        else
			        {
				        writer.Write("--");
			        }
			        writer.Write(";\t");
					writer.Write(totalMem);
			        writer.Write(";\t");
			        // profile memory status
			        writer.Write(unityCurrMem);
			        writer.Write(";\t");
			        if ( unityPrevTotal >= 0 )
			        {
				        writer.Write(unityMemDelta);
			        }
			        else
			        {
				        writer.Write("--");
			        }
			        writer.Write(";\t");
					writer.Write(unityTotalMem);
			        writer.Write(";\t");
			        writer.Write("\n");
			        writer.Flush();
					// The sleep sets the sampling interval. stop is checked only between passes,
					// so a stop takes effect once the current pass finishes.
					Thread.Sleep(ctx.sleepMs);
				} // while
		    } // using		
		} // using		
	}
#endregion ANALYSIS

#endregion METHODS
}
