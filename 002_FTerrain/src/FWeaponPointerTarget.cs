/*
 * FWeaponPointerTargetGraphics pairs a marker status with a graphic instanced under the marker;
 * SetStatus shows only the graphics whose status matches. FWeaponPointerTarget turns the targeting
 * system's lock state into a marker status. A PreLocking marker is promoted to Locking after
 * preLockTime if its target is still locking. LateUpdate moves the marker to its target and scales
 * it by camera distance.
 */
using System;
using UnityEngine;

[Serializable]
public class FWeaponPointerTargetGraphics
{
	public FWeaponPointerTargetStatus status;
	public GameObject pointer;
	
	public FWeaponPointerTargetGraphics(FWeaponPointerTargetGraphics input, Transform root = null)
	{
		status = input.status;
		
		if (input.pointer != null)
		{
			// Each copy gets its own instance, reset to the origin of root when a root is given.
			pointer = ((GameObject) MonoBehaviour.Instantiate(input.pointer));
			
			if (root != null)
			{
				pointer.transform.parent = root;
				pointer.transform.localRotation = Quaternion.identity;
				pointer.transform.localPosition = Vector3.zero;
			}
		}
	}
	
	public void Clear ()
	{
		if (pointer != null)
		{
			MonoBehaviour.Destroy(pointer);
		}
	}
	
	public void Toggle (bool st)
	{
		if (pointer != null)
		{
			pointer.SetActive(st);
		}
	}
}

public class FWeaponPointerTarget : MonoBehaviour
{
	public FTargetingSystem.TargetInfo actualTarget;
	
	public Vector3 minSize = Vector3.one;
	public Vector3 maxSize = new Vector3(3,3,3);
	
	public float minDist = 5;
	public float maxDist = 30;
	
	public bool handlePosition = true;
	
	public bool billboard;
	
	public FWeaponPointerTargetStatus currentStatus;
	
	public float preLockTime = 0.5f;
	public FWeaponPointerTargetGraphics[] statusGraphics;
	
	public Transform shootAtPositionObj;
	
	public Action onTargetChanged;
	public Action<FWeaponPointerTargetStatus, FWeaponPointerTargetStatus> onTargetStatusChanged;
	
	private Transform thisTransform;
	
	public bool useShootAtPosition;
	
	public FPoolableBehaviour poolBehaviour;
	
	public bool scaleWihGUI;
	
	/* Awake() */
	
	public void Awake ()
	{	
		if (thisTransform == null)
		{
			thisTransform = transform;	
		}
		
		if (scaleWihGUI)
		{
			// Applied once in Awake, so a later change of guiScale does not affect existing
			// markers.
			minSize *= MainController.guiScale;
			maxSize	*= MainController.guiScale;
		}
	}
	
	/* SetTarget() */
	
	public void SetTarget(FTargetingSystem.TargetInfo tgt)
	{
		if (tgt != actualTarget)
		{
			// The status is reset to NotInitialized before the new TargetInfo is stored, so the
			// status set below differs and fires the callbacks for the new target.
			TargetChanged();
			actualTarget = tgt;
		}
		
		if (actualTarget != null)
		{
			switch (tgt.lockstatus)
			{
			case FTargetingSystem.TargetInfoStatus.Locked:
				
				SetStatus(FWeaponPointerTargetStatus.Locked);
				break;
				
			case FTargetingSystem.TargetInfoStatus.Locking:
				
				// An already Locking marker stays Locking. An already PreLocking marker hits
				// SetStatus's same-status return, so its timer is not restarted.
				if (currentStatus != FWeaponPointerTargetStatus.Locking)
					SetStatus(FWeaponPointerTargetStatus.PreLocking);
				break;
				
			case FTargetingSystem.TargetInfoStatus.Unlocked:
				
				if (tgt.isFriendly)
				{
					SetStatus(FWeaponPointerTargetStatus.Friendly);		
				}
				
				else
				{
					SetStatus(FWeaponPointerTargetStatus.Enemy);	
				}
				
				break;
			}
		}
		
		else
		{
			SetStatus(FWeaponPointerTargetStatus.Disabled);	
		}
	}

	/* LoseTarget() */
	
	public void LoseTarget()
	{
		actualTarget = null;
		SetStatus(FWeaponPointerTargetStatus.Disabled);
	}
	
	private float aDist;
	private float wScaleFactor;
	private Vector3 wScale;
	private bool destroyed;
	
	/* LateUpdate() */
	
