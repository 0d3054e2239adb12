using System;
using UnityEngine;

/// <summary>
/// PID that turns the error of one measured value (angle, speed, height...) into an input value.
/// The error is taken relative to the value range given to Setup(min, max), e.g. a 15 degree error
/// in a -30..30 range is 0.5; the output is centred on inputCenter (the hover input for throttle)
/// and kept within inputRangeMin..inputRangeMax.
/// </summary>
[Serializable]
public class FInputStabilizer
{
	public float Kp = 1f;
	public float Ki = 0f;
	public float Kd = 0f;
	
	public float valueRangeMin = -1f;
	public float valueRangeMax = 1f;
	
	public float inputRangeMin = -1f;
	public float inputRangeMax = 1f;
	public float inputCenter = 0f;
	
	private float targetValue;
	private float integral;
	private float previousError;
	private bool hasPreviousError;
	
	public FInputStabilizer()
	{
	}
	
	/// <summary>
	/// Copies the tuning, not the running state. A null source gives the defaults.
	/// </summary>
	public FInputStabilizer(FInputStabilizer other)
	{
		if(other == null)
		{
			return;
		}
		Kp = other.Kp;
		Ki = other.Ki;
		Kd = other.Kd;
		valueRangeMin = other.valueRangeMin;
		valueRangeMax = other.valueRangeMax;
		inputRangeMin = other.inputRangeMin;
		inputRangeMax = other.inputRangeMax;
		inputCenter = other.inputCenter;
	}
	
	/// <summary>
	/// Starts over with the current ranges.
	/// </summary>
	public void Setup()
	{
		ResetPID();
	}
	
	public void Setup(float min, float max)
	{
		valueRangeMin = Mathf.Min(min, max);
		valueRangeMax = Mathf.Max(min, max);
		ResetPID();
	}
	
	public void SetTargetValue(float value)
	{
		targetValue = value;
	}
	
	public float GetOutput(float value, float deltaTime)
	{
		float halfRange = (valueRangeMax - valueRangeMin) * 0.5f;
		if(halfRange <= 0f)
		{
			halfRange = 1f;
		}
		
		float error = (targetValue - value) / halfRange;
		float derivative = 0f;
		
		if(deltaTime > 0f)
		{
			integral += error * deltaTime;
			// Anti windup: the integral term alone never leaves the input range.
			if(Ki != 0f)
			{
				integral = Mathf.Clamp(integral, (inputRangeMin - inputCenter) / Mathf.Abs(Ki), (inputRangeMax - inputCenter) / Mathf.Abs(Ki));
			}
			if(hasPreviousError)
			{
				derivative = (error - previousError) / deltaTime;
			}
		}
		
		previousError = error;
		hasPreviousError = true;
		
		float output = inputCenter + Kp * error + Ki * integral + Kd * derivative;
		
		if(float.IsNaN(output))
		{
			output = inputCenter;
		}
		
		return Mathf.Clamp(output, inputRangeMin, inputRangeMax);
	}
	
	public void ResetPID()
	{
		ResetPIDIntegral();
		previousError = 0f;
		hasPreviousError = false;
	}
	
	public void ResetPIDIntegral()
	{
		integral = 0f;
	}
	
	/// <summary>
	/// Starting gains for tuning, from the wanted proportional gain.
	/// </summary>
	public void GuessValues(float gain)
	{
		Kp = gain;
		Ki = gain * 0.1f;
		Kd = gain * 0.05f;
	}
	
	/// <summary>
	/// Centres the output on the input that holds the vehicle in the air: its weight over the
	/// full engine force.
	/// </summary>
	public void SetHooverInputCenter(float mass, float maxEngineForce, float gravity = -9.81f)
	{
		if(maxEngineForce <= 0f)
		{
			return;
		}
		inputCenter = Mathf.Clamp(mass * Mathf.Abs(gravity) / maxEngineForce, inputRangeMin, inputRangeMax);
	}
}
