using UnityEngine;

/// <summary>
/// Sound source that FSoundListeners hear: volumeAtOrigin (dB at the source) drops with distance
/// at the listener. A disabled emitter is silent. Registered with the GameController from Start to
/// OnDestroy.
/// </summary>
public class FSoundEmitter : MonoBehaviour
{
	[SerializeField]
	private float m_volumeAtOrigin;
	
	public Transform thisTransform;
	public AwarenessTargetInfo tgtInfo;
	
	private bool registered;
	
	public float volumeAtOrigin
	{
		get { return isActiveAndEnabled ? m_volumeAtOrigin : 0f; }
		set { m_volumeAtOrigin = value; }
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
		
		GameController.AddSoundEmitter(this);
		registered = true;
	}
	
	void OnDestroy()
	{
		if(registered)
		{
			GameController.RemoveSoundEmitter(this);
		}
	}
	
	/// <summary>
	/// What a listener notices when it hears this emitter.
	/// </summary>
	public void SetTargetOfAttention(AwarenessTargetInfo info)
	{
		if(info == null)
		{
			return;
		}
		tgtInfo = info;
		if(tgtInfo.tgtTr == null)
		{
			tgtInfo.tgtTr = thisTransform != null ? thisTransform : transform;
		}
	}
}
