/*
 * Plays an animal's run, walk and moo sounds through a sound emitter on the same object.
 */
using UnityEngine;


[RequireComponent(typeof(FGeneralSoundEmitter))]
public class AnimalSoundManager : MonoBehaviour
{
    public FGeneralSoundEmitter emitter;
    public FSound runSound;
    public FSound walkSound;
    public FSound moohSound;

	// Use this for initialization
	void Start()
    {
        // Falls back to the required component when none was assigned, so the Play methods have an
        // emitter once Start has run.
        if (emitter == null)
        {
            emitter = GetComponent<FGeneralSoundEmitter>();
        }
	}

    public void PlayRunSound()
    {
        emitter.Play(runSound);
    }

    public void PlayWalkSound()
    {
        emitter.Play(walkSound);
    }

    public void PlayMoohSound()
    {
        // Random.value lies between 0 and 1, so about half of the calls play nothing.
        if (UnityEngine.Random.value < 0.50f)
        {
            emitter.Play(moohSound);
        }
    }
}
