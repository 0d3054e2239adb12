/*
 * Drives the in-game map camera. Setup reads the scene controller's map mode and holder
 * transforms, can render into a runtime RenderTexture, and shows or hides the camera; Update then
 * tracks the target player on X and Z in Follow mode. Holder entries are looked up by mode to
 * place and rotate the camera, and screen rects go either to this camera or to both eyes of an
 * Oculus rig. SetupPlayers rebuilds one map sign per player from a prototype when a game mode
 * starts.
 */
using UnityEngine;

public class FGUICameraMap : MonoBehaviour
{

	public Camera thisCamera;
	
	public FGameMapMode mapMode;

	public Rect defaultCameraRect;

	public FGameMapHolderInfo actualCameraHolderInfo;

	public FGameMapHolderInfo[] cameraHolderPositions;

	public FPlayer targetPlayer;

	private Transform thisTransform;

	public float orthographicSize = 1000f;

	public FGUIMapPlayerSign playerSignPrototype;

	public FGUIMapPlayerSign[] playerSigns;

	private bool eventsRegistered;

	public bool renderTextureMode;
	public RenderTexture currentRenderTexture;
	public RenderTextureFormat runtimeRTFormat = RenderTextureFormat.ARGB32;
	public Vector2 runtimeRTSize;

	private bool followLock;

	private GameObject oculusCameraRig;
	public int oculusCameraDepth;

	public void RegisterEvents()
	{
		if(eventsRegistered)
		{
			return;
		}
		
		// Requires GameController.sceneGUIController to exist here, while DeRegisterEvents checks
		// it for null first.
		GameController.onPreGameModeStart += SetupPlayers;
		GameController.sceneGUIController.onGameGUIToggle += GameGUIToggle;
	}

	public void DeRegisterEvents()
	{
		if(eventsRegistered)
		{
			return;
		}
		
		GameController.onPreGameModeStart -= SetupPlayers;

		if(GameController.sceneGUIController != null)
		{
			GameController.sceneGUIController.onGameGUIToggle -= GameGUIToggle;
		}
	}

	public void Start()
	{
		RegisterEvents();

		// SetCameraPosition and Follow2D read thisTransform, so it must be cached before Update or
		// a GUI toggle can reach them.
		thisTransform = transform;

		Setup();

		// Defaults to the local player; SetupPlayers later switches to whichever player is flagged
		// local.
		SetPlayer(GameController.localPlayer);
	}

	public void OnDestroy()
	{
		DeRegisterEvents();
	}


	private void GameGUIToggle(bool st)
	{
		// Only showing the GUI resets the map; hiding the GUI leaves it as it is, and mode None
		// keeps it hidden.
		if(st && GameController.sceneController.mapMode != FGameMapMode.None)
		{
			ToggleMap(st);
			SetDefaultPosition();
		}
	}

	public void SetupPlayers()
	{
		// Signs from an earlier game mode are destroyed first, so repeated starts do not pile up
		// copies.
		if(playerSigns != null)
		{
			for(int i = 0; i < playerSigns.Length; i++)
			{
				if(playerSigns[i] != null)
				{
					Destroy(playerSigns[i].gameObject);
				}
			}
		}

		playerSigns = new FGUIMapPlayerSign[GameController.players.Count];
		// The prototype is active only while being cloned, so each copy starts active; it is then
		// deactivated so the template itself does not show.
		playerSignPrototype.gameObject.SetActive(true);

		for(int i = 0; i < playerSigns.Length; i++)
		{
			// Sign i follows player i, which keeps the signs index-aligned with
			// GameController.players.
			playerSigns[i] = ((GameObject)Instantiate(playerSignPrototype.gameObject)).GetComponent<FGUIMapPlayerSign>();
			playerSigns[i].transform.parent = transform;

			playerSigns[i].SetPlayer(GameController.players[i]);

			if(GameController.players[i].isLocal)
			{
				SetPlayer(GameController.players[i]);
			}
		}
		playerSignPrototype.gameObject.SetActive(false);
	}

	public void EditorSetup()
	{
		SceneControllerGame scg = FindObjectOfType<SceneControllerGame>();

		if(scg == null)
		{
			Debug.LogError("FGUICameraMap - EditorSetup() FAILED: No SceneControllerGame GameObjecty found.");
			return;
		}

		// A scene with no holder array leaves the current cameraHolderPositions untouched.
		if(scg.mapCameraHolderPositions != null)
		{
			cameraHolderPositions = scg.mapCameraHolderPositions;
		}
		else
		{
			Debug.LogError("FGUICameraMap - EditorSetup() FAILED: mapCameraHolderPositions of " + scg.name + " GameObjecty is NULL.");
		}
	}

