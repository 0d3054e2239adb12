/*
 * Cell data map holding an array of GameObject references, which starts as an empty array rather
 * than null. Copy gives the duplicate its own array holding the same object references. Loading
 * treats the map as loaded whenever the array exists, even with no elements. Save and unload only
 * pass on the base result.
 */
using UnityEngine;

using FTerrain;

namespace FTerrain
{
    public class ObjectMap : CellDataMap
    {
        public GameObject[] data;

        public ObjectMap()
        {
           data = new GameObject[0];
        }

        public override TMap Copy<TMap>()
        {
            TMap newMap = base.Copy<TMap>();

            // Copy Data
            if (data != null)
            {
                ObjectMap newScatter = newMap as ObjectMap;
                if (newScatter != null)
                {
                    // Array.Copy copies the references, so both maps point at the same GameObjects
                    // while either array can be resized or reassigned independently.
                    newScatter.data = new GameObject[data.Length];
                    System.Array.Copy(data, newScatter.data, data.Length);
                }
            }

            return newMap;
        }

        protected override void Internal_Load(string path, string name)
        {
            base.Internal_Load(path, name);
            m_isLoaded = (data != null);
        }

        protected override bool Internal_Save(string path, string name)
        {
            if (!base.Internal_Save(path, name))
            {
                return false;
            }

            return true;
        }

        protected override bool Internal_Unload()
        {
            if (!base.Internal_Unload())
            {
                return false;
            }
            return true;
        }
    }
}
