/*
 * Draws an aiming reticle for a weapon and keeps a fixed set of per-target marker objects. Awake
 * and Start do nothing, so Setup must be called explicitly. Setup instantiates the pointer prefab
 * of the default configuration. With advanced targeting and a targeting system, Setup also
 * subscribes UpdateTargets to the system's list event and builds maxTargets markers. Each frame
 * Update places the pointer by raycast or at a fixed distance according to positionMode.
 * UpdateTargets pairs markers with the system's current targets. OnDisable releases all markers,
 * and OnEnable rebuilds them once Setup has run.
 */
using UnityEngine;

public class FWeaponPointer : MonoBehaviour 
{
	public FWeaponPointerPosMode positionMode;
	public FWeaponPointerRotMode rotationMode;
	/// <summary>
	/// Size of the marker array built by SetupTargets; targets beyond this count get no marker in
	/// UpdateTargets.
	/// </summary>
	public int maxTargets = 5;
	public FWeaponPointerConfiguration actualConfiguration;
	public FWeaponPointerConfiguration defaultConfiguration;
	public bool useDefaultPointerWhenNull;
	
	public bool advancedTargeting;
	public FWeaponPointerTarget[] targetGraphics;
	public FWeaponPointerTarget targetPrototype;
	/// <summary>
	/// -1 means clone targetPrototype instead of taking markers from the GUI3D effects pool.
	/// </summary>
	public int targetEffectsPoolPrototypeId;
	public FTargetingSystem targetingSystem;
	
	private Vector3 pointerSize;
	public float positionOffset = 0.2f;
	/// <summary>
	/// Raycast hits nearer than this hide the pointer for that frame.
	/// </summary>
	public float minHitDistance = 0.5f;
	public Transform pointerObj;
	public Transform shootPositionObj;
	public int rotMode;
	private RaycastHit hit;
	/// <summary>
	/// Set by SetPointer; Update does nothing while false, which keeps it from touching a missing
	/// configuration or pointer object.
	/// </summary>
	private bool ready ;
	
	private Transform thisTransform;
	
	public bool disablePointer;
	public bool hasShootAtPosition;
	
	/// <summary>
	/// Set by Toggle and cleared by OnDisable; it gates re-showing the pointer in Update and all of
	/// UpdateTargets.
	/// </summary>
	public bool pointerStatus;
	private bool confChanged;
	
	public bool scaleWithGUI;
	
	private Quaternion tmpRot;
	public Vector3 mainDir;
	
	/* Awake() */
	/*---------------------------------------------------*/
	
	protected virtual void Awake ()
	{
	}
	
	/* Start */
	/*---------------------------------------------------*/
	
	protected virtual void Start () 
	{
	}
	
	/* Setup() */
	/*---------------------------------------------------*/
	
	public void Setup()
	{
		// OnEnable treats a non-null thisTransform as the sign that Setup has already run.
		thisTransform = transform;
		// If actualConfiguration already holds the default asset, no prefab is instantiated and
		// ready depends on an existing pointerObj.
		SetPointer(defaultConfiguration);
		
		if (advancedTargeting)
			if (targetingSystem)
			{
				SetupTargetingSystem();
				SetupTargets();
			}
	}
	
	/* RegisterTargetingSystemEvents() */
	/*---------------------------------------------------*/
	
	protected void RegisterTargetingSystemEvents()
	{
		if (targetingSystem != null)				
		{
			// Unsubscribed in OnDestroy through DeRegisterTargetingSystemEvents.
			targetingSystem.targetListUpdated += UpdateTargets;
		}
	}
	
	/* DeRegisterTargetingSystemEvents() */
	/*---------------------------------------------------*/
	
	protected void DeRegisterTargetingSystemEvents()
	{
		if (targetingSystem != null)				
		{
			targetingSystem.targetListUpdated -= UpdateTargets;
		}
	}
	
	/* SetupTargetingSystem() */
	/*---------------------------------------------------*/
	
	protected void SetupTargetingSystem()
	{
		if (targetingSystem != null)
		{
			RegisterTargetingSystemEvents();
		}
	}
	
	/* SetupTargets() */
	/*---------------------------------------------------*/
	
