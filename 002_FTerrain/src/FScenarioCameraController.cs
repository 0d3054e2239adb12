/*
 * Chooses which of several scenario cameras is active and routes their output to screen objects
 * through one shared material. Cameras and screens add themselves through the static Register
 * methods, which do anything only once Awake has set the singleton instance. Start either enables
 * everything, creates the shared render texture and binds it to the screen material, or, on a
 * listed platform, disables the listed objects and shows a default texture. In each frame with a
 * target, every camera reports target info, the best visible one is picked by the chosen rule, and
 * SelectCamera switches to it no more often than minCameraTime allows.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

public class FScenarioCameraController : MonoBehaviour {

	public static FScenarioCameraController instance;

	public List<FScenarioCameraBase> cameras;

	public enum BestCameraSelectionType {
		BestX,
		BestDist
	}

	public BestCameraSelectionType cameraSelType;

	public RenderTexture renderTexture;
	public bool useSingleRenderTexture = true;

	public int renderTexture_width = 256;
	public int renderTexture_heigth = 256;
	public int renderTexture_depth = 1;
	public RenderTextureFormat renderTexture_format = RenderTextureFormat.Default;

	public Texture2D defaultScreenTexture;


	public bool directMode;
	public bool renderTextureMode = true;

	public Vector2 minXRange;
	public Vector2 minYRange;
	public float minDist;

	public Material screenMatBase;
	public List<FScenarioCameraScreen> screens;

	public FScenarioCameraBase actualSelectedCamera;

	public float minCameraTime = 2f;
	float nextCameraTime;
	public Transform actualTarget;

	public Action<bool> onDirectModeToggle;
	public Action<bool> onRenderTextureModeToggle;

	public FPlatformAndDeviceInfo[] disableOnPlatforms;
	public GameObject[] toDisableOnPlatformDisable;

	public static void RegisterScreen(FScenarioCameraScreen sc) {
		if (instance == null)
			return;

		if (!instance.screens.Contains(sc)) {
			instance.screens.Add(sc);
		}

		if (instance.screenMatBase != null) {

			sc.SetMaterial(instance.screenMatBase);
		}
	}


	public static void DeRegisterScreen(FScenarioCameraScreen sc) {
		if (instance == null)
			return;

		if (instance.screens.Contains(sc)) {
			instance.screens.Remove(sc);
		}
	}

	public static void RegisterCamera(FScenarioCameraBase cm) {
		if (instance == null)
			return;

		if (!instance.cameras.Contains(cm)) {
			instance.cameras.Add(cm);
		}

		// The texture may still be null if this runs before Start creates it; SetRenderTexture
		// later pushes the new texture to every listed camera.
		if (instance.useSingleRenderTexture) {
			cm.SetRenderTexture(instance.renderTexture);
		}
	}


	public static void DeRegisterCamera(FScenarioCameraBase cm) {
		if (instance == null)
			return;

		if (instance.cameras.Contains(cm)) {
			instance.cameras.Remove(cm);
		}
	}

	public virtual void ToggleDirectMode(bool st) {
		if (onDirectModeToggle != null) {
			// Listeners run before the field changes, so they still read the previous directMode.
			onDirectModeToggle(st);
		}

		directMode = st;
	}

	public virtual void ToggleRenderTextureMode(bool st) {
		if (onRenderTextureModeToggle != null) {
			onRenderTextureModeToggle(st);
		}

		renderTextureMode = st;
	}


	public static void _SetTarget(Transform tr) {
		if (instance != null) {
			instance.SetTarget(tr);
		}
	}

	public virtual void Awake() {
		instance = this;
	}

	public virtual void OnDestroy() {
		// Clears the singleton only if it still points here, so a newer controller is not unset.
		if (instance == this)
			instance = null;

		onDirectModeToggle = null;
		onRenderTextureModeToggle = null;

	}

	public virtual void Start() {
		if (CheckPlatform()) {
			EnableScenarioCameras();
			CreateTexture();
			ScreenSetup();
		}
		else {
			DisableScenarioCameras();
		}
	}

	public bool CheckPlatform() {
		for (int i = 0; i < disableOnPlatforms.Length; i++) {
			// A single matching entry is enough to disable the scenario cameras.
			if (disableOnPlatforms[i].Check(MainController.actualPlatform, MainController.actualDeviceId))
				return false;
		}

		return true;
	}


	public virtual void EnableScenarioCameras() {
		if (toDisableOnPlatformDisable != null) {
			for (int i = 0; i < toDisableOnPlatformDisable.Length; i++) {
				if (toDisableOnPlatformDisable[i] != null) {
					toDisableOnPlatformDisable[i].SetActive(true);
				}
			}
		}
	}


	public virtual void DisableScenarioCameras() {

		// The material is shared by all screens, so this swaps the image on every screen at once.
		screenMatBase.mainTexture = defaultScreenTexture;

		if (toDisableOnPlatformDisable != null) {
			for (int i = 0; i < toDisableOnPlatformDisable.Length; i++) {
				if (toDisableOnPlatformDisable[i] != null) {
					toDisableOnPlatformDisable[i].SetActive(false);
				}
			}
		}
	}

	public virtual void ScreenSetup() {
		if (screenMatBase != null) {

			screenMatBase.mainTexture = renderTexture;
			if (screens != null) {
				for (int i = 0; i < screens.Count; i++) {
					if (screens[i] != null) {
						screens[i].SetMaterial(screenMatBase);
					}
				}
			}
		}
	}

	public virtual void CreateTexture() {
		RenderTexture rt = new RenderTexture(renderTexture_width, renderTexture_heigth, renderTexture_depth, renderTexture_format);
		SetRenderTexture(rt);
	}

	public virtual void SetRenderTexture(RenderTexture rt) {
		if (renderTexture != null) {
			// The previous texture is destroyed, so cameras must get the new one, which the loop
			// below does when a single texture is shared.
			Destroy(renderTexture);
		}
		renderTexture = rt;

		if (useSingleRenderTexture) {
			if (cameras != null) {
				for (int i = 0; i < cameras.Count; i++) {
					cameras[i].SetRenderTexture(renderTexture);
				}
			}
		}
	}

	public virtual void SetTarget(Transform tgt) {
		actualTarget = tgt;
		if (cameras != null) {
			for (int i = 0; i < cameras.Count; i++) {
				if (cameras[i] != null) {
					cameras[i].SetTarget(tgt);
				}
			}
		}
	}

	public virtual void Update() {
		if (actualTarget != null) {
			ProcessTargetInfos();
		}
	}

	public virtual void ProcessTargetInfos() {
		if (cameras != null) {
			Vector3 targetRelInfo = Vector3.one;
			Vector3 targetRelInfoBest = Vector3.one;


			float rangeX = 0f;
			float bestDist = 1000f;
			FScenarioCameraBase bestCamera = null;
			FScenarioCameraBase bestCameraDist = null;

			float bestX = 1000;
			float bestZ = 1000;


			for (int i = 0; i < cameras.Count; i++) {
				if (cameras[i] != null) {
					targetRelInfo = cameras[i].ProcessTargetInfo();

					// Only visible targets count. Strict comparisons mean the earliest camera in
					// the list wins ties; for example, of two cameras both reporting x 0.4, the
					// first is kept.
					if (cameras[i].target_isVisible) {

						// BEST CAMERA BASED ON X RANGE
						rangeX = targetRelInfo.x;
						if (rangeX < bestDist) {
							bestDist = rangeX;
							bestCamera = cameras[i];
						}

						// BEST CAMERA BASED ON DISTANCE
						if (targetRelInfo.z < bestZ) {
							bestZ = targetRelInfo.z;
							bestCameraDist = cameras[i];
						}
					}
				}
			}

			// If no camera sees the target, null is passed and SelectCamera keeps the current
			// camera.
			switch (cameraSelType) {
				case BestCameraSelectionType.BestDist:
					SelectCamera(bestCameraDist);
					break;
				case BestCameraSelectionType.BestX:
					SelectCamera(bestCamera);
					break;
			}
		}
	}

	public virtual void SelectCamera(FScenarioCameraBase cm) {

		if (cm == null)
			return;

		if (actualSelectedCamera == cm)
			return;

		// Refused switches do not move nextCameraTime; after a switch at 10 s with minCameraTime
		// 2, the next switch can happen at 12 s.
		if (Time.time < nextCameraTime)
			return;


		nextCameraTime = Time.time + minCameraTime;

		// Only one camera stays toggled on; the previous one is switched off first.
		if (actualSelectedCamera != null)
			actualSelectedCamera.Toggle(false);
		
		actualSelectedCamera = cm;
		actualSelectedCamera.Toggle(true);
	}
}
