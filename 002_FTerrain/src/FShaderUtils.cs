using UnityEngine;

/// <summary>
/// Shader helpers.
/// </summary>
public static class FShaderUtils
{
	/// <summary>
	/// Loads each given shader ahead of its first use by building a throwaway material with it, so
	/// the first object drawn with it does not stall. Entries that are not shaders are skipped;
	/// owner is the log context.
	/// </summary>
	public static void WarmupShaders(Object[] shaders, GameObject owner)
	{
		if( shaders == null )
			return;

		int warmed = 0;
		for( int i = 0; i < shaders.Length; i++ )
		{	Shader shader = shaders[i] as Shader;
			if( shader == null || !shader.isSupported )
				continue;

			Material material = new Material(shader);
			Object.DestroyImmediate(material);
			warmed++;
		}

		Debug.Log("FShaderUtils: warmed up " + warmed + " shaders", owner);
	}
}
