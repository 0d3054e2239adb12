using UnityEngine;

/// <summary>
/// Stunt mode, which currently adds nothing to the shared base.
/// </summary>
public class FGameMode_Stunt : FGameMode_rcp
{

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
