/*
 * Adds nothing to ColorMap beyond two constructors that forward resolution and colour data to it.
 */
using System;
using UnityEngine;

namespace FTerrain
{
    [Serializable]
    public class GrassMap : ColorMap
    {
        #region Utility
        public GrassMap()
        {

        }

        public GrassMap(Vector2 _resolution, Color[] _data) :
            base(_resolution, _data)
        {

        }
        #endregion
    }
}
