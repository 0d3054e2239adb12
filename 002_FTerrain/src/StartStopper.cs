/*
 * Pauses the editor with Debug.Break at each lifecycle point whose flag is set; each callback
 * checks only its own flag.
 */
using UnityEngine;

public class StartStopper : MonoBehaviour
{
	public bool pauseOnStart;
	public bool pauseOnLevelWasLoaded;
	public bool pauseOnEnable;
	public bool pauseOnDisable;
	public bool pauseOnDestroy;
	
	public void Start()
	{
		if ( pauseOnStart )
			Debug.Break();
	}
	
	public void OnLevelWasLoaded()
	{
		if ( pauseOnLevelWasLoaded )
			Debug.Break();
	}
	
	public void OnEnable()
	{
		if ( pauseOnEnable )
			Debug.Break();
	}
	
	public void OnDisable()
	{
		if ( pauseOnDisable )
			Debug.Break();
	}
	
	public void OnDestroy()
	{
		if ( pauseOnDestroy )
			Debug.Break();
	}
}
