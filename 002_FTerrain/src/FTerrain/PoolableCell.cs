using UnityEngine;

namespace FTerrain{
	/// <summary>
	/// A poolable cell with the basic geometric/hierarchy components.
	/// </summary>
	public class PoolableCell : FPoolableBehaviour {
		
		// *Prefab wiring variables
		// wire these up in the inspector / Editor Tools package - 
		// they are needed when generating initial prefab instances
		public MeshRenderer 	meshRenderer;
		/// <summary>
		/// These components are assigned in the inspector, not looked up at run time.
		/// </summary>
		public MeshFilter 		meshFilter;
		public MeshCollider 	meshCollider;
		
		public Cell cell;
		
		/// <summary>
		/// These overrides only call the base pool hooks.
		/// </summary>
		protected override void OnPoolSetup(){
			base.OnPoolSetup();
		}
		
		protected override void OnPoolEnable(){
			base.OnPoolEnable();
		}
		
		protected override void OnPoolDisable(){
			base.OnPoolDisable();
		}
	}
}
