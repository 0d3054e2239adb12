/*
 * Parachute for a falling rigidbody that works only after ActivateParachute is called. It opens
 * when vertical speed exceeds parachuteOpeningSpeed, raising drag while the open animation plays,
 * then keeps the parachute upright and turns the payload toward it. It closes when vertical speed
 * falls under 0.1, restoring drag and staying inactive until activated again.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class FParachuteObj : MonoBehaviour {

	public Transform parachute;
	public Animation parachuteAnim;
	public string parachuteOpenClip;
	public string parachuteCloseClip;

	public Transform payload;
	
	public float hideParachuteTime = 2;
	
	public float parachuteOpeningSpeed;
	public bool hideParachuteOnceLanded;
	public bool parachuteStatus;
	public Rigidbody thisRigidbody;
	public float regularDrag = 0.05f;
	public float withParachuteDrag = 0.8f;
	public float payloadRotSpeed = 2;
	public FGeneralSoundEmitter emitter;
	public bool needs_sound;
	public bool paraActive;
	
	public void ActivateParachute()
	{
		paraActive = true;
		if(emitter != null && needs_sound)
		{
			emitter.Play();
		}
	}
	
	public void Start()
	{
		// Plays the open clip at three times its authored speed.
		parachuteAnim[parachuteOpenClip].speed = 3;
		
		if(thisRigidbody == null)
		{
			thisRigidbody = rigidbody;
		}
		thisRigidbody.drag = regularDrag;
	}
	
	private bool openingPara;
	public bool closing;
	
	
	public float actualOpenState;
	
	public void Update () 
	{
		if(!paraActive)
		{
			return;
		}
		
		if(!parachuteStatus)
		{
			CheckSpeedForOpening();
		}
		else
		{
			
			CheckSpeedForClosing();
			
			parachute.rotation = Quaternion.LookRotation(Vector3.forward);
			// The blend fraction is deltaTime times payloadRotSpeed, about 0.033 per frame at 60
			// fps with the default of 2.
			payload.rotation = Quaternion.Slerp(payload.rotation, parachute.rotation, Time.deltaTime * payloadRotSpeed);
		}
	}
	
	public void CheckSpeedForOpening()
	{
	    if(!openingPara)
		{
			if(Mathf.Abs(thisRigidbody.velocity.y) > parachuteOpeningSpeed)
			{
				parachute.gameObject.SetActive(true);
				parachuteAnim.Play(parachuteOpenClip);
				actualOpenState = 0;
				openingPara = true;
				return;
			}
		}
		if(openingPara)
		{
			actualOpenState = parachuteAnim[parachuteOpenClip].normalizedTime;
			// Lerps from the current drag each frame, so the effect compounds. With the defaults,
			// at normalizedTime 0.5 a drag of 0.05 becomes 0.05 + (0.8 - 0.05) * 0.5 = 0.425.
			thisRigidbody.drag = Mathf.Lerp(thisRigidbody.drag, withParachuteDrag, actualOpenState);
			parachute.rotation = Quaternion.Slerp(parachute.rotation, Quaternion.LookRotation(Vector3.forward), actualOpenState);
			if(!parachuteAnim.isPlaying)
			{
				Debug.Log("Parachute OPENED !!!");
				openingPara = false;
				parachuteStatus = true;
			}
		}
	}
	
	public void CheckSpeedForClosing()
	{
		if(!closing)
		{
			
			if(Mathf.Abs(thisRigidbody.velocity.y) < 0.1f )
			{
				closing = true;
				parachuteAnim.Play(parachuteCloseClip);
			}
		}
		if(closing)
		{
			if(!parachuteAnim.isPlaying)
			{
				closing = false;
				Debug.Log("ParachuteClosed");
				paraActive = false;
				parachuteStatus = false;
				thisRigidbody.drag = regularDrag;
				if(hideParachuteOnceLanded)
				{
					// HideParachute is called by name, so renaming the method also requires
					// changing this string.
					Invoke("HideParachute",hideParachuteTime);
				}
			}
		}
		
	}
	
	public void HideParachute()
	{
		parachute.gameObject.SetActive(false);
	}
}
