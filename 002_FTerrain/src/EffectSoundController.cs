/*
 * Shapes a helicopter engine loop by sliding a high-pass filter's cutoff according to the
 * rigidbody's motion. Start sets the cutoff to maxcutoff and starts the engine. Each frame,
 * angular speed is scaled by linear speed as a fraction of maxvelocity. That product is compared
 * with wantedRot to decide whether the cutoff heads toward mincutoff or maxcutoff.
 */
using UnityEngine;

public class EffectSoundController : MonoBehaviour {
	
	public AudioHighPassFilter highpassfilter;
	public AudioSource engine;
	
	public float actualRotValue;
	public float velocity;
	public float maxvelocity;	
	
	public Rigidbody helirigidbody;
	
	public float mincutoff;
	public float maxcutoff;
	
	public float velocitydiff;
	public float difference;
	float prevtime;
	
	public float velocityNotClamped;
	
	public float actualtime;
	
	public float spantime;
	
	public float prevVelocity;
	public float  actualVelocity;
	
	public float wantedRot;
	// Use this for initialization
	void Start () {	
		highpassfilter.cutoffFrequency = maxcutoff;
		engine.Play();
	}
	
	// Update is called once per frame
	void Update () {
		
		velocity = Mathf.Clamp(helirigidbody.velocity.magnitude / maxvelocity,0.0f,1f); //magnitude of velocity clamped between 0 and 1
		velocityNotClamped = helirigidbody.velocity.magnitude;
		
		// Example: maxvelocity 50 and a speed of 25 give 0.5; with angular speed 4 this is 2,
		// above a wantedRot of 1.5.
		actualRotValue = helirigidbody.angularVelocity.magnitude * velocity;
		
		actualtime = Time.time;
		
		prevVelocity = helirigidbody.angularVelocity.magnitude;

		difference = prevVelocity - actualVelocity;
		
		// The cutoff moves at 1000 Hz per second in either direction, about 16.7 Hz per frame at
		// 60 frames per second, so it glides instead of jumping.
		if(actualRotValue > wantedRot)
			highpassfilter.cutoffFrequency = Mathf.MoveTowards(highpassfilter.cutoffFrequency,mincutoff,1000f * Time.deltaTime); 
		else
			highpassfilter.cutoffFrequency = Mathf.MoveTowards(highpassfilter.cutoffFrequency,maxcutoff,1000f * Time.deltaTime); 

	}
}
