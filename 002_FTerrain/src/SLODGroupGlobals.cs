using UnityEngine;

public static class SLODGroupGlobals
{
	public const string colliderRegex = @"_COLL";
	public const string lodRegex = @"_LOD[0-9]";
	public const string poolHolderName = @"__proot";
	public const string kWantedParentTag = "WantedParent";


	/// <summary>
	/// Default LOD fade time. The controller replaces it with globalFadeTimeInSeconds while it is
	/// active.
	/// </summary>
	public const float kDefaultLODFadeTime = 1.0f; // fade perc per second, 1.0f == 1s

	// gets set at runtime by FFadeShaderController
	public static float kLODFadeTime = kDefaultLODFadeTime;
	public static bool lodXFadeEnabled = false;

	// custom clips: 0=LOD0/1=LOD1/2=LOD2/3=MAX/shadow
	public static readonly float[] predefinedLODs = new float[] { 0.5f, 0.3f, 0.15f, 0.08f, 0.01f };
	public static readonly int[][] lighmappingGroups = new int[][]
	{
		new int[] {4,5,6,7}, // top to 1/8 of childCount == high
		new int[] {2,3}, // till 1/8 of childCount == medium
		new int[] {0,1} // till end == low
	};
}
