/*
 * Plays a random spark clip on this object's AudioSource at the Effects layer volume when given a
 * positive value and nothing is already playing. The source is registered with the Effects layer
 * on Start and removed again on disable.
 */
using UnityEngine;

public class SparksSoundEmitter : MonoBehaviour {


    public AudioClip[] soundArray;
	
    private void SparkSoundPlay(float value)
    {
        if (value > 0)
            if (!audio.isPlaying)
            {
                // Random.Range with int arguments excludes the upper bound, so any index from 0 to
                // Length - 1 can be picked.
                audio.clip = soundArray[Random.Range(0, soundArray.Length)];
                audio.volume = FMainAudioController.GetLayerPrototype(FAudioLayer.Effects).GetVolume();
                audio.Play();
            }

    }

    void Start()
    {
        FMainAudioController.RegisterAudioSource(FAudioLayer.Effects, audio);
    }

	// Update is called once per frame
	void Update () {
	
	}

    private void OnDisable()
    {
        FMainAudioController.DeRegisterAudioSource(FAudioLayer.Effects, audio);
    }
}
