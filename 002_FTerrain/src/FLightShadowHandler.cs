/*
 * On Awake, turns shadows off on this GameObject's Light when the system reports no shadow
 * support, warning in debug builds. If no Light is attached it logs an error and does nothing.
 */
using UnityEngine;

public class FLightShadowHandler : MonoBehaviour {
	void Awake() {
        Light light = GetComponent<Light>();

        if (!light)
        {
            Debug.LogError(this + " No controlled light here, this component is useless!");
            return;
        }

        if (!SystemInfo.supportsShadows)
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogWarning(this + " <b>disabling shadows</b> on " + light);
            }

            light.shadows = LightShadows.None;
        }
	}
}
