/*
 * Advances the shared FDaytime.TimeOfDay each frame by scaled frame time, and on Awake registers
 * the first instance as sharedController, optionally seeding the time.
 */
using UnityEngine;


[AddComponentMenu("Daytime/Daytime Controller")]
public class DaytimeController : MonoBehaviour
{
	// Singleton instance shared with other scripts.
	public static DaytimeController sharedController;

	public bool setInitialTimeOfDay;
	public float initialTimeOfDay;
	public float timeScale = 1.0f;
	public bool updateTime;


	#region Public Interface

	public void SetInitialTimeOfDay( int hours, int minutes, int seconds, bool changingGlobalTime = false )
	{
		// Seconds since midnight, wrapped to one day: 25:00:00 gives 90000 % 86400 = 3600.
		initialTimeOfDay = ( hours * 3600 + minutes * 60 + seconds ) % 86400;

		if( changingGlobalTime )
			FDaytime.TimeOfDay = initialTimeOfDay;
	}

	#endregion


	#region MonoBehaviour Lifecycle Events

	void Awake()
	{
		Initialize();
	}
	
	void Update()
	{
		if( updateTime && timeScale != 0.0f )
		{
			FDaytime.TimeOfDay += Time.deltaTime * timeScale;
		}
	}

	void OnDestroy()
	{
		if( sharedController == this )
			sharedController = null;
	}

	#endregion


	void Initialize()
	{
		// Only the first instance seeds the time; later instances never become shared.
		if( sharedController == null )
		{
			if( setInitialTimeOfDay )
				FDaytime.TimeOfDay = initialTimeOfDay;

			sharedController = this;
		}
	}
}
