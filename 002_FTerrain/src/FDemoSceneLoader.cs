/*
 * Component whose Start and Update callbacks run no code.
 */
using UnityEngine;

public class FDemoSceneLoader : MonoBehaviour {
	
	
	void Start ()
	{
	}
	
	void Update () 
	{
	
	}
}
