/*
 * One received transform snapshot, starting at the origin with identity rotation.
 */
using UnityEngine;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public class FNetTransformState : FNetViewState 
{
	public Vector3 pos;         // Position Vector
	public Quaternion rot;      // Rotation Quaternion
	
	public FNetTransformState() : base() 
	{
		pos = Vector3.zero;
		rot = Quaternion.identity;
	}
}
