/*
 * Cell graphics handler that overrides no hook, so every lifecycle call does nothing.
 */
using UnityEngine;

namespace FTerrain
{
    [System.Serializable]
    public class CellGrassHandler : CellGraphicsHandlerBase
    {
        public CellGrassHandler()
        {
        }   
    }
}
