using System;
using UnityEngine;

/// <summary>
/// PID controller whose state (integral, previous error, previous output) carries over between
/// calls, so one instance must steer exactly one value.
/// </summary>
[System.Serializable]
public sealed class PIDControl
{
	public enum OutputType
	{
		//y = Kp * err + Kd * d(err) + Ki * int(err)
		Standard,

		//y = Kp * (-PV) + Kd * d(-PV) + Ki * int(-PV)
		PVDerivative
	}

	public OutputType outputType = OutputType.Standard;
	
	// PID controller constants.
	public float Kp;
	public float Kd;
	public float Ki;
	
	// The target value - the value we're trying to get to.
	public float setPoint = 0F;
	
	// The error in our current process value from the set point.
	public float error;
	
	// Last error - stores as class variables rather than using one-off variables during computation due to how frequently errors
	// are calculated and checked against.
	public float previousError;
	
	// The stored derivative during the last calculation pass.  Used to increase stability when errors are calculated across
	// frames / passes.
	public float derivative;
	
	// to prevent windup when using I, stores the last integral value calculated
	public float integral;
	
	// (optional) - prevents windup when using I, stores the max value that can be calculated in the integration
	public float integralMax;
	
	// (optional) - updates that the integral has an output (non-zero) - used to prevent windup when using I
	public int integralTicks;
	
	// (optional) - prevents windup when using I, stores the max value of tick-increments to calculate before resetting the integral to 0
	public int integralMaxTicks;
	
	// Stores the last calculated value from a control pass so it can be reused again as needed (e.g., deadband calculations need to see
	// previous values for determining changes in control loop).
	public float previousOutput;
	
	private float output;
	
	/// <summary>
	/// Starts with all three gains at 1 and a zero set point; Setup clears any earlier state.
	/// </summary>
	public PIDControl()
	{
		this.setPoint = 0;
		this.Setup (1.0f, 1.0f, 1.0f);
	}
	
	//	here we allow us to customize PID controls as needed
	//	@param		kp				propotional multiplier value
	//	@param		kd				derivative multiplier value
	//	@param		ki				integral multiplier value
	//	@param		integralmLimiter		differential integral maximum value
	//	@param		integralResetTicks		after this many ticks have passed where an integral result was acted upon, reset the integral value
	public void Setup(float kp, float kd, float ki, float integralmLimiter = float.MaxValue, int integralResetTicks = 0)
	{
		this.Kp = kp;
		this.Kd = kd;
		this.Ki = ki;
		this.integralMax = integralmLimiter;
		this.integralMaxTicks = integralResetTicks;
		// Reset runs last so new gains never act on error or integral history left from the old
		// ones.
		this.Reset ();
	}
	
	public void Reset()
	{
		this.error = this.previousError = 0;
		this.derivative = 0;
		this.ResetIntegral ();
		this.previousOutput = 0;
	}
	
	public void ResetIntegral()
	{
		integralTicks = 0;
		integral = 0;
	}
	
	// Returns the manipulated variable given a process value, target, and a deltaTime for how much time has passed since the last call
	//  to this method was made with a valid output value.
	//
	//	@param		processValue		from this you compute your process error
	//	@param		target			your target value
	//	@param		deltaTime		change in time (seconds)
	//	@param		targetLerpTime		this allows you to smooth out your output by LERP-ing to the end value; this is useful for reducing error"spikes" (since we are limited by design to the last iteration)
	//	@param		deadBand		output changes not larger than this value are ignored
	public float GetOutput(float processValue, float target, float deltaTime, float targetLerpTime = 0.001f, float deadBand = 0)
	{
		switch(this.outputType)
		{
		case OutputType.Standard:
			return _Get_Output_STD (processValue, target, deltaTime, targetLerpTime, deadBand);
		case OutputType.PVDerivative:
			return _Get_Output_PVD (processValue, target, deltaTime, targetLerpTime, deadBand);
		}
		
		// Only reached for an output type outside the two handled cases.
		return 0;
	}
	
