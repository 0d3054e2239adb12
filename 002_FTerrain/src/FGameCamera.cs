/*
 * Drives a Unity camera rig that groups main and background cameras and manages their field of
 * view, culling distances, target, post effects, look-back state and height above ground. Awake
 * fills the main camera list from cameraObject when it is unassigned, then collects every non-null
 * camera into allCameras, which SetFOV and GetFOV rely on. ActivateWithTarget enables the rig
 * first and then sets the target, and setting a target broadcasts SetCameraTarget to this object
 * and its children. Subclasses override SetTarget and EnableCamera to add their own movement.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Groups several effect components under one name so HandlePostEffect can switch them together.
/// </summary>
[Serializable]
public class FCameraPostEffectInfo
{
	public MonoBehaviour[ ] effect;
	public string			name = string.Empty;

	public FCameraPostEffectInfo( )
	{
		name = string.Empty;
	}

	public void Enable( )
	{
		if (effect != null)
		{
			for (int i = 0; i < effect.Length; i++)
			{
				effect[i].enabled =  true;
			}
		}
	}

	public void Disable( )
	{
		if (effect != null)
		{
			for (int i = 0; i < effect.Length; i++)
			{
				effect[i].enabled =  false;
			}
		}
	}

	/// <summary>
	/// Sets enabled on each non-null component to st; a null array does nothing.
	/// </summary>
	public void Toggle( bool st )
	{
		if (effect != null)
		{
			for (int i = 0; i < effect.Length; i++)
			{
				if (effect[i] != null)
				effect[i].enabled =  st;
			}
		}
	}
}

public class FGameCamera : MonoBehaviour
{
	public string 				name;
	public string				displayName;
	public FCameraType			type;
	public FCameraTargetInfo	actualTarget;
	public bool disabled;
	public bool hasTarget;
	public AudioListener		aListener;
	public GameObject			cameraObject;
	public Camera[ ]			mainCamera;
	public Camera[ ]			backgroundCamera;
	public bool 				canLookBack;
	public bool 				lookingBack;
	/// <summary>
	/// Holds 1 normally and -1 while looking back; subclasses scale the follow distance by it.
	/// </summary>
	public float				lookBackMultiplier = 1;
	public float				minFOV = 30;
	/// <summary>
	/// Used as the field of view at close range by subclasses, and restored on every camera when
	/// FOV handling is switched off.
	/// </summary>
	public float				maxFov = 30;
	public float				maxHeightFromGround = 10000;
	public Transform			thisTransform;
	/// <summary>
	/// Seconds between ground raycasts; 0.1 allows at most ten casts per second.
	/// </summary>
	public float				heightFromGroundUpdateRate = .1f;
	public Collider				cameraCollider;
	public FCameraPostEffectInfo[ ] postEffects;
	public bool					handleFov;
	public bool					positionLock;
	public bool					rotationLock;
	public float				currentHeightFromGround;
	public bool					ignoreGroundHeightUpdate;
	public LayerMask			heightUpdateLayerMask;
	public bool 				lockPositionOnPlayerDead = true;

	private float 				nextHeightUpdateTime;
	private Ray 				heightRay;
	private RaycastHit 			heightRayHit;
	/// <summary>
	/// Main cameras come first, then background cameras, so GetFOV reads a main camera whenever one
	/// exists.
	/// </summary>
	protected List<Camera> 		allCameras;
	protected Rigidbody			thisRigidbody;
	private bool				registered = false;
	
	public virtual void Awake( )
	{
		if (Debug.isDebugBuild)
		{
			Debug.Log("FGameCamera Awake()");
		}
		RegisterEvent( );
		
		// Only an unassigned array is replaced; an assigned empty array is kept.
		if (cameraObject != null && mainCamera == null)
		{
			mainCamera = new Camera[1]{ cameraObject.camera };
		}
		
		if (thisRigidbody == null)
		{
			thisRigidbody = rigidbody;
		}
		
		// Must run before SetFOV or GetFOV, which read only allCameras.
		SetupAllCameras( );
		thisTransform = transform;
		aListener = gameObject.GetComponent<AudioListener>( );
	}
	
	public virtual void OnDestroy( )
	{
		DeregisterEvent( );
	}
	
	/// <summary>
	/// Casts straight down from the camera up to maxHeightFromGround, so the result stays between 0
	/// and that limit, and a miss counts as the full limit.
	/// </summary>
	public virtual void UpdateHeightFromGround( )
	{
		if (ignoreGroundHeightUpdate == true || Time.time < nextHeightUpdateTime)
		{
			return;
		}

		nextHeightUpdateTime = Time.time + heightFromGroundUpdateRate;

		heightRay.origin = thisTransform.position;
		heightRay.direction = -Vector3.up;

		if (Physics.Raycast(heightRay, out heightRayHit, maxHeightFromGround, heightUpdateLayerMask))
		{
			currentHeightFromGround = Mathf.Clamp(heightRayHit.distance, 0, maxHeightFromGround);
		}
		else
		{
			currentHeightFromGround = maxHeightFromGround;
		}
	}

	/// <summary>
	/// Returns the first main camera, or null when none is assigned.
	/// </summary>
	public virtual Camera GetMainCamera( )
	{
		if (mainCamera != null && mainCamera.Length > 0)
		{ return mainCamera[ 0 ]; }
		else
		{ return null; }
	}
	
	/// <summary>
	/// Recomputed on every enable so hasTarget matches the current target.
	/// </summary>
	public virtual void OnEnable( )
	{
		if (actualTarget != null && actualTarget.targetTransform != null)
		{
			hasTarget = true;
		}
		else
		{
			hasTarget = false;
		}
	}
	
	public virtual void SetupAllCameras( )
	{
		allCameras = new List<Camera>( );
		int i = 0;
		if (mainCamera != null)
		{
			for (i = 0; i < mainCamera.Length; i++)
			{
				if (mainCamera[ i ] != null)
				{
					allCameras.Add(mainCamera[ i ]);
				}
			}
		}

		if (backgroundCamera != null)
		{
			for (i = 0; i < backgroundCamera.Length; i++)
			{
				if (backgroundCamera[ i ] != null)
				{
					allCameras.Add(backgroundCamera[ i ]);
				}
			}
		}
	}
	
	/// <summary>
	/// Switching off while handling is on first restores maxFov on all cameras; switching on only
	/// sets the flag.
	/// </summary>
	public void SetFovHandling( bool st )
	{
		if (st == true && handleFov == false)
		{
			handleFov = true;
		}
		else
		if (st == false && handleFov == true)
		{
			SetFOV( maxFov );
		}
		
		handleFov = st;
	}
	
	public virtual void SetFOV( float tgt )
	{
		if (allCameras != null)
		{
			for (int i = 0; i < allCameras.Count; i++)
			{
				if (allCameras[ i ] != null)
				{
					allCameras[ i ].fieldOfView =  tgt;
				}
			}
		}
	}
	
	/// <summary>
	/// -1 means there is no usable camera to read.
	/// </summary>
	public virtual float GetFOV( )
	{
		if (allCameras != null && allCameras.Count > 0 && allCameras[ 0 ] != null)
		{
			return allCameras[ 0 ].fieldOfView;
		}
		else
		{
			return -1;
		}
	}

	public virtual void Start( )
	{
	}
	
	/// <summary>
	/// Fills a missing targetRigidbody from the target transform; a null target clears hasTarget
	/// and sends no broadcast.
	/// </summary>
	public virtual void SetTarget( FCameraTargetInfo tgt )
	{
		actualTarget =  tgt;
		if (actualTarget != null && actualTarget.targetRigidbody == null && actualTarget.targetTransform != null)
		{
			actualTarget.targetRigidbody = actualTarget.targetTransform.GetComponent<Rigidbody>( );
		}

		if (actualTarget != null && actualTarget.targetTransform != null)
		{
			hasTarget = true;
			gameObject.BroadcastMessage("SetCameraTarget", tgt.targetTransform, SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			hasTarget = false;
		}
	}
	
	/// <summary>
	/// Builds a 32-entry per-layer distance array in which 0 leaves a layer at the far clip plane.
	/// For example, an entry for a layer at index 8 with distance 200 sets distances[8] to 200.
	/// Unknown names resolve to -1 and log a warning, and later entries for the same layer
	/// overwrite earlier ones.
	/// </summary>
	public virtual void SetCullingInfos( float baseDist, FLayerCullingInfo[ ] infos, float backgroundDist = -1 )
	{
		float[ ] distances = new float[32];
		int  i = 0;
		
		if (infos != null && infos.Length > 0)
		{
			for (i = 0; i < infos.Length; i++)
			{
				int l = LayerMask.NameToLayer(infos[ i ].layerName);

				if (Debug.isDebugBuild)
				{
					Debug.Log("FGameCamera  SetCullingInfos now setting " + infos[ i ].layerName);
				}
				
				if (0 <= l && l < 32)
				{
					if (Debug.isDebugBuild)
					{
						Debug.Log("FGameCamera  SetCullingInfos now setting " + infos[ i ].layerName);
					}
					distances[ l ] = infos[ i ].maxViewDistance;
				}
				else
				{
					Debug.LogWarning(
						String.Format("Misconfigured Layer {0} '{1}' in Layer Culling Infos", i,	infos[ i ].layerName),	gameObject);
				}
			}
		}

		for (i = 0; i < mainCamera.Length; i++)
		{
			Debug.Log("Camera " + mainCamera[ i ].gameObject.name + " setting far clip plane " + baseDist);
			mainCamera[ i ].farClipPlane = baseDist;
			mainCamera[ i ].layerCullDistances = distances;
		}
		
		// The default backgroundDist of -1 leaves background cameras untouched.
		if (backgroundCamera != null && backgroundDist >= 0)
		{
			for (i = 0; i < backgroundCamera.Length; i++)
			{
				backgroundCamera[ i ].farClipPlane = backgroundDist;
			}
		}
	}
	
	public void EnableCollider( )
	{
		if (cameraCollider != null)
		{
			cameraCollider.enabled =  true;
		}
	}

	public void DisableCollider( )
	{
		if (cameraCollider != null)
		{
			cameraCollider.enabled =  false;
		}
	}

	/// <summary>
	/// The listener argument decides whether this rig's AudioListener is active.
	/// </summary>
	public virtual void EnableCamera( bool listener )
	{
		enabled = true;
		
		if (!string.IsNullOrEmpty(displayName))
		{
			FConsole.LogGeneral("Camera : " + displayName);
		}
		
		if (aListener != null)
		{
			aListener.enabled = listener;
		}
		
		// Publishes the transform other code should treat as the active camera, preferring
		// cameraObject over this object.
		if (cameraObject != null)
		{
			GameController.actualCameraTransform =  cameraObject.transform;
		}
		else
		{
			GameController.actualCameraTransform =  thisTransform;
		}
		
		gameObject.SetActive(true);
	}

	public virtual void DisableCamera( )
	{
		enabled = false;
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Position is locked only when lockPositionOnPlayerDead is set.
	/// </summary>
	public virtual void PlayerDead( )
	{
		if (lockPositionOnPlayerDead == true)
		{
			positionLock = true;
		}
	}

	/// <summary>
	/// Only flips the registered flag, so repeated calls have no further effect.
	/// </summary>
	void RegisterEvent( )
	{
		if (registered == true)
		{
			return;
		}
		
		registered = true;
	}

	void DeregisterEvent( )
	{
		if (registered == false)
		{
			return;
		}
		
		registered = false;
	}
	
	public void ActivateWithTarget( FCameraTargetInfo tgt )
	{
		ActivateWithTarget(tgt, true);
	}
	
	/// <summary>
	/// The camera is enabled and its object activated before SetTarget broadcasts to it.
	/// </summary>
	public void ActivateWithTarget( FCameraTargetInfo tgt, bool listener )
	{
		EnableCamera(listener);
		SetTarget(tgt);
		lookingBack = false;
	}
	
	/// <summary>
	/// Ignored entirely when canLookBack is false.
	/// </summary>
	public virtual void LookBack( bool status )
	{
		if (Debug.isDebugBuild)
		{
			Debug.Log("FgameCamera lookBack " + status + " canLookBack "   + canLookBack);
		}

		if (canLookBack == false)
		{
			return;
		}
		
		lookingBack = status;
		if (lookingBack)
		{
			lookBackMultiplier = -1;
		}
		else
		{
			lookBackMultiplier = 1;
		}
	}
	
	/// <summary>
	/// Only the first entry whose name matches is toggled.
	/// </summary>
	public virtual void HandlePostEffect( string nm, bool wantedStatus )
	{
		if (postEffects != null)
		{
			for (int i = 0; i < postEffects.Length; i++)
			{
				if (postEffects[ i ] != null && postEffects[ i ].name == nm)
				{
					postEffects[ i ].Toggle( wantedStatus );
					break;
				}
			}
		}
	}
	
	public virtual void ToggleAllPostEffects( bool wantedStatus )
	{
		if (postEffects != null)
		{
			for (int i = 0; i < postEffects.Length; i++)
			{
				if (postEffects[ i ] != null)
				{
					postEffects[ i ].Toggle( wantedStatus );
				}
			}
			
			// Re-sends the current target a tenth of a second later through DelayedSetTarget.
			Invoke("DelayedSetTarget",.1f);
		}
	}

	/// <summary>
	/// Unlike SetTarget, this never clears hasTarget.
	/// </summary>
	public virtual void DelayedSetTarget( )
	{
		if (actualTarget != null && actualTarget.targetTransform != null)
		{
			hasTarget = true;
			gameObject.BroadcastMessage("SetCameraTarget", actualTarget.targetTransform, SendMessageOptions.DontRequireReceiver);
		}
	}
}
