using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// HUD arrow pointing from the local player to the current target (GameController.SetTarget, e.g.
/// the next checkpoint), with the distance in the user's unit. With showTargetsGUI, one
/// FGUINavigationArrow_Target is also shown for every registered FTarget not owned by the local
/// player.
/// </summary>
public class FGUINavigationArrow : MonoBehaviour
{
	public Transform arrow;
	public GameObject graphicRoot;
	public dfLabel distanceLabel;

	public float rotationSpeed = 10f;

	public Transform target;

	public bool showTargetsGUI;
	public FGUINavigationArrow_Target targetArrowPrototype;

	List<FGUINavigationArrow_Target> targetArrows = new List<FGUINavigationArrow_Target>();

	bool _active = true;
	public bool active
	{
		get { return _active; }
		set
		{
			_active = value;
			UpdateVisibility();
		}
	}

	public void Awake()
	{
		if(arrow == null)
		{
			arrow = transform;
		}

		GameController.onSetTarget += SetTarget;
		FTargetManager.onTargetRegister += OnTargetRegister;
		FTargetManager.onTargetDeRegister += OnTargetDeRegister;
	}

	public void Start()
	{
		if(target == null && GameController.actualTarget != null)
		{
			SetTarget(GameController.actualTarget);
		}

		List<FTarget> tgts = FTargetManager.GetTargetList();
		if(tgts != null)
		{
			for(int i = 0; i < tgts.Count; i++)
			{
				OnTargetRegister(tgts[i]);
			}
		}

		UpdateVisibility();
	}

	public void OnDestroy()
	{
		GameController.onSetTarget -= SetTarget;
		FTargetManager.onTargetRegister -= OnTargetRegister;
		FTargetManager.onTargetDeRegister -= OnTargetDeRegister;
	}

	public void SetTarget(GameObject tgt)
	{
		target = tgt != null ? tgt.transform : null;
		UpdateVisibility();
	}

	void UpdateVisibility()
	{
		bool st = _active && target != null;

		if(graphicRoot != null && graphicRoot.activeSelf != st)
		{
			graphicRoot.SetActive(st);
		}
		if(distanceLabel != null)
		{
			distanceLabel.IsVisible = st;
		}
	}

	static Transform PlayerTransform()
	{
		FPlayer pl = GameController.localPlayer;
		if(pl == null)
		{
			return null;
		}
		return pl.actualVehicle != null ? pl.actualVehicle.transform : pl.transform;
	}

	public void LateUpdate()
	{
		// A destroyed target hides the arrow.
		UpdateVisibility();

		Transform pl = PlayerTransform();

		if(_active && target != null && pl != null)
		{
			Vector3 dir = target.position - pl.position;

			if(dir.sqrMagnitude > 0.0001f)
			{
				arrow.rotation = Quaternion.Slerp(arrow.rotation, Quaternion.LookRotation(dir, Vector3.up), Mathf.Clamp01(Time.deltaTime * rotationSpeed));
			}

			if(distanceLabel != null)
			{
				distanceLabel.Text = string.Empty + Mathf.RoundToInt(FUnitConverter.ConvertMeasureToUser(dir.magnitude)) +
					FUnitConverter.GetMeasureTextExtention(MainController.wantedMeasureUnit);
			}
		}

		UpdateTargetArrows();
	}

	#region Targets GUI

	void OnTargetRegister(FTarget tgt)
	{
		if(targetArrowPrototype == null || tgt == null)
		{
			return;
		}

		FGUINavigationArrow_Target ta = Instantiate(targetArrowPrototype.gameObject).GetComponent<FGUINavigationArrow_Target>();
		ta.transform.parent = targetArrowPrototype.transform.parent;
		ta.transform.localPosition = targetArrowPrototype.transform.localPosition;
		// Activated once so its Awake runs before it is given the target.
		ta.gameObject.SetActive(true);
		ta.SetTarget(tgt);
		ta.Toggle(false);
		targetArrows.Add(ta);
	}

	void OnTargetDeRegister(FTarget tgt)
	{
		for(int i = targetArrows.Count - 1; i >= 0; i--)
		{
			if(targetArrows[i] == null || targetArrows[i].target == tgt)
			{
				if(targetArrows[i] != null)
				{
					targetArrows[i].RemoveTarget();
					Destroy(targetArrows[i].gameObject);
				}
				targetArrows.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// A target arrow shows only while showTargetsGUI is on and its target is usable and not the
	/// local player's own.
	/// </summary>
	void UpdateTargetArrows()
	{
		for(int i = 0; i < targetArrows.Count; i++)
		{
			FGUINavigationArrow_Target ta = targetArrows[i];
			if(ta == null) continue;

			bool show = showTargetsGUI && ta.target != null && ta.target.owner != GameController.localPlayer && ta.UpdatePosition();

			if(show != ta.active)
			{
				ta.Toggle(show);
			}
		}
	}

	#endregion
}
