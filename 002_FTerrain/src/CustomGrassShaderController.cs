using UnityEngine;

/// <summary>
/// Holds the view distance of the custom grass shader and publishes it as the global shader value
/// _FGrassSqrViewDist (squared, as the shader compares squared distances).
/// </summary>
public class CustomGrassShaderController : MonoBehaviour
{
	public static CustomGrassShaderController sharedController;

	[SerializeField]
	private float grassSqrViewDistance = 6400f;

	public float GrassSqrViewDistance
	{
		get { return grassSqrViewDistance; }
		set
		{
			grassSqrViewDistance = value;
			Shader.SetGlobalFloat("_FGrassSqrViewDist", grassSqrViewDistance);
		}
	}

	void Awake()
	{
		sharedController = this;
		GrassSqrViewDistance = grassSqrViewDistance;
	}

	void OnDestroy()
	{
		if (sharedController == this)
			sharedController = null;
	}
}
