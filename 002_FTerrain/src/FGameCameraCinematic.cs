/*
 * Positions a third-person camera in LateUpdate, damping yaw, height and position toward a point
 * behind the target, and can also turn the camera to face the target.
 */
using UnityEngine;

public class FGameCameraCinematic : FGameCamera
{
	public bool lookAt;
	public bool follow;
	public float heightDamping = 2;
	public float rotationDamping  = 3;
	public float positionDamping = 4;
	
	float	wantedRotationAngle;
	float	wantedHeight;
	float	currentRotationAngle;
	float	currentHeight;
	Quaternion	currentRotation;
	Vector3 wantedPosition;

	public void LateUpdate( )
	{
		if (actualTarget != null && actualTarget.type == FCameraType.Follow)
		{
			SimpleFollow( );
		}
		if (lookAt == true && hasTarget == true)
		{
			transform.LookAt(actualTarget.targetTransform);
		}		
	}

	public void SimpleFollow( )
	{
		if (hasTarget == false)
		{
			return;
		}
		
		if (lookingBack)
		{
			// Yaw is offset by 180 degrees while looking back.
			wantedRotationAngle = actualTarget.targetTransform.eulerAngles.y - 180;
		}
		else
		{
			wantedRotationAngle = actualTarget.targetTransform.eulerAngles.y;
		}
		
		wantedHeight = actualTarget.targetTransform.position.y + actualTarget.height;

		currentRotationAngle = thisTransform.eulerAngles.y;
		currentHeight = thisTransform.position.y;

		currentRotationAngle = Mathf.LerpAngle( currentRotationAngle, wantedRotationAngle, rotationDamping * Time.deltaTime);
		currentHeight = Mathf.Lerp( currentHeight, wantedHeight, heightDamping * Time.deltaTime);

		currentRotation = Quaternion.Euler (0, currentRotationAngle, 0);

		wantedPosition = actualTarget.targetTransform.position;
		// The follow distance is scaled by lookBackMultiplier, which is -1 while looking back.
		wantedPosition -= currentRotation * Vector3.forward * (actualTarget.distance * lookBackMultiplier);
		
		// The damped height replaces the target's own height.
		wantedPosition.y = currentHeight;

		thisTransform.position = Vector3.Slerp(thisTransform.position, wantedPosition, Time.deltaTime * positionDamping);
	}

	public override void SetTarget( FCameraTargetInfo tgt )
	{
		base.SetTarget( tgt );

		// Fixed targets get wantedPosition computed once, using currentRotation left from the last
		// follow step; LateUpdate follows only Follow-type targets.
		if (tgt.type == FCameraType.Fixed)
		{
			wantedPosition = actualTarget.targetTransform.position;
			
			if (lookAt == true)
			{
				thisTransform.LookAt(actualTarget.targetTransform);
			}
			
			wantedPosition -= currentRotation * Vector3.forward *( actualTarget.distance * lookBackMultiplier);
		}
	}
}
