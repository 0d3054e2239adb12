/*
 * Static helpers for memory reports. ByteSizeDesc turns a byte count into short text with a
 * 1024-scaled unit, and GetMemorySize asks the profiler for one object's runtime size, returning
 * zero outside debug builds.
 */
using UnityEngine;

namespace FMemoryTools
{
	/// <summary>
	/// Memory utilities collection
	/// </summary>
	public abstract class MemUtils
	{
		#region CONSTRUCTORS_[PROTECTED]

		protected MemUtils()
		{}

		#endregion CONSTRUCTORS_[PROTECTED]
		
		#region PUBLIC_UTILS

		/// <summary>
		/// Builds US byte-metric human-readable representation of <paramref name="bytes"/>
		/// </summary>
		public static string ByteSizeDesc(long bytes)
		{
			// The unit is chosen from the absolute value but the signed value is printed. So -2048
			// gives "-2.000 KB", 1536 gives "1.500 KB", and anything below 1024 prints the raw
			// count with "B".
			long abs_bytes = (bytes >= 0) ? bytes : -bytes;
			if ( abs_bytes < 1024L )
			{							
				return string.Format("{0} B", bytes ); /* bytes */
			}
			if ( abs_bytes < 1024L*1024 )
			{				
				return string.Format("{0:F3} KB", bytes/1024f ); /* kilobytes */			
			}
			if ( abs_bytes < 1024L*1024*1024 )
			{				
				return string.Format("{0:F3} MB", bytes/1024f/1024f ); /* megabytes */							
			}
			return string.Format("{0:F3} GB", bytes/1024f/1024f/1024f ); /* gigabytes */												
		}

		public static int GetMemorySize( UnityEngine.Object obj ) {
			int memsize = 0;
			if ( UnityEngine.Debug.isDebugBuild )
				memsize = UnityEngine.Profiler.GetRuntimeMemorySize(obj);
			return memsize;
		}
		
		#endregion PUBLIC_UTILS

    }
}
