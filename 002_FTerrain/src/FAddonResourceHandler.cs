/*
 * Describes loadable vehicle addons and hands out FVehicleAddon instances, taken from a pool or
 * instantiated from a Resources prefab. FAddonResourceHandler registers itself on MainController.
 * When a game scene loads, it builds pools for every enabled pooled addon. When a new scene is
 * about to load while the current scene type is GameScene, it clears them. LoadAddon finds an
 * FAddonResource by resourceId or name and delegates to LoadResource. A pooled addon whose pool
 * was never created yields null.
 */
using System;
using UnityEngine;

[Serializable]
public class FAddonResource
{
    #region Data

    public string name;
    public bool unlocked = true;
    public bool disabled;
    public string description;

    public string resource;
    public int resourceId;

    public bool usePool;
    /// <summary>
    /// -1 means no prototype or pool exists yet; CreatePool sets it, and ClearPool hands it by ref
    /// to the pool manager.
    /// </summary>
    public int prototypeId = -1;
    public int poolSize = 8;

    public FVehicleAddon prototype;

    #endregion

    #region Pool

    /// <summary>
    /// Does nothing once prototypeId is set, so repeated scene loads do not build a second pool.
    /// The path is rootPath + "/" + resource: "Addons" and "Wing" give "Addons/Wing", and the
    /// default empty rootPath gives "/Wing".
    /// </summary>
    public void CreatePool(string rootPath = "")
    {
        if (prototypeId == -1)
        {
            prototypeId = FPoolManager.CreatePrototype<FVehicleAddon, FPoolableBehaviour>(rootPath + "/" + resource, null);
            if (prototypeId != -1)
            {
                prototype = FPoolManager.GetPrototype<FVehicleAddon>(prototypeId);
                if (prototype == null)
                {
                    Debug.LogError("FAddonResource PrototypeSetup Error !!!! PoolManager didn't give instance !!");
                    return;
                }

                // The prototype is set up before the pool is created, and each pooled instance is
                // then set up separately below.
                prototype.PrototypeSetup();
                if (!FPoolManager.CreatePool(prototypeId, poolSize, null))
                {
                    Debug.LogError(this + " " + name + ": [ERROR] could not create pool of " + poolSize);
                }
                else
                {
                    // Every pooled object gets pool-instance setup; null entries and objects
                    // without an FVehicleAddon are skipped.
                    FPoolManager.IteratePool(prototypeId, (pbh) =>
                    {
                        if (pbh)
                        {
                            FVehicleAddon va = pbh.GetComponent<FVehicleAddon>();
                            if (va)
                            {
                                va.SetupAsPoolInstance();
                            }
                        }
                    });
                }
            }
        }
    }

    public void ClearPool()
    {
        if (prototypeId != -1)
        {
            FPoolManager.DestroyPrototypeAndItsPool(ref prototypeId, false);
        }
    }

    /// <summary>
    /// Pooled addons return null when no pool exists or the pool hands out nothing. Non-pooled
    /// addons get a new prefab copy on every call.
    /// </summary>
    public FVehicleAddon LoadResource(string rootPath)
    {
        if (usePool)
        {
            if (prototypeId != -1)
            {
                FPoolableBehaviour fpb = FPoolManager.GetInstance(prototypeId);
                if (fpb != null)
                {
                    // PoolEnable is called on the instance before it is handed out.
                    fpb.PoolEnable();
                    return fpb.GetComponent<FVehicleAddon>();
                }
                else
                {
                    Debug.LogError("FAddonResourceHandler  Failed to get pool instance " + name);
                    return null;
                }
            }
            return null;
        }
        else
        {
            return
                ((GameObject)GameObject.Instantiate((GameObject)Resources.Load(rootPath + "/" + resource)))
                    .GetComponent<FVehicleAddon>();
        }
    }

    #endregion
}

public class FAddonResourceHandler : MonoBehaviour
{
    #region Data

    public FAddonResource[] availableAddons;

    public string resourceRootPath;

    #endregion

    #region Init

    void Awake()
    {
        // Set in Awake so other code can reach this handler through MainController; OnDestroy
        // undoes both the reference and the subscription.
        MainController.addonLoader = this;
        MainController.onWillLoadScene += WillLoadScene;
    }

