/*
 * Pairs a sound with a point; its transform field is filled on Awake and read by
 * SoundDistanceTrigger.
 */
using UnityEngine;

public class SoundNode : MonoBehaviour
{

    public FSound soundToPlay;
    public Transform transform;

	// Use this for initialization
	void Awake ()
    {
        transform = this.gameObject.transform;
	}

}
