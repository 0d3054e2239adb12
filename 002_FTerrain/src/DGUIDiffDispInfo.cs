/*
 * Serializable record pairing a difficulty mode with three arrays of display strings.
 */
using UnityEngine;

[System.Serializable]
public class DGUIDiffDispInfo
{
	public FDifficultyMode diff;
	public string[] throttleInfo;
	public string[] rotInfo;
	public string[] inertiaInfo;
}
