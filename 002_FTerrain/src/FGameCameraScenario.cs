/*
 * A game camera that hands rendering to the scenario camera controller. Enabling it switches that
 * controller into direct mode and hides the scene GUI before the base enable runs, disabling it
 * reverses both, and the main camera it reports is whichever scenario camera the controller has
 * selected.
 */
using UnityEngine;

public class FGameCameraScenario : FGameCamera
{
    public bool setScenarioCamTarget;

    public override void Start()
    {
        base.Start();        
    }  

    public override Camera GetMainCamera()
    {
        // Returns null when there is no controller instance or no selected camera.
        if (FScenarioCameraController.instance != null && FScenarioCameraController.instance.actualSelectedCamera != null)
        {
            return FScenarioCameraController.instance.actualSelectedCamera.thisCamera;
        }
        return null;
    }

    public override void EnableCamera(bool listener)
    {
        if (FScenarioCameraController.instance != null)
        {
            FScenarioCameraController.instance.ToggleDirectMode(true);
        }
        GameController.sceneGUIController.ToggleHideGUI(true);
        base.EnableCamera(listener);
    }

    public override void DisableCamera()
    {
        if (FScenarioCameraController.instance != null)
        {
            FScenarioCameraController.instance.ToggleDirectMode(false);
        }
        GameController.sceneGUIController.ToggleHideGUI(false);
        base.DisableCamera();
    }

    public override void SetTarget(FCameraTargetInfo tgt)
    {
        base.SetTarget(tgt);
        // The target is passed on only when setScenarioCamTarget is set and the target has a
        // transform.
        if (setScenarioCamTarget && tgt != null && tgt.targetTransform != null && FScenarioCameraController.instance != null)
        {
            FScenarioCameraController.instance.SetTarget(tgt.targetTransform);
        }
    }
}
