/*
 * Stores the latest x and y stick values passed to CUpdate, for subclasses to draw.
 */
using UnityEngine;

public class FJoystickGraphics : MonoBehaviour 
{
	public float xInput;
	public float yInput;

	public virtual void CUpdate(float x,float y)
	{
		xInput=x;
		yInput=y;
	}
}
