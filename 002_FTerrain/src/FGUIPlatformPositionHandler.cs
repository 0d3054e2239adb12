/*
 * Serializable pairing of a label, a platform filter and the GUI positions used for those
 * platforms.
 */
using UnityEngine;

[System.Serializable]
public class FGUIPlatformPositionHandler {

    public string name;

    public FRuntimePlatformHandler platforms;

    public FGUIPositionHandler guiPositions;
}
