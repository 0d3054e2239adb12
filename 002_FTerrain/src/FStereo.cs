/*
 * Switches a stereo on or off: each Toggle flips on, then plays or stops the AudioSource and
 * enables or disables the sound emitter to match. The FIRShot overload ignores the shot and
 * toggles the same way.
 */
using UnityEngine;

public class FStereo : MonoBehaviour
{
    public FSoundEmitter soundEmitter;
    public AudioSource aSource;

    public bool on;

    public void Toggle()
    {
        on = !on;

        if (on == true)
        {
            if (aSource)
                aSource.Play();

            if (soundEmitter != null)
                soundEmitter.enabled = true;
        }
        else
        {
            if (aSource)
                aSource.Stop();

            if (soundEmitter != null)
                soundEmitter.enabled = false;
        }
    }

    public void Toggle(FIRShot shot)
    {
        this.Toggle();
    }
}
