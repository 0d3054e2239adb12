using UnityEngine;

/// <summary>
/// Base of the vehicle parts that make their own forces. VehicleController gathers them, calls
/// Setup, and each physics step PhysicsUpdate with the wind, the atmosphere at the vehicle and the
/// sums of force and torque the parts add to.
/// </summary>
public class FVehiclePhysicsObject : MonoBehaviour
{
	public VehicleController controller;
	
	public virtual void Setup(VehicleController cnt)
	{
		controller = cnt;
	}
	
	protected virtual void OnDestroy()
	{
	}
	
	/// <summary>
	/// Disabled parts make no force.
	/// </summary>
	public virtual void PhysicsUpdate(Vector3 wind, FAtmosphericData atmosphericData, ref Vector3 forceSum, ref Vector3 torqueSum)
	{
		if(controller == null || !enabled)
		{
			return;
		}
		
		ApplyForces(wind, atmosphericData, ref forceSum, ref torqueSum);
	}
	
	protected virtual void ApplyForces(Vector3 drag, FAtmosphericData atmosphericData, ref Vector3 forceSum, ref Vector3 torqueSum)
	{
	}
}