	protected void SetupTargets()
	{
		// First delete all targets
		
		if (targetGraphics != null)
		{
			// Pooled markers go back to their pool; unpooled ones are destroyed.
			for (int i = 0 ; i < targetGraphics.Length ; i++)
			{
				if (targetGraphics[i] != null)
				{
					if (targetGraphics[i].poolBehaviour != null)
					{
						targetGraphics[i].poolBehaviour.PoolDisable(true);
					}
					else
					{
						Destroy(targetGraphics[i].gameObject);
					}
				}
			}
		}
		
		// Then reinit with new maxtargets
		
		targetGraphics = new FWeaponPointerTarget[maxTargets];
		
		// Every slot of the fresh array starts null and is filled from the effects pool or by
		// cloning targetPrototype.
		for (int i = 0 ; i < targetGraphics.Length ; i++)
		{
			if (targetGraphics[i] == null)
			{
				if (targetEffectsPoolPrototypeId != -1)
				{
					FPoolableBehaviour npfx = FEffectsPoolsManager.GetInstance(PoolEffectType.GUI3D, targetEffectsPoolPrototypeId);
					
					if (npfx != null)
					{
						targetGraphics[i] = npfx.GetComponent<FWeaponPointerTarget>();
						npfx.PoolEnable();
					}
					else
					{
						// The slot stays null; the loops below skip null slots, but UpdateTargets
						// logs an error for each one.
						Debug.LogError(" FWeaponPointer POOL GET INSTANCE FAIL !!!" , this);
					}
				}
				else
				{
					targetGraphics[i] = (FWeaponPointerTarget)Instantiate(targetPrototype);
				}
			}
			
			if (targetGraphics[i] != null) 
			{
				// Markers start hidden until UpdateTargets assigns them a target.
				targetGraphics[i].SetStatus(FWeaponPointerTargetStatus.Disabled);
				targetGraphics[i].useShootAtPosition = hasShootAtPosition;
			}
		}
	}
	
	public void UpdateShootAtPositionForTarget(FTarget tgt, Vector3 pos)
	{
		// Only a marker currently tracking tgt is updated; an untracked target is ignored.
		FWeaponPointerTarget graphics = GetGraphicsForTarget(tgt);
		
		if (graphics != null)
		{
			graphics.SetShootAtPosition(pos);
		}
	}
	
	
	/* SetPointer() */
	/*---------------------------------------------------*/
	
	public void SetPointer(FWeaponPointerConfiguration conf)
	{
		// A null conf becomes the default only when useDefaultPointerWhenNull is set; otherwise
		// null is kept and the pointer ends up not ready.
		if ((conf == null) && (useDefaultPointerWhenNull))			 
		{
			conf = defaultConfiguration;
		}

		// Configurations are compared by reference, so passing the same asset again keeps the
		// existing pointer object.
		if (conf != actualConfiguration)		
		{
			confChanged = true;
		}
		
		else
		{
			confChanged = false;
		}
		
		actualConfiguration = conf;
		
		// Pointer changed
		
		if ((pointerObj != null) && (confChanged))
		{
			// A changed configuration destroys the old pointer so the new prefab replaces it; an
			// unchanged one is reactivated.
			Destroy(pointerObj.gameObject);
		}
		
		else if (pointerObj != null)
		{
			pointerObj.gameObject.SetActive(true);
		}
		
		if (actualConfiguration == null)
			Debug.Log("FWeaponPOinter  SetPointer()     actualConfiguration is NULL !!!", this);  
		
		if (confChanged)
		{
			if ((actualConfiguration != null) && (actualConfiguration.pointerPrefab)) 
			{
				pointerObj = ((GameObject) Instantiate(actualConfiguration.pointerPrefab)).transform;
				
				if (scaleWithGUI)
				{
					// The raycast modes in Update overwrite localScale every hit with the size
					// lerp, so this GUI scaling lasts only in FixedDistance mode.
					pointerObj.localScale = pointerObj.localScale * MainController.guiScale;
				}
				
				ready = true;
			}
			
			else
			{
				// A null configuration or one without a prefab leaves the pointer not ready, so
				// Update skips it.
				ready = false;
			}
		}
		
		else
		{
			ready = (actualConfiguration != null) && (pointerObj != null);
		}
	}
	
