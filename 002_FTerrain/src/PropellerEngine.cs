using UnityEngine;

/// <summary>
/// Engine that turns a propeller or rotor: besides the thrust of BasicEngine it gives the vehicle
/// the reaction torque of the propeller, against torqueVector (in the engine's frame) and in
/// proportion to the force. Arcade physics switches the torque off with applyTorque.
/// </summary>
public class PropellerEngine : BasicEngine
{
	public bool applyTorque = true;
	public Vector3 torqueVector = Vector3.zero;
	
	public override void PhysicsUpdate()
	{
		base.PhysicsUpdate();
		
		if(applyTorque && actualForce != 0 && torqueVector != Vector3.zero)
		{
			rootRigidbody.AddTorque(-(thisTransform.rotation * torqueVector) * actualForce);
		}
	}
}
