/*
 * Serializable settings that pair a clip with a layer and a playback speed.
 */
using UnityEngine;

[System.Serializable ]
public class FAnimationClipInfo  {

	public AnimationClip clip;

	public int wLayer=0;

	public float wSpeed = 1;

}
