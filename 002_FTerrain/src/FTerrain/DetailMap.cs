/*
 * A ColorMap that adds nothing of its own; both constructors only pass through to ColorMap.
 */
using System;
using UnityEngine;

namespace FTerrain
{
    [Serializable]
    public class DetailMap : ColorMap
    {
        public DetailMap()
            : base()
        {
            
        }

        public DetailMap(Vector2 _resolution, Color[] _data)
            : base(_resolution, _data)
        {
            
        }

        
    }
}
