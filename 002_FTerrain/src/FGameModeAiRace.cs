using UnityEngine;

/// <summary>
/// Scene object of a race with AI pilots: FGameModePlayer and FScenarioCameraAiController find it
/// and keep each AI's own copy of the track info (FAiTrackInfo) under it.
/// </summary>
public class FGameModeAiRace : MonoBehaviour
{
}
