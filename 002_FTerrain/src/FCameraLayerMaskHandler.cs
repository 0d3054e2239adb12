/*
 * Sets the culling mask of this object's camera on Awake from the mask FLayerMask returns for
 * maskType.
 */
using UnityEngine;

public class FCameraLayerMaskHandler : MonoBehaviour
{
    public FLayerMaskType maskType;

    public void Awake()
    {
        if(Debug.isDebugBuild)
            Debug.Log("FCameraLayerMaskHandler  Awake");

        camera.cullingMask = FLayerMask.GetMask(maskType);
    }
}
