/*
 * Turns the servo into a smoke switch: the toggle state from BasicServo decides whether the
 * particle system emits, and no rotation is applied. Setup starts with emission off and, when a
 * player is known, tints the smoke with that player's chosen colour at 0.75 alpha. On the local
 * player's vehicle, each change of state is sent as HandleSmoke_remote and then applied locally.
 * The receiver copies the sent state.
 */
using UnityEngine;

public class BasicServo_Particles : BasicServo {

	public ParticleSystem particleSystem;
	public bool smokeOn;
	public Color defaultColor;
	
	public FNetView netView;
	
	public override void ServoSetup(Rigidbody rigidbody){
		base.ServoSetup(rigidbody);
		if(particleSystem == null){
			particleSystem = gameObject.GetComponent<ParticleSystem>();
		}
		if(particleSystem != null){
			particleSystem.enableEmission = false;
		}
		smokeOn = false;
		
		if(particleSystem != null){
			particleSystem.startColor = defaultColor;
		}
		
		if(controller != null && controller.player != null && particleSystem != null){
			Color pColor = controller.player.chosenColor;
			pColor.a = 0.75f;
			particleSystem.startColor = pColor;
		}
	}
	
	public override void CReset (){
		base.CReset ();
		currentStatus = false;
		HandleSmoke(0);
	}
	
	
	public override void ProcessOtherInputRelated(float wi){
		if(controller.player.isLocal){
			// Acting only when the toggle state differs from smokeOn sends one network call per
			// change rather than one per step.
			if(currentStatus != smokeOn){
				if(netView != null){
					netView.RPC("HandleSmoke_remote", wi, currentStatus);
				}
				HandleSmoke(wi);
			}
			base.ProcessOtherInputRelated (wi);
		}
	}
	
	void HandleSmoke_remote (FNetRPC pk){
		float wi = 0f;
		pk.GetArg<float>(0, ref wi);
		bool newState = false;
		pk.GetArg<bool>(1, ref newState);
		
		currentStatus = newState;
		
		HandleSmoke(wi);
	}
	
	void HandleSmoke(float wi){
		smokeOn = currentStatus;
		
		// When the emission flag already matches, the else branch still starts or stops playback,
		// so the playing state follows currentStatus.
		if(particleSystem != null && particleSystem.enableEmission != currentStatus){
			particleSystem.enableEmission = smokeOn;
			if(smokeOn && !particleSystem.isPlaying){
				// Clear before Play drops leftover particles, so a new plume starts empty.
				particleSystem.Clear();
				particleSystem.Play();
				particleSystem.enableEmission = true;
			}
			else if(!smokeOn && particleSystem.isPlaying){
				particleSystem.Stop();
				particleSystem.enableEmission = false;
			}
		}
		else if(particleSystem != null){
			if(currentStatus && !particleSystem.isPlaying){
				particleSystem.Clear();
				particleSystem.Play();
				particleSystem.enableEmission = true;
			}
			
			if(!currentStatus && particleSystem.isPlaying){
				particleSystem.Stop();
				particleSystem.enableEmission = false;
			}
		}
	}
	
	/// <summary>
	/// Left empty so this servo never turns its transform.
	/// </summary>
	public override void ProcessMainRotation(float wi){
		
	}
	
	public void PlayerSet(FPlayer pl){
		if(particleSystem != null){
			particleSystem.startColor = pl.chosenColor;
		}
	}
}
