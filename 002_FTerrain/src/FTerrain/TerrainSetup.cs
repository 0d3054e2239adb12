/*
 * Named list of per-depth LOD radii: the default constructor gives an empty list, the depth
 * constructor fills each entry with 1, and the copy constructor copies the name and every radius.
 */
using UnityEngine;

namespace FTerrain{
	[System.Serializable]
	public class TerrainSetup
	{
		public string name = "new terrain setup";
		public float[] LODRadii;
		
		public TerrainSetup() : this(0){}
		
		public TerrainSetup(int maxDepth)
		{
			LODRadii = new float[maxDepth];
			for( int i=0; i<LODRadii.Length; i++ )
				LODRadii[i] = 1;
		}
		
		public TerrainSetup(TerrainSetup ts)
		{
			name = string.Copy(ts.name);
			LODRadii = new float[ts.LODRadii.Length];
			for( int i=0; i<LODRadii.Length; i++ )
				LODRadii[i] = ts.LODRadii[i];
		}
	}
}
