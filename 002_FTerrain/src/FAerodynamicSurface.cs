using System;
using UnityEngine;

/// <summary>
/// One lifting surface of an FAerodynamicVehiclePart, at the part's position: its area (size), its
/// normal in the part's frame and the axis that normal lies on. Each physics step it makes lift
/// from the angle of attack (the part's GetCL, from the airfoil data if any) and drag along its
/// axis (the part's drag coefficients, positive for motion toward right/up/front) plus the induced
/// drag of the lift, and applies them to the rigidbody at the part.
/// </summary>
[Serializable]
public class FAerodynamicSurface
{
	public enum Orientation
	{
		XAxis,
		YAxis,
		ZAxis
	}
	
	public Vector3 normal = Vector3.up;
	public Orientation surfaceNormal = Orientation.YAxis;
	public float size = 1f;
	public bool noLift;
	public float liftMultiplier = 1f;
	public FAirfoilData airfoilData;
	
	private FAerodynamicVehiclePart part;
	
	/// <summary>
	/// The axis follows the strictly largest component of the normal; a tied normal keeps the set
	/// axis.
	/// </summary>
	public void Setup(FAerodynamicVehiclePart p)
	{
		part = p;
		
		if(normal == Vector3.zero)
		{
			normal = AxisVector(surfaceNormal);
		}
		normal.Normalize();
		
		Vector3 a = new Vector3(Mathf.Abs(normal.x), Mathf.Abs(normal.y), Mathf.Abs(normal.z));
		if(a.x > a.y && a.x > a.z)
		{
			surfaceNormal = Orientation.XAxis;
		}
		else if(a.y > a.x && a.y > a.z)
		{
			surfaceNormal = Orientation.YAxis;
		}
		else if(a.z > a.x && a.z > a.y)
		{
			surfaceNormal = Orientation.ZAxis;
		}
	}
	
	static Vector3 AxisVector(Orientation o)
	{
		switch(o)
		{
		case Orientation.XAxis: return Vector3.right;
		case Orientation.ZAxis: return Vector3.forward;
		default: return Vector3.up;
		}
	}
	
	/// <summary>
	/// wind is the air's own velocity; rotation is the part's world rotation.
	/// </summary>
	public void ApplyForces(Rigidbody rb, Vector3 wind, FAtmosphericData atmosphericData, Quaternion rotation, ref Vector3 forceSum, ref Vector3 torqueSum)
	{
		if(part == null || rb == null)
		{
			return;
		}
		
		Vector3 point = rb.position + rb.rotation * part.localRigidPosition;
		Vector3 airVel = rb.GetPointVelocity(point) - wind;
		float speed = airVel.magnitude;
		
		if(speed < 0.001f)
		{
			return;
		}
		
		Vector3 dir = airVel / speed;
		Vector3 n = rotation * normal;
		float dotN = Vector3.Dot(dir, n);
		
		// Angle between the motion and the surface plane, positive when the air meets the surface
		// from the side the normal points away from (nose up for an upward normal).
		float aoa = Mathf.Asin(Mathf.Clamp(-dotN, -1f, 1f)) * Mathf.Rad2Deg;
		float area = size * part.sizeMultiplier;
		float q = 0.5f * atmosphericData.rho * speed * speed;
		
		Vector3 force = Vector3.zero;
		float cL = 0f;
		
		if(!noLift)
		{
			cL = part.GetCL(aoa, airfoilData, surfaceNormal) * liftMultiplier;
			
			Vector3 liftDir = n - dotN * dir;
			if(liftDir.sqrMagnitude > 1e-8f)
			{
				float lift = q * area * cL;
				force += liftDir.normalized * lift;
				
				switch(surfaceNormal)
				{
				case Orientation.XAxis: part.generatedLift_x += lift; break;
				case Orientation.YAxis: part.generatedLift_y += lift; break;
				case Orientation.ZAxis: part.generatedLift_z += lift; break;
				}
			}
		}
		
		if(!part.dragDisabled)
		{
			Vector3 axis = rotation * AxisVector(surfaceNormal);
			float vAxis = Vector3.Dot(airVel, axis);
			Vector3 coeffs = (vAxis >= 0f || part.positiveDragsOnly) ? part.positiveDragCoeff : part.negativeDragCoeff;
			float cd = 0f;
			float inducedCoeff = 0f;
			
			switch(surfaceNormal)
			{
			case Orientation.XAxis: cd = coeffs.x; inducedCoeff = part.liftInducedDragCoeff_Vertical; break;
			case Orientation.YAxis: cd = coeffs.y; inducedCoeff = part.liftInducedDragCoeff; break;
			case Orientation.ZAxis: cd = coeffs.z; inducedCoeff = part.liftInducedDragCoeff_Front; break;
			}
			
			float formDrag = 0.5f * atmosphericData.rho * vAxis * vAxis * cd * area * part.dragMultiplier;
			force -= axis * Mathf.Sign(vAxis) * formDrag;
			
			float inducedDrag = q * area * cL * cL * inducedCoeff * part.dragMultiplier;
			force -= dir * inducedDrag;
		}
		
		if(float.IsNaN(force.x) || float.IsNaN(force.y) || float.IsNaN(force.z) || force == Vector3.zero)
		{
			return;
		}
		
		rb.AddForceAtPosition(force, point);
		
		forceSum += force;
		torqueSum += Vector3.Cross(point - rb.worldCenterOfMass, force);
	}
}
