/*
 * Cell data map holding a public array of 2D points, which the constructor leaves null.
 */
using UnityEngine;

using FTerrain;

namespace FTerrain
{
    public class PointMap : CellDataMap
    {
        public Vector2[] points;

        public PointMap()
        {
           
        }
    }
}
