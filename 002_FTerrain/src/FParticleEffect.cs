/*
 * Drives a legacy ParticleEmitter, either as a timed burst started by Triggered or continuously
 * from a status value given to UpdateStatus. Triggered turns emission on for emitTime seconds and
 * can also play a sound. lock1 marks it as running so that OnDisable can stop it and reset
 * emission.
 */
using UnityEngine;
using System.Collections;
public class FParticleEffect : MonoBehaviour {
	public ParticleEmitter emitter;
	public FParticleEffectType type;
	public float emitTime;
	private bool lock1;
	public float emitMinStatus=0.4f;
	public float particlesToEmit=10;
	public float emitRate;
	public Vector2 randomRateVariationRange;
	private float nextEmitTime;
	public Vector2 particlesToEmitRandomVariationRange;
	public bool needs_sound;
	public FGeneralSoundEmitter soundEmitter;
	public FGeneralObjMessageHandler messages;
	private int ptToEmit;
	
	public void Start(){}
	//respond with effect emitting lasting "effect time" seconds
	public IEnumerator Triggered(){
		lock1=true;
		if (needs_sound) {
			soundEmitter.Play();
		}
		emitter.emit=true;
		yield return StartCoroutine(FTools.FWaitForSeconds(emitTime));
		emitter.emit=false;
		lock1=false;
	}
	//reset effect and stop coroutines when this is supposed to stop
	public void OnDisable(){
		// Resets lock1 and emission directly, because a stopped Triggered never reaches its own
		// reset lines.
		if (lock1) {
			StopCoroutine("Triggered");
			lock1=false;
		}
		emitter.emit=false;
	}
	//continuous emitter, example an engine with a gradient to determine if its emitting
	public virtual void UpdateStatus(float vl){
		switch (type) {
		case FParticleEffectType.ConstantEmit:
			// Example with threshold 0.4: vl 0.2, emission off and the timer passed, so a random
			// burst fires and the next allowed time is set. On the next call the timer blocks, so
			// the else branch turns continuous emission on while vl stays below 0.4.
			if(emitMinStatus>vl && emitter.emit == false && Time.time > nextEmitTime){
				ptToEmit = Mathf.RoundToInt(Random.Range(particlesToEmitRandomVariationRange.x, particlesToEmitRandomVariationRange.y));
				emitter.Emit(ptToEmit);
				messages.Communicate(vl);
				nextEmitTime = Time.time + Random.Range(randomRateVariationRange.x,randomRateVariationRange.y);
			}else{
				bool isEmitting = vl < emitMinStatus;
				emitter.emit=isEmitting;
				if(isEmitting) {
					messages.Communicate(0);
				}
			}
			break;
		case FParticleEffectType.SimpleTimedBurst:
			break;
		}
	}
	public virtual void Off(){
		emitter.emit=false;

	}
	/// <summary>
	/// Looks for a sound emitter on the same object only when sound is needed and none was
	/// assigned.
	/// </summary>
	void Awake(){
		if (needs_sound && (soundEmitter == null)) {
			soundEmitter = base.gameObject.GetComponent<FGeneralSoundEmitter>();
		}
	}
	
	
}
