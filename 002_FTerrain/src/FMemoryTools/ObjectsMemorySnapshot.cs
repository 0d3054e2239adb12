/*
 * Collects the loaded objects of a chosen type, sorts them by runtime memory size from largest to
 * smallest, and totals their size. SnapshotMemoryFor finds candidates, either everything Unity has
 * loaded including assets or only active scene objects. It then hands them to
 * SnapshotMemoryFromListFor, which filters, sorts and sums. ToString writes a header with type,
 * count and total, followed by one line per object for a single page of the sorted list. Clear and
 * Dispose drop the stored object references.
 */
using System;
using System.Text;
using UnityEngine;

namespace FMemoryTools
{
    /// <summary>
    /// Single objects memory snapshot. It contains all objects of a certain type.
    /// </summary>
    public class ObjectsMemorySnapshot : IDisposable
    {
		#region MEMBERS
		
		public int totalObjectCount;
		/// <summary>
		/// This is the sum of MemUtils.GetMemorySize over the kept objects, so it stays zero
		/// outside debug builds.
		/// </summary>
		public int totalObjectMemory;
		
		public UnityEngine.Object[]	snapshotObjects;
		public Type snapshotType;

		private StringBuilder sb;

		#endregion MEMBERS
		
		#region CONSTRUCTORS
		
		public ObjectsMemorySnapshot()
		{
			Clear();
			sb = new StringBuilder(1024);
		}
		
		public bool HasSnapshot {
			get { return (snapshotObjects!=null); }
		}
		
		public void Dispose()
		{
			Clear();
			sb.Capacity = 0;
			sb = null;
		}
		
		#endregion CONSTRUCTORS
		
		#region METHODS
		
		public void Clear()
		{
			totalObjectCount = 0;
			totalObjectMemory = 0;
			if ( snapshotObjects != null )
			{
				for ( int i=0; i<snapshotObjects.Length; i++ )
					snapshotObjects[i] = null;
			}
			snapshotObjects = null;
			// After Clear the type is reset to UnityEngine.Object, and HasSnapshot stays false
			// until a snapshot method assigns the array.
			snapshotType = typeof(UnityEngine.Object);
			if ( sb!= null )
				sb.Length = 0;
		}
		
		public void SnapshotMemoryFor<TObjType>(bool searchResources, Predicate<TObjType> match = null) where TObjType:UnityEngine.Object
		{
			UnityEngine.Object[]	foundObjects = null;
			if ( searchResources )
			{
				// Passing true searches everything Unity has loaded, including assets and inactive
				// objects; false returns only active scene objects.
				foundObjects = Resources.FindObjectsOfTypeAll<TObjType>();
			}
			else
			{
				foundObjects = GameObject.FindObjectsOfType<TObjType>();
			}
			
			SnapshotMemoryFromListFor<TObjType>(foundObjects, match);
			for ( int i=0; i<foundObjects.Length; i++ )
				foundObjects[i] = null;
			foundObjects = null;
		}
		
		public void SnapshotMemoryFromListFor<TObjType>(UnityEngine.Object[] list,  Predicate<TObjType> match = null) where TObjType:UnityEngine.Object
		{
            totalObjectCount	= 0;
			totalObjectMemory	= 0;
			snapshotObjects		= null;
			snapshotType = typeof(TObjType);
			// An object is kept when it is non-null, its runtime type is TObjType or derives from
			// it, and the optional predicate accepts it after a cast to TObjType.
			snapshotObjects = Array.FindAll(list, o =>  (o != null) && 
                                    (   (o.GetType() == snapshotType) ||
                                        o.GetType().IsSubclassOf(snapshotType) ) &&
                                        (match==null || match(o as TObjType) ));
			list = null;
			// The comparer swaps its operands to sort largest first, so sizes 10, 300 and 40 end
			// up ordered 300, 40, 10.
			Array.Sort(snapshotObjects, (o0, o1) => MemUtils.GetMemorySize(o1).CompareTo(MemUtils.GetMemorySize(o0)));
			
            totalObjectCount = snapshotObjects.Length;
            
			UnityEngine.Object obj = null;
			for ( int i=0; i<snapshotObjects.Length; i++ )
			{
				obj = snapshotObjects[i];
				if ( obj == null )
					continue;
				GetMemorySizeAndUpdateTotalMemory(obj);
			}
		}
		
		private int GetMemorySizeAndUpdateTotalMemory(UnityEngine.Object obj) {
			int memsize = MemUtils.GetMemorySize(obj);
			totalObjectMemory += memsize;
			return memsize;
		}

		public string ToString( int pageNumber, int objectsPerPage = 10)
		{
			if ( !HasSnapshot ) return string.Empty;
			
			sb.Length = 0;
			sb.AppendFormat("{0}; {1}; {2}\n", snapshotType.Name, totalObjectCount, MemUtils.ByteSizeDesc(totalObjectMemory) );

			// Zero means one page holding every object.
			if ( objectsPerPage == 0 )
				objectsPerPage = totalObjectCount;
			
			int row;
			int rowEnd;
			UnityEngine.Object o = null;
			row = Mathf.Max(0, pageNumber*objectsPerPage);
			// The start is pulled back so the last page is full. With 25 objects and 10 per page,
			// page 2 starts at 20, is moved back to 15, and lists rows 15 to 24, overlapping page
			// 1. With fewer objects than one page, the start stays 0 and rowEnd is capped at the
			// count.
			row = Mathf.Max(0, Mathf.Min(row, totalObjectCount-objectsPerPage));
			rowEnd = row+objectsPerPage;
			rowEnd = Mathf.Min(rowEnd, totalObjectCount);
			for ( int i=row; i<rowEnd; i++ )
			{
				o = snapshotObjects[i];
				if ( o == null )
					continue;
				string name = string.IsNullOrEmpty(o.name) ? "<no name>" : o.name;
				// Double quotes are stripped from names. The fields are name, size text, runtime
				// type name, instance id and hide flags.
				sb.AppendFormat("{0}; {1}; {2}; {3}; {4}\n", name.Replace("\"",string.Empty), MemUtils.ByteSizeDesc(MemUtils.GetMemorySize(o)), o.GetType().Name, o.GetInstanceID(), o.hideFlags );
			}
				
			return sb.ToString();
		}
		
		#endregion METHODS
	}
}
