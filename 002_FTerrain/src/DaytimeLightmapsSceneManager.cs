/*
 * Declares a serializable pair of materials, nested so it can be edited in the Inspector.
 */
using UnityEngine;

public class DaytimeLightmapsSceneManager : MonoBehaviour
{
    [System.Serializable]
    public class MaterialCouple
    {
        public Material material;
        public Material baketimeReplace;
    }
}
