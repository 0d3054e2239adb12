using UnityEngine;

// Script that sets the global (frozen) light value for the ground material.
public class FGlobalLight : MonoBehaviour 
{
	public Color globalLight = Color.white;
	
	// Initialize the global light for the ground.
	void Start()
	{
		Shader.SetGlobalColor("_FGlobalLight", globalLight);
	}
}
