using UnityEngine;

/// <summary>
/// Engine sound of a propeller or rotor motor (BasicEngine.soundController). While the motor runs
/// the idle and high loops cross-fade with the throttle and rise in pitch from idlePitch to
/// highPitch, times the power-up multiplier, at the engine layer's volume; switched off, the loops
/// stop and the stop clip plays.
/// </summary>
public class PropellerEngineSoundController : EngineSoundController
{
	public float idlePitch = 0.8f;
	public float highPitch = 1.6f;
	
	float throttle;
	
	public override void EngineOn()
	{
		base.EngineOn();
		Loop(idleSource);
		Loop(highSource);
	}
	
	public override void EngineOff()
	{
		base.EngineOff();
		engineon = false;
		throttle = 0f;
		if(idleSource != null) idleSource.Stop();
		if(highSource != null) highSource.Stop();
		if(stopSource != null && stopSource.clip != null) stopSource.Play();
	}
	
	public override void FixedEngineUpdate(float throttle)
	{
		this.throttle = Mathf.Clamp01(Mathf.Abs(throttle) * generalThrottleMod);
	}
	
	public override void EngineUpdate()
	{
		if(!engineon)
			return;
		
		FAudioLayerPrototype layer = FMainAudioController.GetLayerPrototype(wantedLayer);
		float volume = internalVol * (layer != null ? layer.GetVolume() : 1f);
		float pitch = Mathf.Lerp(idlePitch, highPitch, throttle) * enginePwUpMul;
		
		if(idleSource != null)
		{
			idleSource.volume = volume * (1f - throttle);
			idleSource.pitch = pitch;
		}
		if(highSource != null)
		{
			highSource.volume = volume * throttle;
			highSource.pitch = pitch;
		}
	}
	
	static void Loop(AudioSource source)
	{
		if(source != null && !source.isPlaying)
		{
			source.loop = true;
			source.Play();
		}
	}
}
