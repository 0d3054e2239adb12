/*
 * Turns pilot pitch, roll, yaw and collective inputs into servo and rotor commands, adding PID
 * corrections from attitude, yaw rate and linear velocity. Setup binds the four input channels to
 * the controller's player and sets PID ranges by heli type. Each update then reads the inputs,
 * adds the weighted corrections, writes the channel outputs and routes them to the servos and
 * engines. Gains come from the settings entry chosen for the difficulty mode. Coaxial does nothing
 * in either step, and unknown types throw.
 */
using UnityEngine;

/// <summary>
/// Класс реализующий электронный стабилизатор для дистанционно-управляемого вертолета
/// </summary>
public class RCHeliElectronicStabilizer : FVehicleStabilizerBase {
	public RCHeliType	heliType;
	
	public FInputStabilizer 	pitchPID;			//PID контроллер тангажа
	public FInputStabilizer 	rollPID;			//PID контроллер крена
	public FInputStabilizer 	yawPID;				//PID контроллер рыскания
	
	public FInputStabilizer 	velXPID;			//PID контроллер продольной скорости
	public FInputStabilizer 	velYPID;			//PID контроллер вертикальной скорости
	public FInputStabilizer 	velZPID;			//PID контроллер поперечной скорости
	
	public BasicServo			pitchServo;			//сервоактуатор - наклон дис. несущего винта (тангаж)
	public BasicServo			rollServo;			//сервоактуатор - наклон дис. несущего винта (крен)
	public BasicEngine			mainEngine;			//дис. несущий винт
	public BasicEngine			rearEngine;			//дис. рулевой винт
	
	public FStabilizedInputChannel	pitch;	//канал входных данных тангажа
	public FStabilizedInputChannel	roll;	//канал входных данных крена
	public FStabilizedInputChannel	yaw;	//канал входных данных рыскания
	public FStabilizedInputChannel	throttle;		//канал входных данных общего шага

	/// <summary>
	/// One entry per difficulty mode, searched by FindSettingForDifficulty.
	/// </summary>
	public HeliStabilizationSettings[] settings;

	private bool yawPidOn;
	private bool throttlePidOn;

	public HeliStabilizationSettings CurrentSettings {
		get { return currentSettings as HeliStabilizationSettings; } 
	}

	protected override void Internal_Setup (Rigidbody _rigidbody, VehicleController cnt) {
		base.Internal_Setup (_rigidbody, cnt);
		
		pitch.Setup(cnt.player);
		roll.Setup(cnt.player);
		yaw.Setup(cnt.player);
		throttle.Setup(cnt.player);
		
		// Attitude PIDs get the servo's minRot and maxRot, horizontal velocity and yaw PIDs get
		// -1..1, and vertical velocity gets -2..2.
		switch(heliType)
			{
			case RCHeliType.CollectivePitch:				
				pitchPID.Setup(pitchServo.minRot, pitchServo.maxRot);
				rollPID.Setup(rollServo.minRot, rollServo.maxRot);
				velXPID.Setup(-1, 1);
				velYPID.Setup(-2, 2);
				velZPID.Setup(-1, 1);
				yawPID.Setup(-1, 1);
			break;
			case RCHeliType.FixedPitch:
				pitchPID.Setup(pitchServo.minRot, pitchServo.maxRot);
				rollPID.Setup(rollServo.minRot, rollServo.maxRot);

				velXPID.Setup(-1, 1);
				velYPID.Setup(-2, 2);
				velZPID.Setup(-1, 1);
				yawPID.Setup(-1, 1);
			break;
			case RCHeliType.Coaxial:
			break;	
			default: 
				throw new System.ArgumentException("Invalid heli type");
		}
	}

	/// <summary>
	/// Unity Euler angles run 0..360, so values above 180 are shifted down to give a signed error:
	/// 350 becomes -10, while 10 and 180 stay as they are.
	/// </summary>
	static float NiceAngle(float angle)
	{
		if(angle>180)
		{
			angle-=360;
		}
		return angle;
	}


	protected override void Internal_UpdateStabilizer() {
		float outputVelocityBased=0;
		float deltatime = UnityEngine.Time.deltaTime;
		HeliStabilizationSettings settings = CurrentSettings;
		
		float inputPitch = pitch.input.GetValue();
		float inputRoll = roll.input.GetValue();
		float inputYaw = yaw.input.GetValue();
		float inputThrottle = throttle.input.GetValue();
		
		float pitchForOutput = 0;
		float pitchVelocityBased = 0;
		float rollForOutput = 0;
		float rollVelocityBased = 0;
		float yawForOutput = 0;
		float throttleForOutput = 0;
		
		switch(heliType)
		{
			case RCHeliType.CollectivePitch:		
			case RCHeliType.FixedPitch:
				// Local x Euler angle, weighted by rotationStabilization.x.
				pitchForOutput = inputPitch + settings.rotationStabilization.x * pitchPID.GetOutput(NiceAngle(thisTransform.localRotation.eulerAngles.x), deltatime);
				// The velocity hold only applies while the stick is exactly zero, so any pilot
				// pitch input disables drift braking on world z.
				if(inputPitch == 0)
				{
					pitchVelocityBased = settings.inertiaStabilization.z * velZPID.GetOutput(rootRigidbody.velocity.z, deltatime);
				}	
				pitch.output.SetValue(pitchForOutput + pitchVelocityBased);
				
				// Roll mirrors pitch using the local z angle, with the velocity hold on world x.
				rollForOutput = inputRoll + settings.rotationStabilization.z * rollPID.GetOutput(NiceAngle(thisTransform.localRotation.eulerAngles.z), deltatime);
				if(inputRoll==0)
				{
					rollVelocityBased = settings.inertiaStabilization.x * velXPID.GetOutput(rootRigidbody.velocity.x, deltatime);
				}
				roll.output.SetValue(rollForOutput + rollVelocityBased);
				
				// Yaw is fed angular velocity rather than an angle, so it damps the turn rate
				// instead of holding a heading.
				yawForOutput = inputYaw + settings.rotationStabilization.y * yawPID.GetOutput(rootRigidbody.angularVelocity.y, deltatime);
				yaw.output.SetValue(yawForOutput);
				
				// Throttle always gets the vertical velocity correction, even with collective
				// input.
				throttleForOutput = inputThrottle + settings.inertiaStabilization.y * velYPID.GetOutput(rootRigidbody.velocity.y, deltatime);
				throttle.output.SetValue(throttleForOutput);
				
				// The channel outputs are assigned to the actuators on every update.
				pitchServo.input = pitch.output;
				rollServo.input = roll.output;
				rearEngine.input = yaw.output;
				mainEngine.input = throttle.output;
			break;
			case RCHeliType.Coaxial:
			break;
			default:
				throw new System.ArgumentException("Invalid heli type");			
		}
	}

	/// <summary>
	/// Array.Find returns null when no entry matches, and throws if settings itself is null.
	/// </summary>
	public override StabilizationSettings FindSettingForDifficulty (FDifficultyMode aMode) {
		HeliStabilizationSettings sts = System.Array.Find (
			settings, s => s.difficultyMode == aMode );

		return sts;
	}

	protected override void ApplyStabilizationSettings (StabilizationSettings setting) {
		base.ApplyStabilizationSettings (setting);

		// CurrentSettings is null when the applied setting is not a HeliStabilizationSettings, so
		// the throttle mode is only reported for a heli settings entry.
		if ( CurrentSettings != null )
		{
			GameController.OnThrottleModeChange(CurrentSettings.throttleMode, controller.player);
		}
	}

}
