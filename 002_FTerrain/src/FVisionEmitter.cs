using UnityEngine;

/// <summary>
/// Something FVisionObservers can see: visibilityAtOrigin drops with distance at the observer.
/// A disabled emitter is invisible. Registered with the GameController from Start to OnDestroy.
/// </summary>
public class FVisionEmitter : MonoBehaviour
{
	[SerializeField]
	private float m_visibilityAtOrigin;
	
	public Transform thisTransform;
	public AwarenessTargetInfo tgtInfo;
	
	private bool registered;
	
	public float visibilityAtOrigin
	{
		get { return isActiveAndEnabled ? m_visibilityAtOrigin : 0f; }
		set { m_visibilityAtOrigin = value; }
	}
	
	void Awake()
	{
		thisTransform = transform;
	}
	
	void Start()
	{
		if(tgtInfo == null)
		{
			tgtInfo = new AwarenessTargetInfo();
		}
		if(tgtInfo.tgtTr == null)
		{
			tgtInfo.tgtTr = thisTransform;
		}
		
		GameController.AddVisionEmitter(this);
		registered = true;
	}
	
	void OnDestroy()
	{
		if(registered)
		{
			GameController.RemoveVisionEmitter(this);
		}
	}
}
