using UnityEngine;

namespace FTerrain{
	[System.Serializable]
	public class CellDataMap : DataMap {

		public bool shouldPropagate;


		public Cell cell;


		/// <summary>
		/// Sets shouldPropagate on every call, but marks the owning cell dirty only on the clean to
		/// dirty change.
		/// </summary>
		public override void SetDirty(){
			// propagate the isDirty, but only if we mark this map dirty for the first time
			shouldPropagate = true;
			var oldDirty = isDirty;
			base.SetDirty();
			if( oldDirty == false &&  isDirty == true)
			{
				if(cell != null)
				{
					cell.SetCellDirty();
				}
			}
		}

		protected override void UnsetDirty(){
			// if this map is dirty, check to see if the cell needs unsetting too:
			var oldDirty = isDirty;
			base.UnsetDirty();
			// Only a dirty to clean change is passed on, so the cell is not unset again for maps
			// that were already clean.
			if( oldDirty == true &&  isDirty == false)
			{
				if(cell != null)
				{
					cell.UnsetCellDirty();
				}
			}
		}


		public override TMap Copy<TMap>()
		{
			var map = base.Copy<TMap>();
			var cmap = map as CellDataMap;
			if(cmap != null)
			{
				cmap.shouldPropagate = shouldPropagate;
				// The copy points at the same cell, so it marks that cell dirty too.
				cmap.cell = cell;
			}
			return map;
		}
	}

}
