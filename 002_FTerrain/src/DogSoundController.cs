/*
 * Plays dog sounds through one emitter and stops the current sound before each new one. isPanting
 * and isIdle keep Panting and Idle from restarting a sound that is already in that state. Any bark
 * or scratch clears both flags, so the next Panting or Idle call plays again.
 */
using UnityEngine;

public class DogSoundController : MonoBehaviour
{
	public FSound singleBark;
	public FSound doubleBark;
	public FSound scratching;
	public FSound panting;
	public FSound tongue;
	public FSound begging;
	
	private bool isPanting;
	private bool isIdle;
	
	public FGeneralSoundEmitter emitter;
	
	public void SingleBark()
	{
		isPanting = false;
		isIdle = false;
		emitter.Stop();
		emitter.Play(singleBark);
	}
	
	public void DoubleBark()
	{
		isPanting = false;
		isIdle = false;
		emitter.Stop();
		emitter.Play(doubleBark);
	}
	
	public void Scratching()
	{
		isPanting = false;
		isIdle = false;
		emitter.Stop();
		emitter.Play(scratching);
	}
	
	public void Panting()
	{
		if(isPanting == false)
		{
			emitter.Stop();
			emitter.Play(panting);
			isPanting = true;
			isIdle = false;
		}
	}
	
	public void Idle()
	{
		if(isIdle == false)
		{
			isPanting = false;
			isIdle = true;
			
			// Random.value lies in [0, 1], so tongue and begging each play about half the time.
			if(Random.value < 0.5f)
			{
				emitter.Stop();
				emitter.Play(tongue);
			}
			else
			{
				emitter.Stop();
				emitter.Play(begging);
			}
		}
	}
	
	void Start ()
	{
		// Falls back to an emitter on the same GameObject when none was assigned.
		if(!emitter)
		{
			emitter = GetComponent<FGeneralSoundEmitter>();
		}
	}
	
	void Update ()
	{
	}
}
