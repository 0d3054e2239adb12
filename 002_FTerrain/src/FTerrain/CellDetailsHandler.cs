/*
 * Cell graphics handler with no overrides, so each inherited lifecycle hook stays empty.
 */
using UnityEngine;

namespace FTerrain
{
    [System.Serializable]
    public class CellDetailsHandler : CellGraphicsHandlerBase
    {
        public CellDetailsHandler()
        {
        }
    }
}