    // Use this for initialization
    void Start()
    {
       // Start calls this directly so the scene this object starts in also gets its pools; the
       // level argument is not read.
       OnLevelWasLoaded(0);
    }

    // Make sure we clear what we're referencin in the main static controller
    void OnDestroy()
    {
        MainController.addonLoader = null;
        MainController.onWillLoadScene -= WillLoadScene;
    }

    #endregion

    #region Pool

    void OnLevelWasLoaded(int lv)
    {
        SceneController scnt = null;

        // MainController.sceneController is used when set; otherwise the scene is searched for a
        // SceneController.
        if (MainController.sceneController == null)
        {
            scnt = GameObject.FindObjectOfType<SceneController>();
        }
        else
        {
            scnt = MainController.sceneController;
        }

        if (scnt != null)
        {
            // Pools are built only in game scenes, and only for addons that are not disabled and
            // have usePool set.
            if (scnt.sceneType == FSceneType.GameScene)
            {
                for (int i = 0; i < availableAddons.Length; i++)
                {
                    if (!availableAddons[i].disabled)
                    {
                        if (availableAddons[i].usePool)
                        {
                            availableAddons[i].CreatePool(resourceRootPath);
                        }
                    }
                }
            }
        }
    }

    void WillLoadScene()
    {
        // Clears only when the scene being left is a game scene, with the same addon filter that
        // OnLevelWasLoaded uses, so exactly the pools built there are released.
        if (MainController.actualSceneType == FSceneType.GameScene)
        {
            for (int i = 0; i < availableAddons.Length; i++)
            {
                if (!availableAddons[i].disabled)
                {
                    if (availableAddons[i].usePool)
                    {
                        availableAddons[i].ClearPool();
                    }
                }
            }
        }
    }

    #endregion
#region LoadAddon

    /// <summary>
    /// Returns null when no entry has this resourceId; the unlocked and disabled flags are not
    /// checked here.
    /// </summary>
    public FVehicleAddon LoadAddon(int id)
    {
        FAddonResource addonRes = GetAddonResource(id);
        if (addonRes == null)
        {
            return null;
        }


        return addonRes.LoadResource(resourceRootPath);
    }

    public FVehicleAddon LoadAddon(string id)
    {
        FAddonResource addonRes = GetAddonResource(id);
        if (addonRes == null)
        {
            return null;
        }


        return addonRes.LoadResource(resourceRootPath);
    }

    #endregion

    #region Addon Resource

    /// <summary>
    /// Linear search where the first match wins, so a duplicate resourceId hides later entries. A
    /// null array gives null, and null entries are skipped.
    /// </summary>
    public FAddonResource GetAddonResource(int id)
    {
        if (availableAddons == null)
        {
            return null;
        }

        for (int i = 0; i < availableAddons.Length; i++)
        {
            if (availableAddons[i] != null)
            {
                if (availableAddons[i].resourceId == id)
                {
                    return availableAddons[i];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Same search by exact, case-sensitive name.
    /// </summary>
    public FAddonResource GetAddonResource(string id)
    {
        if (availableAddons == null)
        {
            return null;
        }

        for (int i = 0; i < availableAddons.Length; i++)
        {
            if (availableAddons[i] != null)
            {
                if (availableAddons[i].name == id)
                {
                    return availableAddons[i];
                }
            }
        }

        return null;
    }

    #endregion

    /// <summary>
    /// Returns the array index, not resourceId: an entry at index 2 with resourceId 7 gives 2.
    /// availableAddons and its entries must be non-null here.
    /// </summary>
    public int GetAddonIdByName(string addonName)
    {
        for (int i = 0; i < availableAddons.Length; i++)
        {
            if (String.Compare(addonName, availableAddons[i].name) == 0)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Matches on resourceId and returns string.Empty, not null, when nothing matches.
    /// </summary>
    public string GetAddonNameById(int addonID)
    {
        for (int i = 0; i < availableAddons.Length; i++)
        {
            if (addonID == availableAddons[i].resourceId)
            {
                return availableAddons[i].name;
            }
        }
        return string.Empty;
    }
}
