/*
 * Loads a platform-specific prefab through FGameObjectPlatformLoadInfo and can instantiate it.
 * Awake schedules the parameterless LoadGo after waitTime seconds. That method picks the quality
 * or device id from MainController, lets the first matching platform entry load the prefab from
 * resourceFolderPath, and instantiates it when instantiateOnLoad is set. The instance goes at
 * wantedPosition, or keeps the prefab's own transform when ignorePosition is set.
 */
using UnityEngine;

public class FPlatformGOLoader : MonoBehaviour {

	public bool useQualityId;
	public FGameObjectPlatformLoadInfo[] platforms;
	
	private FGameObjectPlatformLoadInfo actualGo;
	
	public Vector3 wantedPosition;
	
	public float waitTime;
	public bool unloadOnDestroy = true;
	public bool instantiateOnLoad;
	public string resourceFolderPath;
	public GameObject instantiatedOBJ;
	public bool ignorePosition;
	public bool loadOnStart = true;
	
	void Awake()
	{
		if(loadOnStart)
			Invoke("LoadGo",waitTime);
	}

	void OnDestroy()
	{
		// Cancelling stops a still-pending delayed load from running on a destroyed loader.
		CancelInvoke("LoadGo");
		if(unloadOnDestroy)
			UnloadGo();
	}
	
	void LoadGo()
	{
		if(useQualityId)
			LoadGo(MainController.actualPlatform,MainController.qualitySettingId);
		else
			LoadGo(MainController.actualPlatform,MainController.actualDeviceId);
	}
	
	public void LoadGo(Vector3 pos)
	{
		wantedPosition = pos;
		LoadGo();
	}
	
	public void LoadGo(RuntimePlatform plt, int deviceId)
	{
		if(platforms == null)
			return;
		// Any previous instance is destroyed first, so each load replaces it.
		UnloadGo();
		for(int i = 0; i < platforms.Length; i++)
		{
			if( platforms[i].platform.Check(plt))
			{
				actualGo = platforms[i];
				actualGo.LoadGo(deviceId,resourceFolderPath, useQualityId);

				if(instantiateOnLoad && actualGo.loadedGo && !ignorePosition)
				{
					instantiatedOBJ = (GameObject)Instantiate(actualGo.loadedGo, wantedPosition, Quaternion.identity );
				}
				else if(instantiateOnLoad && actualGo.loadedGo)
				 	instantiatedOBJ = (GameObject)Instantiate(actualGo.loadedGo);

				return;
			}
		}
	}
	
	public void UnloadGo()
	{
		// Without a prior load, instantiatedOBJ is left alone even if it is set.
		if(actualGo == null)
			return;
		if(instantiatedOBJ != null)
			Destroy(instantiatedOBJ);
		actualGo = null;
	}
}
