/*
 * Adds its resources to a library found by name when it starts and removes them on destroy, so the
 * library holds them only while this object exists.
 */
using UnityEngine;

public class FDynamicSoundLibrary : MonoBehaviour {
	public FResource[] resources;
    public string wantedLibraryName;
	public FResourceLibrary library;
	
	public void Start() {
        if (!string.IsNullOrEmpty(wantedLibraryName))
        {
            library = FResourceLibraryMono.GetLibraryByName(wantedLibraryName);

            library.AddResources(resources);
        }
        else
        {
            Debug.Log("FDynamicSoundLibrary NO WANTED LIBRARY NAME!!!");
        }
	}
	
	public void OnDestroy() {
        if (library != null)
		    library.RemoveResources(resources);
	}
}
