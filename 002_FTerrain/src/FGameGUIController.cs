using UnityEngine;

/// <summary>
/// Base of a scene's GUI controllers (the in-game HUD and the main menu): its dfGUI root, the 2D
/// and 3D GUI cameras, and the move of the GUI camera to an Oculus rig.
/// </summary>
public class FGameGUIController : MonoBehaviour
{
	public dfGUIManager dfManager;
	public Camera guiCamera;
	public Camera gui3DCamera;

	/// <summary>
	/// Raised when the camera the GUI is drawn with changes (the Oculus rig's eye camera).
	/// </summary>
	public event System.Action<Camera> onMainGUICameraChange;

	protected GameObject oculusGUICamera;

	bool eventsRegistered;

	/// <summary>
	/// True only when this call registered, so subclasses subscribe exactly once.
	/// </summary>
	public virtual bool RegisterEvents()
	{
		if(eventsRegistered) return false;

		eventsRegistered = true;
		return true;
	}

	public virtual bool DeRegisterEvents()
	{
		if(!eventsRegistered) return false;

		eventsRegistered = false;
		return true;
	}

	public virtual void Awake()
	{
		if(dfManager == null) dfManager = GetComponentInChildren<dfGUIManager>();
		if(guiCamera == null && dfManager != null) guiCamera = dfManager.GetComponentInChildren<Camera>();
	}

	/// <summary>
	/// Registers the events and hands this controller to the GUI buttons below it.
	/// </summary>
	public virtual void Start()
	{
		RegisterEvents();

		FGUIButton[] buttons = GetComponentsInChildren<FGUIButton>(true);
		for(int i = 0; i < buttons.Length; i++)
		{
			buttons[i].SetController(this);
		}
	}

	public virtual void Update()
	{
	}

	public virtual void OnDestroy()
	{
		DeRegisterEvents();

		onMainGUICameraChange = null;
	}

	/// <summary>
	/// Puts an Oculus camera rig from the prefab under the GUI camera, which is turned off; the
	/// rig's left eye becomes the GUI camera.
	/// </summary>
	public virtual void SetOculusCamera(GameObject oculusCameraPrefab)
	{
		if(guiCamera == null || oculusCameraPrefab == null) return;

		oculusGUICamera = FOculusHandler.SetOculusCamera(guiCamera, oculusGUICamera, oculusCameraPrefab, (int)guiCamera.depth, Vector3.zero,
		                                                 true, guiCamera.orthographic, guiCamera.orthographicSize, true);

		Camera eye = FOculusHandler.GetLeftCamera(oculusGUICamera);

		if(eye != null && eye != guiCamera)
		{
			guiCamera = eye;

			if(onMainGUICameraChange != null) onMainGUICameraChange(guiCamera);
		}
	}
}
