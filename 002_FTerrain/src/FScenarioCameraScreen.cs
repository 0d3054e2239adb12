/*
 * Registers with the camera controller in Start, deregisters on destroy, and assigns the
 * controller's shared material to its renderer, so texture changes show on every screen.
 */
using UnityEngine;

public class FScenarioCameraScreen : MonoBehaviour {
	public Material actualScreenMat;
	public Renderer actualScreenRenderer;


	protected virtual void Start () {
		FScenarioCameraController.RegisterScreen (this);
	}

	protected virtual void OnDestroy () {
		FScenarioCameraController.DeRegisterScreen (this);
	}

	public void SetMaterial(Material mat) {
		actualScreenMat = mat;
		if (actualScreenRenderer != null) {
			actualScreenRenderer.sharedMaterial = actualScreenMat;
		}
	}
}
