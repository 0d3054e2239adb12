// Stand-in for Unity's LayerMask (UnityEngine): plain real math, only the members the game uses.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        // 32 layer names; the first ones are Unity's builtin layers, user layers start empty.
        private static readonly string[] layerNames = CreateTable();

        private int m_Mask;

        private static string[] CreateTable()
        {
            string[] names = new string[32];
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = "";
            }
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            return names;
        }

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask;
            mask.m_Mask = intVal;
            return mask;
        }

        public static string LayerToName(int layer)
        {
            if (layer < 0 || layer >= layerNames.Length)
            {
                return "";
            }
            return layerNames[layer];
        }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }
            for (int i = 0; i < layerNames.Length; i++)
            {
                if (layerNames[i] == layerName)
                {
                    return i;
                }
            }
            return -1;
        }

        // Not in Unity: stands in for the project's Tags and Layers settings (user layers 8..31).
        public static void SetLayerName(int layer, string layerName)
        {
            if (layer < 0 || layer >= layerNames.Length)
            {
                throw new ArgumentOutOfRangeException("layer");
            }
            layerNames[layer] = layerName ?? "";
        }
    }
}