	public void LateUpdate ()
	{
		if ((thisTransform == null) || (actualTarget == null))
		return;
		
		if ((actualTarget != null) && 
		    (handlePosition) &&
		    (actualTarget.target != null))
		{
			// Follows the target only while handlePosition is set and the target still exists.
			thisTransform.position = actualTarget.target._transform.position;
		}
				
		if (GameController.actualCameraTransform != null)
		{
			aDist = (GameController.actualCameraTransform.position - thisTransform.position).magnitude;
			
			aDist = Mathf.Clamp(aDist, minDist, maxDist); 
			
			wScaleFactor = (aDist - minDist) / (maxDist - minDist);
		
			// With the defaults, a camera 17.5 away gives a factor of 0.5 and a scale of
			// (1,1,1)+(1.5,1.5,1.5)=(2.5,2.5,2.5); at maxDist the scale reaches minSize+maxSize.
			wScale = minSize + (maxSize * wScaleFactor);
			
			thisTransform.localScale = wScale;
			
			if (useShootAtPosition)
			{
				// Uses the last position given to SetShootAtPosition.
				shootAtPositionObj.position = c_shootAtPos;
			}
			
			if (billboard)
			{	
				thisTransform.LookAt(GameController.actualCameraTransform.position);
			}
		}
	}

	public void OnDestroy ()
	{		
		// Makes later SetStatus calls do nothing.
		destroyed = true;
	}
	
	private FWeaponPointerTargetStatus prevStatus;
	
	/* SetPrototypes() */
	
	public void SetPrototypes(FWeaponPointerTargetGraphics [] prototypes)
	{
		ClearAllGraphics();
	
		statusGraphics = new FWeaponPointerTargetGraphics[prototypes.Length];
		
		for (int i = 0 ; i < statusGraphics.Length ; i++)
		{
			statusGraphics[i] = new FWeaponPointerTargetGraphics(prototypes[i], transform);
		}
		
		// Starts hidden after rebuilding its status graphics from the prototypes.
		SetStatus(FWeaponPointerTargetStatus.Disabled);
	}
	
	public void ClearAllGraphics()
	{
		if (statusGraphics != null)
		{
			for (int i = 0 ; i < statusGraphics.Length ; i++)
			{
				if (statusGraphics[i] != null)
				{
					statusGraphics[i].Clear();
				}
			}
		}
		
		SetStatus(FWeaponPointerTargetStatus.NotInitialized);
	}
	
	private Vector3 c_shootAtPos;
	
	public void SetShootAtPosition(Vector3 pos)
	{
		c_shootAtPos = pos;
	}
	
	public void SetStatus(FWeaponPointerTargetStatus st)
	{
		if (destroyed)
			return;
			
		// A repeated status is ignored, so the callback and the PreLocking timer fire only on a
		// change.
		if (currentStatus == st)			
			return;
		
		if (gameObject == null)
			return;

		prevStatus = currentStatus;
		currentStatus = st;
		
		
		if (onTargetStatusChanged != null)
		{
			onTargetStatusChanged(prevStatus, currentStatus);
		}
		
		if (currentStatus == FWeaponPointerTargetStatus.PreLocking)
		{
			// Any other status cancels a pending promotion.
			Invoke("PreLocking", preLockTime);
		}
		
		else
		{
			CancelInvoke("PreLocking");
		}
		
		if (st == FWeaponPointerTargetStatus.Locked)
		{
			if (useShootAtPosition)
			{
				shootAtPositionObj.gameObject.SetActive(true);
			}
		}
		
		else if (shootAtPositionObj)
		{
			shootAtPositionObj.gameObject.SetActive(false);
		}
		
		
		// statusGraphics must be non-null here; each graphic is shown only when its status equals
		// st.
		for (int i = 0 ; i < statusGraphics.Length ; i++)
		{
			if (statusGraphics[i].status == st)
			{
				statusGraphics[i].Toggle(true);
			}
			else
			{
				statusGraphics[i].Toggle(false);
			}
		}
	}
	
	/* PreLocking() */
	
	private void PreLocking()
	{
		// Promotes only if the target is still being locked when the timer fires.
		if ((actualTarget != null) && (actualTarget.lockstatus == FTargetingSystem.TargetInfoStatus.Locking))
		{
			SetStatus(FWeaponPointerTargetStatus.Locking);
		}
	}
	
	/* TargetChanged() */
	
	private void TargetChanged()
	{
		CancelInvoke("PreLocking");
		SetStatus(FWeaponPointerTargetStatus.NotInitialized);

		if (onTargetChanged != null)
		{
			onTargetChanged();
		}
	}
}
