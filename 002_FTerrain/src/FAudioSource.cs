/*
 * Wraps one pooled AudioSource with an id and a reference volume; its effective volume is
 * refVolume times a master value, and it is available only when the source exists and is not
 * playing.
 */
using UnityEngine;

[System.Serializable]
public class FAudioSource : System.Object
{
	public AudioSource source;
	public int id;
	public bool locked;
	public float refVolume;

	public bool isAvailable()
	{
		if (source != null)
		{
			return !source.isPlaying;
		}
		return false;
	}

	public void SetMasterVolume(float vol)
	{
		if (source != null)
		{
			source.volume = (refVolume * vol);
		}
	}

	/// <summary>
	/// Lowers refVolume at 0.5 per second of real time, which takes effect when SetMasterVolume
	/// reapplies it; stops the source once its volume is 0.02 or below.
	/// </summary>
	public void FadeOut()
	{
		if (source.volume > 0.02f)
		{
			refVolume = Mathf.MoveTowards(refVolume, 0f, 0.5f * FMonoTools.realDeltaTime);
		}
		else
		{
            source.Stop();
		}
	}
}
