/*
 * Holds stabilization settings: per-axis control and stabilization modes, ranges, and three PID
 * groups. The input-level group is pitch, roll, yaw and throttle; rotation uses rotX, rotY and
 * rotZ; velocity uses velX, velY and velZ. The copy constructor builds a new FInputStabilizer from
 * each source PID, so the copy's PID fields are new objects, while scalar, enum and vector fields
 * are assigned. The other methods apply the same operation to the PID groups, pushing ranges or
 * presets into them.
 */
using UnityEngine;
using System;

[Serializable]
public class FVSStabilizationSettings : StabilizationSettings
{
	public enum FSVStabilizationMode
	{
		None = 0,
		ReCenterAngle = 1,
		KeepAngle = 2,
		CancelAngularVelocity = 3
		
		}
	public enum FVSThrottleStabMode
	{
		None,
		Height,
		Velocity,
		HeightRange,
		SimpleO1,
		PitchError
		
	}
	public enum FVSControlMode
	{
		None,
		Angle,
		AngularVelocity
		
		}
	
	public FThrottleMode throttleMode;
	public float maxVelocityMagnitude;
	public bool intertiaStabProportialToSpeed;
	public FVSThrottleStabMode throttleStabMode;
	
	
	public FSVStabilizationMode stabilizationMode;
	/// <summary>
	/// The initializer applies only to yawControlMode; pitchControlMode and rollControlMode take
	/// None, the enum's first member.
	/// </summary>
	public FVSControlMode pitchControlMode, yawControlMode = FVSControlMode.AngularVelocity, rollControlMode;
	/// <summary>
	/// Likewise, only yawStabMode starts as CancelAngularVelocity; pitch and roll start at None,
	/// which is 0.
	/// </summary>
	public FSVStabilizationMode pitchStabMode, yawStabMode = FSVStabilizationMode.CancelAngularVelocity, rollStabMode;
	public Vector2 pitchRange, rollRange, yawRange, throttleRange;
	public bool pitchStabOnInput, rollStabOnInput, yawStabOnInput;


	public FInputStabilizer pitchPID, rollPID, yawPID, throttlePID;

	public FInputStabilizer rotXPID, rotYPID, rotZPID;

	public FInputStabilizer velXPID, velYPID, velZPID;

	public Vector2 velXRange = new Vector2(-30, 30), velYRange = new Vector2(-30, 30), velZRange = new Vector2(-30, 30);


	public float pitchError_actionLimit = 10;



	public FVSStabilizationSettings(){}

	public FVSStabilizationSettings(FVSStabilizationSettings input):base(input)
	{
		throttleMode = input.throttleMode;
		maxVelocityMagnitude = input.maxVelocityMagnitude;

		intertiaStabProportialToSpeed = input.intertiaStabProportialToSpeed;
		throttleStabMode = input.throttleStabMode;

		stabilizationMode = input.stabilizationMode;

		pitchControlMode = input.pitchControlMode;
		pitchStabMode = input.pitchStabMode;
		pitchRange = input.pitchRange;
		pitchStabOnInput = input.pitchStabOnInput;

		rollControlMode = input.rollControlMode;
		rollStabMode = input.rollStabMode;
		rollRange = input.rollRange;
		rollStabOnInput = input.rollStabOnInput;

		yawControlMode = input.yawControlMode;
		yawStabMode = input.yawStabMode;
		yawRange = input.yawRange;
		yawStabOnInput = input.yawStabOnInput;

		throttleRange = input.throttleRange;

		velXRange = input.velXRange;
		velYRange = input.velYRange;
		velZRange = input.velZRange;

		pitchPID = new FInputStabilizer (input.pitchPID);
		rollPID = new FInputStabilizer (input.rollPID);
		yawPID = new FInputStabilizer (input.yawPID);
		throttlePID = new FInputStabilizer (input.throttlePID);

		rotXPID = new FInputStabilizer (input.rotXPID);
		rotYPID = new FInputStabilizer (input.rotYPID);
		rotZPID = new FInputStabilizer (input.rotZPID);

		velXPID = new FInputStabilizer (input.velXPID);
		velYPID = new FInputStabilizer (input.velYPID);
		velZPID = new FInputStabilizer (input.velZPID);

		pitchError_actionLimit = input.pitchError_actionLimit;
	}

