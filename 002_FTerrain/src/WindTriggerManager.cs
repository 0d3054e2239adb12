/*
 * Overrides the wind layer volume while something is inside this trigger and restores it on exit.
 */
using UnityEngine;

public class WindTriggerManager : MonoBehaviour
{
    [Range(0,1)]
    public float windVolume;

    private float prevVolume;
    /// <summary>
    /// Set on the first enter, so overlapping enters neither save a second previous volume nor
    /// reapply the override.
    /// </summary>
    private bool entered;
    private void OnTriggerEnter()
    {
        if (!entered)
        {
            entered = true;

            var lp = FMainAudioController.GetLayerPrototype(FAudioLayer.Wind);
            prevVolume = lp.scriptableVolume;
            lp.SetScriptableVolume(windVolume);
        }         
    }

    private void OnTriggerExit()
    {
        if (entered)
        {
            entered = false;

            // On exit, the main streaming area's wind volume takes priority; the saved value is
            // used only when no main area exists.
            if (StreamingArea.mainArea != null)
            {
                FMainAudioController.GetLayerPrototype(FAudioLayer.Wind).SetScriptableVolume(StreamingArea.mainArea.windVolume);
            }
            else
            {
                FMainAudioController.GetLayerPrototype(FAudioLayer.Wind).SetScriptableVolume(prevVolume);
            }
        }         
    }
}
