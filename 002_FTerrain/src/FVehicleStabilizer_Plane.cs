using System;
using UnityEngine;

/// <summary>
/// Flight stabilizer of the planes. Each physics step it writes every axis into its output
/// channel: the pilot's input times inputStabilization and, while the pilot leaves that axis
/// alone, a correction times rotationStabilization: wings back to level, nose back to level and
/// the yaw rate to zero. Throttle passes through; without settings (before the first reset) all
/// axes pass through. The parts that read the Pitch, Bank, Yaw and Throttle channels from the
/// player read the outputs instead; the arcade physics reads them directly.
/// </summary>
public class FVehicleStabilizer_Plane : FVehicleStabilizerBase
{
	public FStabilizedInputChannel pitch;
	public FStabilizedInputChannel roll;
	public FStabilizedInputChannel yaw;
	public FStabilizedInputChannel throttle;
	
	public StabilizationSettings[] settings;
	
	public FInputStabilizer pitchPID;
	public FInputStabilizer rollPID;
	public FInputStabilizer yawPID;
	
	/// <summary>
	/// Attitude error (degrees) and yaw rate (rad/s) that give a full correction.
	/// </summary>
	public float maxAngleError = 45f;
	public float maxYawRate = 1f;
	
	protected override void Internal_Setup(Rigidbody _rigidbody, VehicleController cnt)
	{
		base.Internal_Setup(_rigidbody, cnt);
		
		pitch.id = InputId.Pitch;
		roll.id = InputId.Bank;
		yaw.id = InputId.Yaw;
		throttle.id = InputId.Throttle;
		
		pitch.Setup(cnt.player);
		roll.Setup(cnt.player);
		yaw.Setup(cnt.player);
		throttle.Setup(cnt.player);
		
		pitchPID.Setup(-maxAngleError, maxAngleError);
		rollPID.Setup(-maxAngleError, maxAngleError);
		yawPID.Setup(-maxYawRate, maxYawRate);
		
		RouteOutputs(cnt);
	}
	
	/// <summary>
	/// Parts and engines that read one of the stabilized axes from the player get its output.
	/// </summary>
	void RouteOutputs(VehicleController cnt)
	{
		if(cnt.vehicleObjects != null)
		{
			for(int i = 0; i < cnt.vehicleObjects.Count; i++)
			{
				RouteOutput(cnt.vehicleObjects[i]);
			}
		}
		if(cnt.engines != null)
		{
			for(int i = 0; i < cnt.engines.Length; i++)
			{
				RouteOutput(cnt.engines[i]);
			}
		}
	}
	
	void RouteOutput(FVehicleObject vo)
	{
		if(vo == null || vo == this || vo.privateInput)
		{
			return;
		}
		FStabilizedInputChannel ch = ChannelFor(vo.inputId);
		if(ch != null)
		{
			vo.SetPrivateInput(ch.output);
		}
	}
	
	FStabilizedInputChannel ChannelFor(InputId id)
	{
		if(id == pitch.id) return pitch;
		if(id == roll.id) return roll;
		if(id == yaw.id) return yaw;
		if(id == throttle.id) return throttle;
		return null;
	}
	
	public override StabilizationSettings FindSettingForDifficulty(FDifficultyMode aMode)
	{
		if(settings == null || settings.Length == 0)
		{
			return null;
		}
		StabilizationSettings st = Array.Find(settings, s => s != null && s.difficultyMode == aMode);
		return st != null ? st : settings[0];
	}
	
	protected override void ApplyStabilizationSettings(StabilizationSettings setting)
	{
		base.ApplyStabilizationSettings(setting);
		
		pitchPID.ResetPID();
		rollPID.ResetPID();
		yawPID.ResetPID();
	}
	
	public override void CReset()
	{
		base.CReset();
		
		pitch.output.SetValue(0f);
		roll.output.SetValue(0f);
		yaw.output.SetValue(0f);
		throttle.output.SetValue(0f);
	}
	
	static float NiceAngle(float angle)
	{
		if(angle > 180f)
		{
			angle -= 360f;
		}
		return angle;
	}
	
	protected override void Internal_UpdateStabilizer()
	{
		if(rootRigidbody == null || pitch.input == null)
		{
			return;
		}
		
		float dt = Time.deltaTime;
		Vector3 euler = thisTransform.eulerAngles;
		Vector3 angVel = thisTransform.InverseTransformDirection(rootRigidbody.angularVelocity);
		
		Vector3 inMod = Vector3.one;
		Vector3 rotMod = Vector3.zero;
		
		if(currentSettings != null)
		{
			inMod = currentSettings.inputStabilization;
			rotMod = currentSettings.rotationStabilization;
		}
		
		float pitchIn = pitch.input.GetValue();
		float rollIn = roll.input.GetValue();
		float yawIn = yaw.input.GetValue();
		
		float pitchOut = pitchIn * inMod.x;
		float rollOut = rollIn * inMod.z;
		float yawOut = yawIn * inMod.y;
		
		if(pitchIn == 0f && rotMod.x != 0f)
		{
			pitchPID.SetTargetValue(0f);
			pitchOut += rotMod.x * pitchPID.GetOutput(NiceAngle(euler.x), dt);
		}
		else
		{
			pitchPID.ResetPID();
		}
		
		if(rollIn == 0f && rotMod.z != 0f)
		{
			rollPID.SetTargetValue(0f);
			rollOut += rotMod.z * rollPID.GetOutput(NiceAngle(euler.z), dt);
		}
		else
		{
			rollPID.ResetPID();
		}
		
		if(yawIn == 0f && rotMod.y != 0f)
		{
			yawPID.SetTargetValue(0f);
			yawOut += rotMod.y * yawPID.GetOutput(angVel.y, dt);
		}
		else
		{
			yawPID.ResetPID();
		}
		
		pitch.output.SetValue(Mathf.Clamp(pitchOut, -1f, 1f));
		roll.output.SetValue(Mathf.Clamp(rollOut, -1f, 1f));
		yaw.output.SetValue(Mathf.Clamp(yawOut, -1f, 1f));
		throttle.output.SetValue(throttle.input.GetValue());
	}
}
