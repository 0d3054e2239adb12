/*
 * Applies brake torque to a set of wheel colliders when a value passes a threshold. The torque
 * ramps from baseBrakeTorque toward maxBrakeTorque over brakeTime once enough wheels touch the
 * ground. The value is the vehicle's engine power by default, or the servo input when
 * useVehicleThrottle is off. inputSmallerThan chooses whether braking starts below or above
 * inputBrakeStart. While braking, the vehicle's rigidbody is woken when the value crosses back
 * past the threshold.
 */
using UnityEngine;

public class BasicServo_WheelBrakes : BasicServo {
	
	public WheelCollider[] wheels;
	
	public float maxBrakeTorque = 30f;
	public float baseBrakeTorque = 1.2f;
	
	public float brakeTime = 2f;
	float finalTorque;
	float actualBrakeTorque;
	
	public bool inputSmallerThan;
	public float inputBrakeStart;
	
	float startTime;
	bool touching;
	float lerpEndTime;
	
	int touchCheck_cnt;
	
	public bool requiresAllTiresOnGroundToBrake;
	
	float brakeLerpState;
	bool brakeBaseState;
	
	bool requiresPhysicsKick = true;
	public bool useVehicleThrottle = true;
	
	public bool isSleeping;
	
	public override void ProcessInput (float vl)
	{
		isSleeping = controller.this_rigidbody.IsSleeping();
		
		if(useVehicleThrottle){
			vl = controller.actualEnginesPower;
		}
		
		// With inputSmallerThan and inputBrakeStart 0.1, engine power 0.05 brakes and 0.2 does
		// not. Ground contact is checked only while this condition holds.
		if(inputSmallerThan && vl < inputBrakeStart || (!inputSmallerThan && vl > inputBrakeStart)){
			
			touchCheck_cnt = 0;
			for(int i = 0; i < wheels.Length; i++){
				if(wheels[i].isGrounded){
					touchCheck_cnt++;
				}
			}
			
			// Requires every wheel grounded when requiresAllTiresOnGroundToBrake is set, otherwise
			// at least one. The ramp clock starts on first contact, not on every step.
			if((requiresAllTiresOnGroundToBrake && touchCheck_cnt == wheels.Length)  || (!requiresAllTiresOnGroundToBrake && touchCheck_cnt > 0)){
				if(!touching){
					touching = true;
					startTime = Time.time;
					lerpEndTime = startTime + brakeTime;
				}
			}
			else {
				actualBrakeTorque = baseBrakeTorque;
				touching = false;
			}
		}
		
				
		if(touching){
			brakeLerpState = Mathf.Clamp01((Time.time - startTime) / brakeTime);
			// Lerps from the current torque with a factor that grows over brakeTime, so torque
			// climbs faster than linearly. Halfway through, each step closes half the remaining
			// gap to maxBrakeTorque.
			actualBrakeTorque = Mathf.Lerp(actualBrakeTorque, maxBrakeTorque, brakeLerpState);
			actualBrakeTorque = Mathf.Clamp(actualBrakeTorque, baseBrakeTorque, maxBrakeTorque);
			
			brakeBaseState = false;
			
			// When the brake condition no longer holds, torque falls back to base for this step.
			if(inputSmallerThan && vl < inputBrakeStart){
			
			}
			else if(!(!inputSmallerThan && vl > inputBrakeStart)){
				actualBrakeTorque = baseBrakeTorque;
			}
					
			for(int i = 0; i < wheels.Length; i++){
				wheels[i].brakeTorque = actualBrakeTorque;
			}
		}
		else if(!brakeBaseState){
			actualBrakeTorque = baseBrakeTorque;
			for(int i = 0; i < wheels.Length; i++){
				wheels[i].brakeTorque = actualBrakeTorque;
			}
			
			brakeBaseState = true;
		}
		
		// While braking, a crossing back past the threshold wakes the rigidbody once.
		// requiresPhysicsKick is rearmed when the condition holds again.
		if(!requiresPhysicsKick && touching){
			if(inputSmallerThan && vl < inputBrakeStart){
				requiresPhysicsKick = true;
			}
			else if(!inputSmallerThan && vl > inputBrakeStart){
				requiresPhysicsKick = true;
			}
		}
		else if(touching){
			if(inputSmallerThan && vl > inputBrakeStart){
				requiresPhysicsKick = false;
				controller.this_rigidbody.WakeUp();
			}
			else if(!inputSmallerThan && vl < inputBrakeStart){
				requiresPhysicsKick = false;
				controller.this_rigidbody.WakeUp();
			}
		}
		
		// Ends the braking phase when the condition fails, so the next step resets the wheels to
		// base torque.
		if(touching && !(inputSmallerThan && vl < inputBrakeStart || (!inputSmallerThan && vl > inputBrakeStart))){
			touching = false;
		}
	}
}
