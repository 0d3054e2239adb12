/*
 * Keeps this GameObject alive across scene loads when dontDestroyOnLoad is set.
 */
using UnityEngine;

public class HighlanderGameObject : MonoBehaviour 
{
	public bool dontDestroyOnLoad = true;
	
	void Start()
	{
		if ( dontDestroyOnLoad ) GameObject.DontDestroyOnLoad( this.gameObject );
	}
}
