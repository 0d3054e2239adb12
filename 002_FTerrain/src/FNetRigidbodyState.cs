/*
 * One received rigidbody snapshot in the FNetView state buffer; parts not synchronized stay at
 * zero or identity.
 */
using UnityEngine;
using System.Runtime.InteropServices;


[StructLayout(LayoutKind.Sequential, Pack = 1)]
public class FNetRigidbodyState : FNetViewState 
{
	public Vector3 pos;         // Position Vector
	public Vector3 vel;         // Velocity vector
	public Vector3 angvel;      // AngularVelocity vector
	public Quaternion rot;      // Rotation Quaternion
	
	public FNetRigidbodyState() : base() 
	{
		pos = Vector3.zero;
		vel = Vector3.zero;
		rot = Quaternion.identity;
		angvel = Vector3.zero;
	}
}
