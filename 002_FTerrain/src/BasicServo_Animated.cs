/*
 * Adds an animation clip to the servo, whose normalized time follows either the servo input or the
 * rotation actually reached. SetupAnimation runs after the base setup and configures the named
 * clip. If no clip is found, clip stays null and the servo turns without animating.
 */
using UnityEngine;

public class BasicServo_Animated : BasicServo {
	
	public Animation animation;
	public string animationName;
	
	public float neutralState;
	public float animationMultiplier = 1;
	public float animationLimitMultiplier = 1;
	
	public int animationHash;
	public AnimationState clip;
	public float lastState;
	
	public float minAnimRotation = -45;
	public float maxAnimRotation = 45;
	public bool syncAnimationToRotation;
	
	public AnimationBlendMode wantedBlendMode;
	public float wantedSpeed;
	public float wantedWeight = 1;

	public override void ServoSetup(Rigidbody rigidbody){
		base.ServoSetup (rigidbody);
		
		SetupAnimation();
	}
	
	protected virtual void SetupAnimation(){
		if(animation != null){
			clip = animation[animationName];
			if(clip != null){
				
				animationHash = clip.GetHashCode();
				clip.blendMode = wantedBlendMode;
				clip.speed = wantedSpeed;
				clip.weight = wantedWeight;
				clip.enabled = true;
			}
		}
	}
	
	float actualState;
	float aMod;
	float cRmod;
	
	public override void ProcessOtherInputRelated(float wi){
		if(clip != null){
			if(!syncAnimationToRotation){
				// neutralState is the clip time at zero input, and input moves away from it by the
				// span above neutral. With neutral 0.5 and input 0.4, the time is 0.5 + 0.5*0.4 =
				// 0.7. This value is not clamped.
				lastState = neutralState + ((1f - neutralState) * (wi * animationMultiplier));
				clip.normalizedTime = lastState;
			}
			else {
				actualState = neutralState;
				aMod = 0;
				
				// Synced mode uses the angle reached rather than the input. Positive states scale
				// into the span above neutralState and negative states into the span below, with
				// maxRot/maxAnimRotation converting servo degrees to animation degrees. With
				// maxRot 4, maxAnimRotation 45, neutral 0.5 and state 1, the time is 0.5 +
				// 4/45*0.5 ≈ 0.544.
				cRmod = currentRotationState * animationLimitMultiplier;
				
				if(cRmod >= 0){
					aMod = (maxRot / maxAnimRotation) * cRmod;
					aMod *= (1 - neutralState);
				}
				else {
					aMod = (Mathf.Abs(minRot) / Mathf.Abs(minAnimRotation)) * cRmod;
					aMod *= neutralState;
				}
				
				aMod *= animationMultiplier;
				
				actualState += aMod;
				
				clip.normalizedTime = Mathf.Clamp01(actualState);
			}
		}
		
		base.ProcessOtherInputRelated(wi);
	}
}
