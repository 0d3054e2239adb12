/*
 * A MonoBehaviour that, at Awake, publishes its scene type, save suffix and itself to
 * MainController and registers the MainController and GameController events. At Start it can warm
 * up shaders, unload unused assets, restore quality settings, and reset the time scale. Asset
 * unloading runs as a coroutine guarded by unloadingAssets, and FreeSomeMemory can attach a
 * callback that runs once unloading finishes.
 */
using UnityEngine;
using System.Collections;

public class SceneController : MonoBehaviour
{
    public FSceneType sceneType                         = FSceneType.LoaderScene;
    public string sceneSaveSuffix                       = "sc";
    public bool revertDeviceSettings					= true;
    public bool warmupShaders			                = true;
    public float setupWaitTime;
    public bool unloadUnusedAssets;

    protected bool unloadingAssets;
    private System.Action memoryFreeDelegate;

    public virtual void Awake()
    {
        MainController.actualSceneType	                = sceneType;
        MainController.sceneController	                = this;
        MainController.sceneSaveSuffix	                = sceneSaveSuffix;

        MainController.RegisterEvents();
        GameController.RegisterEvents();
	}

	public virtual void Start()
	{
        if(warmupShaders == true && MainController.canWarmupShaders){
            Debug.Log("SceneController Start >  Warmup All Shaders");
            Shader.WarmupAllShaders();
        }

        
        if(unloadUnusedAssets == true){
				StartCoroutine(UnloadUnusedAssets());
        }
        
		if(revertDeviceSettings){
			MainController.RestoreQualitySettings();
		}
        
        // PauseGame can leave the time scale at 0, which would otherwise freeze the new scene.
        if(Time.timeScale != 1){
            Time.timeScale = 1;
        }
    }



    /// <summary>
    /// Clears MainController's reference so it does not keep pointing at a destroyed scene
    /// controller.
    /// </summary>
    public virtual void OnDestroy()
    {
        MainController.sceneController	            = null;
    }

    /// <summary>
    /// Returns immediately when an unload is already running. Otherwise it polls the AsyncOperation
    /// once per frame, then calls and clears the callback stored by FreeSomeMemory.
    /// </summary>
    public IEnumerator UnloadUnusedAssets()
	{
		if (unloadingAssets) {
			yield break;
		}
		unloadingAssets = true;;
		float st							= Time.realtimeSinceStartup;
		AsyncOperation asOp					= Resources.UnloadUnusedAssets();
		while (!asOp.isDone) {
			yield return null;
		}
		Debug.Log("SceneController UnloadUnusedAssets took  " + (Time.realtimeSinceStartup - st));
		
		unloadingAssets						= false;
		if (memoryFreeDelegate != null) {
			memoryFreeDelegate();
		}
		memoryFreeDelegate = null;
	}

    /// <summary>
    /// Ignored entirely while an unload is in progress, in which case ac is never called.
    /// GC.Collect runs right after the coroutine starts, not after the unload completes.
    /// </summary>
    public virtual void FreeSomeMemory(System.Action ac = null)
    {
        if(unloadingAssets == true){
            return;
        }
        memoryFreeDelegate							= ac;
        StartCoroutine(UnloadUnusedAssets());
        System.GC.Collect();
    }

}

[System.Serializable]
public class FSceneDisplayInfo
{
    public string sceneName;
    public string description;
    public FSingleDataInfo[] data;
}
