/*
 * Base planner: SetDestination always returns true and leaves the steering input unchanged.
 */
using UnityEngine;

public class FPathPlannerBase : MonoBehaviour{
	
	public FPathPlannerBase() {
		
	}
	
	public virtual bool SetDestination (ref FSteeringInput steering, Vector3 position, float radius = 0)
	{		
		return true;
	}
	
}
