/*
 * Moves its GameObject to a screen position picked for the device's aspect-ratio id from an
 * FGUIPositionHandler. Start does this unless externalSetup is set, in which case another
 * component must call Setup or AutoPosition.
 */
using UnityEngine;

public class FGUIObjectPlacer : MonoBehaviour {

    public FGUIPositionHandler guiPositions;
    public bool externalSetup;

    public void Start() {
        if (!externalSetup) {
            Setup();
        }
    }

    public void Setup() {
        AutoPosition(MainController.deviceAspectRatioId);
    }

    public void AutoPosition(int aspectRatio) {
        if (guiPositions == null) {
            return;
        }

        SetPosition(guiPositions.GetByAspectRatio(aspectRatio));
    }

    public void SetPosition(FGUIDevicePosition pos) {
        // Only x and y come from the entry; the object's current z is passed through.
        transform.position = pos.GetPosition(transform.position.z);

        // A zero scale in the entry means keep the current local scale.
        if (pos.GetScale() != Vector3.zero) {
            transform.localScale = pos.GetScale();
        }
    }

    public void SetPositionForAspectRatio(int aspectRatio) {
        // Writes the current position back into the handler, adding an entry when no entry has
        // this exact ratio.
        guiPositions.SetPositionForAspectRatio(aspectRatio, transform.position);
    }
}
