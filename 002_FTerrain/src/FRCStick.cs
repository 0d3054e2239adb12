/*
 * Turns stick input into local rotations of two transforms, mapping input -1..1 across each
 * rotation range.
 */
using UnityEngine;

public class FRCStick : FJoystickGraphics
{

	public Transform xTransform;
	public Vector2 xRotRange;
	private float xRange;
	public float xMultiplier = 1f;

	public Transform yTransform;
	public Vector2 yRotRange;
	private float yRange;
	public float yMultiplier = 1f;
	
	private float halfRotRangeX;
	private float halfRotRangeY;
	
	private Vector3 tmpRotX;
	private Vector3 tmpRotY;
	private Quaternion tmpRot;
	public void Awake()
	{
		// The +360 terms cancel, so the range is max minus min; Awake must run before CUpdate, or
		// the half ranges stay zero.
		xRange = xRotRange.y+360 - (xRotRange.x+360);
		yRange = yRotRange.y+360 - (yRotRange.x+360);
		halfRotRangeX = xRange/2f;
		halfRotRangeY = yRange/2f;
	}
	
	public override void CUpdate (float x, float y)
	{
		base.CUpdate (x, y);

		if(yTransform!=null)
		{
			tmpRotY = Vector3.zero;
			// Input -1 gives the range minimum, 0 its middle and 1 its maximum; with yRotRange
			// (-20, 20) and y 0.5, the angle is -20+20+10 = 10.
			tmpRotY.x = yRotRange.x + halfRotRangeY + halfRotRangeY * (y * yMultiplier); 
			yTransform.localRotation = Quaternion.Euler(tmpRotY);
		}
		if(xTransform!=null)
		{
			tmpRotX = Vector3.zero;
			tmpRotX.y = xRotRange.x + halfRotRangeX + halfRotRangeX * (x * xMultiplier);
			xTransform.localRotation = Quaternion.Euler(tmpRotX);
		}
	}
}
