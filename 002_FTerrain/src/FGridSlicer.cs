/*
 * Empty MonoBehaviour with only a parameterless constructor and no behaviour.
 */
using UnityEngine;
using System;
using Object = UnityEngine.Object;

public class FGridSlicer : MonoBehaviour
{
    public FGridSlicer()
    {
    }
}
