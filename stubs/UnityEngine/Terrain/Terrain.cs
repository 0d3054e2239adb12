// Stand-in for Unity's Terrain (UnityEngine): renders nothing; keeps the settings the game sets and samples the TerrainData heightmap.
using System.Linq;

namespace UnityEngine
{
    public class Terrain : Behaviour
    {
        public TerrainData terrainData { get; set; }
        public float detailObjectDistance { get; set; } = 80f;
        public float detailObjectDensity { get; set; } = 1f;
        public bool castShadows { get; set; } = true;

        internal Terrain leftNeighbor, topNeighbor, rightNeighbor, bottomNeighbor;

        public static Terrain[] activeTerrains
        {
            get { return FindObjectsOfType<Terrain>().Where(t => t.enabled).ToArray(); }
        }

        // Height of the terrain surface under worldPosition, relative to the terrain's position (Unity ignores the terrain's rotation and scale).
        public float SampleHeight(Vector3 worldPosition)
        {
            if (terrainData == null)
            {
                return 0f;
            }
            Vector3 local = worldPosition - transform.position;
            Vector3 size = terrainData.size;
            float u = size.x != 0f ? Mathf.Clamp01(local.x / size.x) : 0f;
            float v = size.z != 0f ? Mathf.Clamp01(local.z / size.z) : 0f;
            return terrainData.GetInterpolatedHeight(u, v);
        }

        public void SetNeighbors(Terrain left, Terrain top, Terrain right, Terrain bottom)
        {
            leftNeighbor = left;
            topNeighbor = top;
            rightNeighbor = right;
            bottomNeighbor = bottom;
        }
    }
}