	public void Setup()
	{
		if(GameController.sceneController == null)
		{
			return;
		}
	
		mapMode = GameController.sceneController.mapMode;

		if(GameController.sceneController.mapCameraHolderPositions != null)
		{
			cameraHolderPositions = GameController.sceneController.mapCameraHolderPositions;
		}

		if(renderTextureMode)
		{
				// Any previous texture is destroyed before a new one is created, so repeated Setup
				// calls do not keep old textures; the size is truncated, e.g. 512.7 becomes 512.
				if(currentRenderTexture != null)
				{
					Destroy(currentRenderTexture);
				}
				
				currentRenderTexture = new RenderTexture((int)runtimeRTSize.x, 
				                                         (int)runtimeRTSize.y, 1, runtimeRTFormat);

				thisCamera.targetTexture = currentRenderTexture;
		}

		// None hides the map and returns; Complete and Follow both show it at defaultCameraRect
		// and differ only in Update, where Follow tracks the player.
		switch(GameController.sceneController.mapMode)
		{
		case FGameMapMode.None:
			ToggleMap(false);
			return;

		case FGameMapMode.Complete:
			SetScreenPosition(defaultCameraRect);
			ToggleMap(true);
			break;

		case FGameMapMode.Follow:
			SetScreenPosition(defaultCameraRect);
			ToggleMap(true);
			break;
		}
		
	}

	/// <summary>
	/// overrideFollow freezes the camera at the holder by making Follow2D return early until
	/// SetDefaultPosition clears followLock.
	/// </summary>
	public void SetCamera(Rect screenPos, FGameMapMode md, bool overrideFollow = false)
	{
		SetCameraPosition(md);

		SetScreenPosition(screenPos);

		followLock = overrideFollow;
	}

	public void SetCameraPosition(FGameMapMode md)
	{
		SetCameraPosition(GetCameraPosIngoForMode(md));
	}

	/// <summary>
	/// Returns the first non-null holder whose type matches, or null, which SetCameraPosition
	/// treats as leaving the camera where it is.
	/// </summary>
	public FGameMapHolderInfo GetCameraPosIngoForMode(FGameMapMode md)
	{
		if(cameraHolderPositions != null)
		{
			for(int i = 0; i < cameraHolderPositions.Length; i++)
			{
				if(cameraHolderPositions[i] != null)
				{
					if(cameraHolderPositions[i].type == md)
					{
						return cameraHolderPositions[i];
					}
				}
			}
		}

		return null;
	}

	public void SetCameraPosition(FGameMapHolderInfo info)
	{
		if(info == null)
		{
			return;
		}

		actualCameraHolderInfo = info;
		
		// Position and rotation are copied once; later moves of the holder are not followed.
		thisTransform.position = info.holder.position;
		thisTransform.rotation = info.holder.rotation;
	}

	public void SetPlayer(FPlayer pl)
	{
		targetPlayer = pl;
	}

	public void SetDefaultPosition()
	{
		// Restores the scene's mode, releases any follow lock and puts the camera back at the
		// default rect and at that mode's holder.
		mapMode = GameController.sceneController.mapMode;
		followLock = false;
		SetScreenPosition(defaultCameraRect);
		SetCameraPosition(mapMode);
	}

	public void ToggleMap(bool st)
	{
		gameObject.SetActive(st);
	}

	public void SetScreenPosition(Vector2 pos, Vector2 size)
	{
		SetScreenPosition(new Rect(pos.x, pos.y, size.x, size.y));
	}

	public void SetScreenPosition(Rect wP)
	{
		// In render-texture mode the viewport rect is not changed at all.
		if(renderTextureMode)
		{
			Debug.LogWarning("FGUICameraMap - SetScreenPosition() - renderTextureMode is TRUE, do nothing");
			return;
		}

		// With an Oculus rig, both eye cameras get the same rect in place of thisCamera.
		if(oculusCameraRig != null)
		{
			Camera leftCamera = FOculusHandler.GetLeftCamera(oculusCameraRig);
			Camera rightCamera = FOculusHandler.GetRightCamera(oculusCameraRig);
			
			leftCamera.rect = wP;
			rightCamera.rect = wP;
		}
		else
		{
			thisCamera.rect = wP;
		}
	}

	public void Update()
	{
		switch(mapMode)
		{
		case FGameMapMode.None: 
			break;

		case FGameMapMode.Follow:
			if(targetPlayer != null)
				Follow2D(targetPlayer);
			break;

		case FGameMapMode.Complete:
			break;
		}
	}

	public void Follow2D(FPlayer pl)
	{
		if(pl == null || followLock)
		{
			return;
		}

		// Only X and Z follow the player and the height stays; a camera at (0,500,0) and a player
		// at (20,3,40) give (20,500,40).
		Vector3 pos = thisTransform.position;
		pos.x = pl.transform.position.x;
		pos.z = pl.transform.position.z;
		
		thisTransform.position = pos;
	}

	public void SetOculusCamera(GameObject ocr)
	{
		// The returned rig is kept so SetScreenPosition can later reach its eye cameras.
		oculusCameraRig = FOculusHandler.SetOculusCamera(thisCamera, oculusCameraRig, ocr, 
		                                                 oculusCameraDepth, Vector3.zero, true, true, orthographicSize, false);
	}
}