	/* Toggle() */
	/*---------------------------------------------------*/
	
	public void Toggle (bool st)
	{
		// Setting enabled to false fires OnDisable, which releases all markers, and true fires
		// OnEnable, which rebuilds them.
		pointerStatus = st;
		
		enabled = st;
		
		if (st == false)
		{
			SetTargetStatus(FWeaponPointerTargetStatus.Disabled);	
		}
		
		if (pointerObj != null)
		{
			pointerObj.gameObject.SetActive(st);
		}
	}
	
	public void OnEnable ()
	{
		// Does nothing before Setup, without advanced targeting or a targeting system, or while
		// the array still exists.
		if ((thisTransform != null) && advancedTargeting && (targetingSystem != null) && (targetGraphics == null))
		{
			SetupTargets();
		}
	}
	
	public void OnDisable ()
	{
		// Pooled markers are released and unpooled ones destroyed, then the array is dropped;
		// OnEnable runs SetupTargets again to restore markers.
		if (targetGraphics != null)
		{
			for (int i = 0 ; i < targetGraphics.Length ; i++)
			{
				if ((targetGraphics[i] != null) &&
				    (targetGraphics[i].poolBehaviour != null))
				{				
					targetGraphics[i].poolBehaviour.PoolDisable(true);
					targetGraphics[i] = null;
				}
				else if (targetGraphics[i] != null)
				{
					Destroy(targetGraphics[i].gameObject);
					targetGraphics[i] = null;
				}
			}
			
			targetGraphics = null;
		}
		
		// UpdateTargets returns early after this until Toggle(true) is called.
		pointerStatus = false;
		
		if (pointerObj != null)
		{
			pointerObj.gameObject.SetActive(false);
		}
	}

	/* OnDestroy()*/
	