	public void GuessValues()
	{
		pitchPID.GuessValues (10f);
		rollPID.GuessValues (10f);
		yawPID.GuessValues (10f);
		throttlePID.GuessValues (10f);

		rotZPID.GuessValues (10f);
		rotXPID.GuessValues (10f);
		rotYPID.GuessValues (10f);

		velXPID.GuessValues (10f);
		velYPID.GuessValues (10f);
		velZPID.GuessValues (10f);
	}

	public void UpdatePids()
	{
		pitchPID.Setup ();
		rollPID.Setup ();
		yawPID.Setup ();
		throttlePID.Setup ();

		rotXPID.Setup ();
		rotZPID.Setup ();
		rotYPID.Setup ();

		velXPID.Setup ();
		velYPID.Setup ();
		velZPID.Setup ();
	}

	/// <summary>
	/// Most PIDs take inputs from -1 to 1; throttlePID and velYPID take inputs from 0 to 1 instead.
	/// </summary>
	public void SetInputRanges()
	{
		pitchPID.inputRangeMin = -1f;
		pitchPID.inputRangeMax = 1f;

		rollPID.inputRangeMin = -1f;
		rollPID.inputRangeMax = 1f;

		yawPID.inputRangeMin = -1f;
		yawPID.inputRangeMax = 1f;

		rotXPID.inputRangeMin = -1f;
		rotXPID.inputRangeMax = 1f;

		rotYPID.inputRangeMin = -1f;
		rotYPID.inputRangeMax = 1f;

		rotZPID.inputRangeMin = -1f;
		rotZPID.inputRangeMax = 1f;

		velXPID.inputRangeMin = -1f;
		velXPID.inputRangeMax = 1f;

		velZPID.inputRangeMin = -1f;
		velZPID.inputRangeMax = 1f;

		throttlePID.inputRangeMin = 0f;
		throttlePID.inputRangeMax = 1f;

		velYPID.inputRangeMin = 0f;
		velYPID.inputRangeMax = 1f;

	}

	public void SetRanges()
	{
		SetVelRanges ();
		SetInputMovRanges();
		SetRotRanges ();
	}

	public void SetVelRanges()
	{
		velXPID.Setup (velXRange.x, velXRange.y);
		velYPID.Setup (velYRange.x, velYRange.y);
		velZPID.Setup (velZRange.x, velZRange.y);
	}
	/// <summary>
	/// Pitch maps to X, roll to Z and yaw to Y, following Unity's axes; these are the same range
	/// vectors SetInputMovRanges uses.
	/// </summary>
	public void SetRotRanges()
	{
		rotXPID.Setup (pitchRange.x, pitchRange.y);
		rotZPID.Setup (rollRange.x, rollRange.y);
		rotYPID.Setup(yawRange.x, yawRange.y);
	}
	
	public void SetInputMovRanges()
	{
		pitchPID.Setup (pitchRange.x, pitchRange.y);
		rollPID.Setup (rollRange.x, rollRange.y);
		yawPID.Setup(yawRange.x, yawRange.y);
		throttlePID.Setup (throttleRange.x, throttleRange.y);
	}

	/// <summary>
	/// Passes mass, maximum engine force and gravity (default -9.81) to both the throttle PID and
	/// the vertical velocity PID.
	/// </summary>
	public void SetThrottleHooverInput(float mass, float maxEngineForce, float gravity = -9.81f)
	{
		throttlePID.SetHooverInputCenter (mass, maxEngineForce, gravity);
		velYPID.SetHooverInputCenter (mass, maxEngineForce, gravity);
	}
}