	private float _Get_Output_STD(float processValue, float target, float deltaTime, float targetLerpTime, float deadBand = 0)
	{
		// A lerp time of zero or less jumps straight to the target instead of easing toward it.
		if (targetLerpTime <= 0) {
			this.setPoint = target;
		} else {
			// Mathf.Lerp clamps t to 0..1, so with deltaTime 0.02 and lerp time 0.1 the set point
			// moves a fifth of the way per call and reaches the target once deltaTime reaches the
			// lerp time.
			this.setPoint = Mathf.Lerp (this.setPoint, target, deltaTime / targetLerpTime);
		}
		
		this.error = this.setPoint - processValue;
		this.output = 0;
		
		if (this.Kp != 0)
			this.output += this.Kp * this.error;
		
		if (this.Ki != 0) {
			// With integralMaxTicks of 3 the integral is cleared on every third call that uses it,
			// before the current error is added.
			if (this.integralMaxTicks > 0) {
				this.integralTicks++;
				if (this.integralTicks >= this.integralMaxTicks)
					this.ResetIntegral ();
			}
			
			this.integral += this.error * deltaTime;
			// With integralMax 5 the integral stays within -5..5; the default float.MaxValue
			// leaves it effectively unbounded.
			this.integral = Mathf.Clamp (this.integral, -this.integralMax, this.integralMax);
			
			this.output += this.Ki * this.integral;
		}
		
		if (this.Kd != 0) {
			// A deltaTime of zero divides by zero here; the first call after Reset differentiates
			// against a previous error of 0.
			this.derivative = (error - previousError) / deltaTime;
			this.output += this.Kd * this.derivative;
		}
		
		this.previousError = this.error;
		
		// previousOutput only tracks output while a dead band is in use.
		if (deadBand > 0)
		{
			float diff = (float) Mathf.Abs (this.output - this.previousOutput);
			
			// A change of at most deadBand repeats the last output, so previousOutput stays put
			// until a larger jump.
			if (diff <= deadBand) {
				this.output = this.previousOutput;
			}
			
			this.previousOutput = this.output;
		}
		
		return this.output;
	}
	
	private float _Get_Output_PVD(float processValue, float target, float deltaTime, float targetLerpTime, float deadBand = 0)
	{
		if (targetLerpTime <= 0) {
			this.setPoint = target;
		} else {
			this.setPoint = Mathf.Lerp (this.setPoint, target, deltaTime / targetLerpTime);
		}
		
		this.error = this.setPoint - processValue;
		float output = 0;
		
		// This mode works on the negated process value rather than the error, so a set point
		// change adds no derivative kick.
		output -= processValue;
		
		if (this.Ki != 0) {
			if (this.integralMaxTicks > 0) {
				this.integralTicks++;
				if (this.integralTicks >= this.integralMaxTicks)
					this.ResetIntegral ();
			}
			
			this.integral += this.error * deltaTime;
			this.integral = Mathf.Clamp (this.integral, -this.integralMax, this.integralMax);
			
			// Divides by Ki where the standard mode multiplies; the integral term here shrinks as
			// Ki grows.
			output += this.integral / this.Ki;
		}
		
		if (this.Kd != 0) {
			// previousError holds the last process value in this mode, so switching output types
			// without Reset mixes the two meanings.
			this.derivative = (processValue - previousError) / deltaTime;
			output -= this.Kd * this.derivative;
		}
		
		this.previousError = processValue;
		// Kp scales every term together, so a Kp of zero always yields zero before the dead band.
		output *= this.Kp;
		
		if (deadBand > 0)
		{
			float diff = (float) Mathf.Abs (output - this.previousOutput);
			
			if (diff <= deadBand) {
				output = this.previousOutput;
			}
			
			this.previousOutput = output;
		}
		
		return output;
	}
}