	public virtual void OnDestroy()
	{
		DeRegisterTargetingSystemEvents();
		
		if (pointerObj != null)
		{
			Destroy(pointerObj.gameObject);	
		}
		
		if (targetGraphics != null)
		{
			for (int i = 0 ; i < targetGraphics.Length ; i++)
			{
				if (targetGraphics[i] != null)
				{
					if (targetGraphics[i].poolBehaviour != null)
					{
						targetGraphics[i].poolBehaviour.PoolDisable(true);
					}
					
					else
					{
						Destroy(targetGraphics[i].gameObject);
					}
					
					targetGraphics[i] = null;
				}
			}
		}
	}
	
	
	public void Update () 
	{
		// A ready pointer has a configuration and pointer object; pointerStart in the
		// configuration is dereferenced below in every mode.
		if ((ready == false) || (disablePointer))
			return;
		
		// A fixed world vector when useWorldDirection is set, otherwise pointerStart's forward, so
		// the pointer follows the muzzle.
		if (actualConfiguration.useWorldDirection)
		{
			mainDir = actualConfiguration.worldDirection;
		}
		
		else
		{
			mainDir = actualConfiguration.pointerStart.forward;
		}
		
		switch (positionMode)
		{
		// Raycast up to pointerRange against pointerLM; a miss hides the pointer.
		case FWeaponPointerPosMode.HitPosition:
			
			if (Physics.Raycast(actualConfiguration.pointerStart.position, mainDir, out hit, actualConfiguration.pointerRange, actualConfiguration.pointerLM))
			{
				if (minHitDistance > hit.distance)
				{
					pointerObj.gameObject.SetActive(false);
					return;
				}
				
				if (pointerStatus)
				{
					pointerObj.gameObject.SetActive(true);
				}

				// Pulled back by positionOffset toward the muzzle, e.g. a hit at 10 with offset
				// 0.2 places it at 9.8 along mainDir.
				pointerObj.position = actualConfiguration.pointerStart.position + mainDir.normalized * (hit.distance - positionOffset);
				// Size grows with distance; with range 100 and a hit at 25 the lerp factor is
				// 0.25.
				pointerObj.localScale = Vector3.Lerp(actualConfiguration.pointerMinSize, actualConfiguration.pointerMaxSize, hit.distance / actualConfiguration.pointerRange);

				switch (rotationMode)
				{
				case FWeaponPointerRotMode.HitNormal:
					// pointerStart's forward in its own local space is always (0,0,1), so the up
					// hint here is world forward whatever the aim.
					pointerObj.rotation = Quaternion.LookRotation(hit.normal, actualConfiguration.pointerStart.InverseTransformDirection(actualConfiguration.pointerStart.forward)); 
					break;
				
				case FWeaponPointerRotMode.GunPositionForward:
					// Faces from the pointer back toward the weapon with world up.
					pointerObj.rotation = Quaternion.LookRotation(thisTransform.position - pointerObj.position, Vector3.up);
					break;
				
				case FWeaponPointerRotMode.GunPositionForwardInverted:
					pointerObj.rotation = Quaternion.Inverse(Quaternion.LookRotation(thisTransform.position - pointerObj.position, Vector3.up));
					break;
				}
			}
			
			else
			{
				pointerObj.gameObject.SetActive(false);
			}
			
			break;
		
		// No raycast: the pointer sits pointerRange along pointerStart's local z, ignores
		// useWorldDirection, and keeps its scale.
		case FWeaponPointerPosMode.FixedDistance:
			
			if (pointerStatus)
			{
				pointerObj.gameObject.SetActive(true);
			}
			
			pointerObj.position = actualConfiguration.pointerStart.TransformPoint(0, 0, actualConfiguration.pointerRange);
			pointerObj.rotation = Quaternion.LookRotation(thisTransform.position - pointerObj.position, thisTransform.up);
			break;
		
		// Like HitPosition, but a miss falls back to fixed-distance placement;
		// GunPositionForwardInverted has no case here, so rotation is left as is.
		case FWeaponPointerPosMode.FixedDistAndHitPosition:
			if (Physics.Raycast(actualConfiguration.pointerStart.position, mainDir, out hit, actualConfiguration.pointerRange, actualConfiguration.pointerLM))
			{
				if (minHitDistance > hit.distance)
				{
					pointerObj.gameObject.SetActive(false);
					return;
				}
				
				if (pointerStatus)
				{
					pointerObj.gameObject.SetActive(true);
				}

				pointerObj.position = actualConfiguration.pointerStart.position + mainDir.normalized * (hit.distance - positionOffset);
				pointerObj.localScale = Vector3.Lerp(actualConfiguration.pointerMinSize, actualConfiguration.pointerMaxSize, hit.distance / actualConfiguration.pointerRange);

				switch (rotationMode)
				{
				case FWeaponPointerRotMode.HitNormal:
					pointerObj.rotation = Quaternion.LookRotation(hit.normal, actualConfiguration.pointerStart.InverseTransformDirection(actualConfiguration.pointerStart.forward)); 
					break;
				
				case FWeaponPointerRotMode.GunPositionForward:
					pointerObj.rotation = Quaternion.LookRotation(thisTransform.position - pointerObj.position, Vector3.up);
					break;
				}
			}
			
			else
			{
				if (pointerStatus)
				{
					pointerObj.gameObject.SetActive(true);
				}
				
				// The fallback keeps the scale from the last hit and uses world up, unlike
				// FixedDistance, which uses the weapon's up.
				pointerObj.position = actualConfiguration.pointerStart.TransformPoint(0, 0, actualConfiguration.pointerRange);
				pointerObj.rotation = Quaternion.LookRotation(thisTransform.position - pointerObj.position, Vector3.up);
			}				
			break;
		}
	}
	
	
	/* ToggleTargets */
	public void ToggleTargets(bool st)
	{
		// Only activates or deactivates the objects; marker status is left unchanged.
		if (targetGraphics != null)
		{
			for (int i = 0 ; i < targetGraphics.Length ; i++)
			{
				if (targetGraphics[i] != null)
				{
					targetGraphics[i].gameObject.SetActive(st);
				}
			}
		}
	}
	
	/* IsValidTarget() */
	
	public bool IsValidTarget(FTarget tgt)
	{			
		// Linear scan comparing each listed TargetInfo's target by reference.
		if ((targetingSystem != null) && (targetingSystem.actualTargets != null))
		{
			for (int i = 0 ; i < targetingSystem.actualTargets.Count ; i++)
			{
				if (targetingSystem.actualTargets[i].target == tgt)
				{
					return true;
				}
			}
		}
		
		return false;	
	}

	
	/* GetGraphicsForTarget() */
	
