/*
 * Records one point-in-time reading of managed and Unity memory into public long fields and
 * renders it as semicolon-separated text. A caller creates an instance, calls SnapshotMemory to
 * fill the fields, then calls ToString to format them. Two snapshots can be subtracted to get a
 * per-field difference. The garbage collector's total is read in every build, while the
 * profiler-backed values are filled only in debug builds and stay zero otherwise. ToString reuses
 * the StringBuilder that Dispose releases, so formatting has to happen before disposal.
 */
using System;
using System.Text;
using UnityEngine;

namespace FMemoryTools
{
    /// <summary>
    /// General memory snapshot. Takes a memory snapshot without delving in the single objects.
    /// </summary>
    public class GeneralMemorySnapshot : IDisposable
    {
		#region MEMBERS
		
        public long			totalMonoMemory;
        public long			totalUnityMemory;
        public long			monoUsedMemory;
        public long			monoHeapSize;
        public long			totalAllocMem;
        public long			totalReservedMem;
        public long			totalUnusedReservedMem;
		
		private StringBuilder sb;		
		
		#endregion MEMBERS
		
		#region CONSTRUCTORS
		
        public GeneralMemorySnapshot()
		{
            // Clear runs before sb is assigned, which is why Clear checks sb for null.
            Clear();
			sb = new StringBuilder(1024);
		}

        public void Dispose()
		{
            Clear();
			// Setting Capacity to zero drops the builder's buffer before the reference itself is
			// released.
			sb.Capacity = 0;
			sb = null;
		}
		
		#endregion CONSTRUCTORS

		#region METHODS
		
        public void Clear()
		{
            totalMonoMemory = 0;
            totalUnityMemory = 0;
            monoUsedMemory = 0;
            monoHeapSize = 0;
            totalAllocMem = 0;
            totalReservedMem = 0;
            totalUnusedReservedMem = 0;
			if ( sb != null )
				sb.Length = 0;
        }
        
		public void SnapshotMemory()
		{
			// Passing false reads the current managed total without forcing a collection first, so
			// garbage not yet collected is included.
			totalMonoMemory		= GC.GetTotalMemory(false);
			// Outside debug builds the profiler readings are forced to zero, so differences
			// between release-build snapshots change only in the Mono total.
			if ( Debug.isDebugBuild )
			{
				totalUnityMemory	= UnityEngine.Profiler.usedHeapSize;
				monoUsedMemory		= UnityEngine.Profiler.GetMonoUsedSize();
				monoHeapSize		= UnityEngine.Profiler.GetMonoHeapSize();
				totalAllocMem		= UnityEngine.Profiler.GetTotalAllocatedMemory();
				totalReservedMem	= UnityEngine.Profiler.GetTotalReservedMemory();
				totalUnusedReservedMem = UnityEngine.Profiler.GetTotalUnusedReservedMemory();
			}
			else
			{
				totalUnityMemory	= 0;
				monoUsedMemory		= 0;
				monoHeapSize		= 0;
				totalAllocMem		= 0;
				totalReservedMem	= 0;
				totalUnusedReservedMem = 0;
			}
		}
        
		public override string ToString()
		{
			sb.Length = 0;
			// The Total line adds the GC total to the profiler's used heap size. In a release
			// build totalUnityMemory is zero, so Total equals the Mono line.
			sb.AppendFormat("Total; {0}\n", MemUtils.ByteSizeDesc(totalMonoMemory+totalUnityMemory) );
			sb.AppendFormat("Mono; {0}\n", MemUtils.ByteSizeDesc(totalMonoMemory) );
			sb.AppendFormat("used; {0}\n", MemUtils.ByteSizeDesc(monoUsedMemory) );
			sb.AppendFormat("heap; {0}\n", MemUtils.ByteSizeDesc(monoHeapSize) );
			sb.AppendFormat("Unity; {0}\n", MemUtils.ByteSizeDesc(totalUnityMemory) );
			sb.AppendFormat("Tot. alloc mem; {0}\n", MemUtils.ByteSizeDesc(totalAllocMem) );
			sb.AppendFormat("Tot. reserv mem; {0}\n", MemUtils.ByteSizeDesc(totalReservedMem) );
			sb.AppendFormat("Tot. reserv unused mem; {0}\n", MemUtils.ByteSizeDesc(totalUnusedReservedMem) );
			return sb.ToString();
		}
		
		#region PUBLIC_OPERATORS

        /// <summary>
        /// Each field is subtracted on its own (lhs minus rhs), so a drop in memory gives a negative
        /// value; the result is a new instance that the caller owns and should dispose.
        /// </summary>
        public static GeneralMemorySnapshot operator -(GeneralMemorySnapshot lhs, GeneralMemorySnapshot rhs)
        {
            // Example: lhs.totalMonoMemory of 120 MB and rhs.totalMonoMemory of 100 MB give 20 MB
            // in the result.
            GeneralMemorySnapshot res = new GeneralMemorySnapshot();
            res.totalMonoMemory     = lhs.totalMonoMemory - rhs.totalMonoMemory;
            res.totalUnityMemory    = lhs.totalUnityMemory - rhs.totalUnityMemory;
            res.monoUsedMemory      = lhs.monoUsedMemory - rhs.monoUsedMemory;
            res.monoHeapSize        = lhs.monoHeapSize - rhs.monoHeapSize;
			res.totalAllocMem		= lhs.totalAllocMem - rhs.totalAllocMem;
			res.totalReservedMem	= lhs.totalReservedMem - rhs.totalReservedMem;
			res.totalUnusedReservedMem = lhs.totalUnusedReservedMem - rhs.totalUnusedReservedMem;
            return res;
        }

		#endregion PUBLIC_OPERATORS

		#endregion METHODS

	}
}
