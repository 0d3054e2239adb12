/*
 * Holds one private routine that stores a boolean flag as true through FPlayerPrefs.
 */
using UnityEngine;

public class PlayerPrefSet : MonoBehaviour
{
    public PlayerPrefSet()
    { }

    private void SetPref()
    {
        FPlayerPrefs.SetBool("MH_FHCH_CP", true,true, true, LorsaVex.GameDatumMergeCondition.Always);
    }
}