	public FWeaponPointerTarget GetGraphicsForTarget(FTarget tgt)
	{
		// A null tgt returns null here, so free markers with no target are never matched.
		if ((targetGraphics != null) && (tgt != null))
		{
			for (int i = 0 ; i < targetGraphics.Length ; i++)
			{
				if ((targetGraphics[i] != null) && (targetGraphics[i].actualTarget != null) && (targetGraphics[i].actualTarget.target == tgt))
				{
					return targetGraphics[i];
				}
			}
		}	
		
		return null;
	}
	
	
	/* UpdateTargets() */
	
	public void UpdateTargets()
	{
		// The first pass releases markers whose target left the list; the second gives each listed
		// target its existing marker or a free one.
		if (pointerStatus == false)
			return;
		
		if (targetGraphics != null)
		{
			for (int i = 0 ; i < targetGraphics.Length ; i++)
			{
				if (targetGraphics[i] == null)
				{
					Debug.LogError("FWeaponPointer ERROR!!!!", this);
					continue;
				}
			
				if ((targetGraphics[i].actualTarget != null) && (IsValidTarget(targetGraphics[i].actualTarget.target) == false))
				{
					targetGraphics[i].LoseTarget();
				}						
			}
		}
			
		if (targetingSystem != null)
		{
			// A target that already has a marker is refreshed so its lock status follows the
			// target; once free markers run out, further targets get none.
			for (int i = 0 ; i < targetingSystem.actualTargets.Count ; i++)
			{
				FWeaponPointerTarget gfx = GetGraphicsForTarget(targetingSystem.actualTargets[i].target);
				
				if (gfx == null)
				{
					gfx = GetFreeGraphics();
					
					if (gfx != null)
					{
						gfx.SetTarget(targetingSystem.actualTargets[i]);
					}						
				}
				
				else
				{
					gfx.SetTarget(targetingSystem.actualTargets[i]);
				}
			}
		}
	}
	
	/* SetTargetStatus() */
	
	public void SetTargetStatus(FWeaponPointerTargetStatus st)
	{
		if (targetGraphics != null)
		{
			for (int i = 0 ; i < targetGraphics.Length ; i++)
			{
				if (targetGraphics[i] != null)
				{
					targetGraphics[i].SetStatus(st);
				}
			}
		}
	}
	
	
	/* GetTarget() */
	
	public FWeaponPointerTarget GetTarget(FTarget tgt)
	{
		if (targetGraphics != null)
		{
			for (int i = 0 ; i < targetGraphics.Length ; i++)
			{
				// Matches on the FTarget inside each marker's TargetInfo; a null tgt matches a
				// marker whose TargetInfo holds a null target.
				if ((targetGraphics[i].actualTarget != null) && (targetGraphics[i].actualTarget.target == tgt))
					return targetGraphics[i];
			}
		}
		
		return null;
	}
	
	/* GetTarget() */
	
	public FWeaponPointerTarget GetTarget(FTargetingSystem.TargetInfo tgt)
	{
		if (targetGraphics != null)
		{
			for (int i = 0 ; i < targetGraphics.Length ; i++)
			{
				// Matches on the TargetInfo reference itself; a null tgt returns the first marker
				// with no TargetInfo.
				if (targetGraphics[i].actualTarget == tgt)
					return targetGraphics[i];
			}
		}
		
		return null;
	}
	
	/* GetFreeGraphics() */
	
	public FWeaponPointerTarget GetFreeGraphics()
	{
		if (targetGraphics != null)
		{
			for (int i = 0 ; i < targetGraphics.Length ; i++)
			{
				if (targetGraphics[i] == null)
					continue;
				
				// A free marker has no TargetInfo or one whose target is gone; the lowest index
				// wins, so markers fill in array order.
				if ((targetGraphics[i].actualTarget == null) || (targetGraphics[i].actualTarget.target == null))
				{
					return targetGraphics[i];
				}
			}
		}
		
		return null;
	}
}
