using UnityEngine;

/// <summary>
/// Wind noise of the local player's vehicle: the faster it flies, the louder and higher the wind
/// source plays, on the DirectWind audio layer. One per scene (instance).
/// </summary>
public class FWindCreator : MonoBehaviour
{
	public static FWindCreator instance;
	
	public AudioSource windSource;
	public float minPitch = 0.8f;
	public float maxPitch = 1.5f;
	public float maxVolume = 1f;
	
	void Awake()
	{
		instance = this;
		FMainAudioController.windCreator = this;
		
		if(windSource == null)
		{
			windSource = GetComponent<AudioSource>();
		}
		if(windSource != null)
		{
			windSource.loop = true;
			windSource.volume = 0f;
		}
	}
	
	void OnDestroy()
	{
		if(instance == this)
		{
			instance = null;
		}
		if(FMainAudioController.windCreator == this)
		{
			FMainAudioController.windCreator = null;
		}
	}
	
	/// <summary>
	/// normalizedSpeed runs 0..1; the attitude (local euler angles) pans the wind with the bank.
	/// </summary>
	public void SpeedWindSound(float normalizedSpeed, Vector3 attitude)
	{
		if(windSource == null)
		{
			return;
		}
		
		normalizedSpeed = Mathf.Clamp01(normalizedSpeed);
		
		windSource.volume = normalizedSpeed * maxVolume * FMainAudioController.GetLayerPrototype(FAudioLayer.DirectWind).GetVolume();
		windSource.pitch = Mathf.Lerp(minPitch, maxPitch, normalizedSpeed);
		windSource.pan = -Mathf.Sin(attitude.z * Mathf.Deg2Rad);
		
		if(normalizedSpeed > 0f && !windSource.isPlaying)
		{
			windSource.Play();
		}
		else if(normalizedSpeed <= 0f && windSource.isPlaying)
		{
			windSource.Stop();
		}
	}
}
