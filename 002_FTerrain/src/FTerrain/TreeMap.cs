/*
 * ColorMap subclass whose two constructors add nothing beyond the base constructors they call.
 */
using UnityEngine;

using FTerrain;

namespace FTerrain
{
    [System.Serializable]
    public class TreeMap : ColorMap
    {
        public TreeMap()
        {
        }

        public TreeMap(Vector2 _resolution, Color[] _data) : base(_resolution, _data)
        {
        }
    }
}
