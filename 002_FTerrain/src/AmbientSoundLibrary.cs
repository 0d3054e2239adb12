using System;
using UnityEngine;

/// <summary>
/// The ambient sounds of one time of day. Their clips come from the resource library named
/// wantedLibraryName (the general one when empty), which SetupFResourcesLibrary hands to each
/// sound.
/// </summary>
[Serializable]
public class AmbientSoundLibrary
{
	public string wantedLibraryName;
	public DaytimeSpan dayTime;
	public FAmbientSound[] soundLibrary;
	
	public void SetupFResourcesLibrary()
	{
		FResourceLibrary library = string.IsNullOrEmpty(wantedLibraryName)
			? FResourceLibraryMono.GeneralResourceLibrary
			: FResourceLibraryMono.GetLibraryByName(wantedLibraryName);
		
		if(soundLibrary == null)
		{
			return;
		}
		for(int i = 0; i < soundLibrary.Length; i++)
		{
			if(soundLibrary[i] != null)
			{
				soundLibrary[i].FResourceLibrary = library;
			}
		}
	}
}
