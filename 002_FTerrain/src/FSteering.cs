/*
 * Computes an arrive steering: full speed outside slowRadius, proportionally slower inside it, and
 * no output within targetRadius.
 */
using UnityEngine;
using System;

[System.Serializable]
public class FSteering
{
	protected float m_Distance = 0;
	protected Vector3 m_Direction = Vector3.zero;
	
	//Arrive
	protected float m_TargetSpeed = 0; 
	protected Vector3 m_TargetVelocity = Vector3.zero;
	
	//General
	protected Vector3 m_CurrentVelocity = Vector3.zero;
	

	
	public FSteering() { }
	
	public FSteeringOutput GetSteeringToArrive(FSteeringInput input, float deltaTime) {
		FSteeringOutput _outputSteering = FSteeringOutput.NoOutput;
		
		m_Direction = input.targetPosition- input.mover.position;
		m_Distance = m_Direction.magnitude;
		
		// Inside the target radius NoOutput is returned: zero linear and a default quaternion.
		if(m_Distance < input.targetRadius) {
			
			return _outputSteering;
		}
		
		if(m_Distance > input.slowRadius) {
			m_TargetSpeed = input.maxSpeed;
		} else {
			// For example, maxSpeed 10, slowRadius 5 and distance 2 give a target speed of 4.
			m_TargetSpeed = (float)input.maxSpeed * m_Distance / (float)input.slowRadius;
		}
		
		m_TargetVelocity = m_Direction;
		m_TargetVelocity /= (float)this.m_Distance;
		
		// Turn output is a Slerp from the target rotation toward facing the move direction, by
		// maxAngularAcceleration times frame time.
		_outputSteering.angular = Quaternion.Slerp(input.targetRotation, Quaternion.LookRotation(m_TargetVelocity, Vector3.up), input.maxAngularAcceleration * Time.deltaTime);
		
		m_TargetVelocity *= m_TargetSpeed;
		_outputSteering.linear = m_TargetVelocity;
		_outputSteering.linear -= input.moverVelocity;
		// Linear is the velocity change needed to reach the target velocity within timeToTarget,
		// capped at maxAcceleration.
		_outputSteering.linear /= input.timeToTarget;
		
		if(_outputSteering.linear.magnitude > input.maxAcceleration) {
			_outputSteering.linear.Normalize();
			_outputSteering.linear *= (float)input.maxAcceleration;
		}
		
		return _outputSteering;
	}
	
}
