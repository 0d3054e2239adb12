/*
 * An explosion variant that grabs the bodies within range 1, switches off their gravity and pulls
 * them toward itself while it drifts for its 10 s life. Gravity is restored on destroy.
 */
using UnityEngine;

public class FFloatingBubble : FExplosion {
	
	#region Properties
	
	public float springForce = 2.0f;
	public float breakForce = 50.0f;
	public float floatingSpeed = 4.0f;
	
	protected Vector3 floatDir = Vector3.up;
	
	#endregion
	
	#region Initialization
	
	protected override void DamagerReset ()
	{
		base.DamagerReset();
		
		damage.type = FDamageType.Generic;
		
		power = 0.0f;
		range = 1.0f;
		
		lifeSpan = 10.0f;
		
		processBodiesOnce = true;
	}
	
	#endregion
	
	protected override void DamagerStart ()
	{
		base.DamagerStart();
		
		// A random direction with y forced non-negative, so the bubble never drifts downward.
		floatDir = Random.insideUnitSphere;
		floatDir.y = Mathf.Abs(floatDir.y);
		floatDir.Normalize();
	}
	
	#region Destruction
	protected override bool Internal_Detonate()
	{
		if(base.Internal_Detonate())
		{
			if(processBodiesOnce)
			{
				for(int i=0; i < hittedBodyCount; i++)
				{
					hitBodies[i].useGravity = false;
				}
			}
			return true;
		}
		
		return false;
	}
	
	protected override void DamagerDestroy ()
	{
		if(processBodiesOnce)
		{
			for(int i=0; i < hittedBodyCount; i++)
			{
				hitBodies[i].useGravity = true;
			}
		}
		
		base.DamagerDestroy();
	}
	#endregion
	
	protected override void DamagerUpdate ()
	{
		base.DamagerUpdate();
		
		_transform.position += Time.deltaTime * floatingSpeed * floatDir;
		
		Vector3 floatingPosition = _transform.position;
		
		if(hittedBodyCount > 0)
		{
			for(int i = 0; i < hittedBodyCount; i++)
			{
				// Spring 2 with a 10-unit gap gives force 20, which is applied. A 30-unit gap
				// gives 60, which exceeds breakForce and is skipped for this frame only.
				Vector3 force = springForce * (floatingPosition - hitBodies[i].position - hitPoint[i]);
				
				float length = force.magnitude;
				if(length <= breakForce)
				{
					hitBodies[i].AddForceAtPosition(force, hitPoint[i]);
				}
				else
				{
					continue;
				}
			}
		}
	}
}
