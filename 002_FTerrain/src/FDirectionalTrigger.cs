/*
 * Trigger that works out which face of a box around it an object enters or leaves from, using the
 * dominant axis of the direction from its centre. It passes the event to the base trigger only
 * when that side is allowed, and an empty side list allows every side.
 */
using UnityEngine;
using System.Collections.Generic;

public class FDirectionalTrigger : FTrigger {

	public enum TriggerSide
	{
		Any,
		Left,
		Right,
		Top,
		Bottom,
		Front,
		Back
	}
	
	public List<TriggerSide> enterSides = new List<TriggerSide>();
	public List<TriggerSide> exitSides = new List<TriggerSide>();
	
	public TriggerSide Point2Side(Vector3 worldPoint)
	{
		Vector3 a = worldPoint - transform.position;
		a.Normalize();
		if(a.magnitude > 0)
		{
			float x = Mathf.Abs(a.x);
			float y = Mathf.Abs(a.y);
			float z = Mathf.Abs(a.z);
			
			// Ties go to the first axis checked: for a direction of (1,1,0), x equals the maximum,
			// so the result is Right.
			float v = Mathf.Max(x, Mathf.Max(y, z));
			
			float sign = 0;
			
			if(v==x)
			{
				sign = Mathf.Sign(a.x);
				if(sign>= 0)
				{
					return TriggerSide.Right;
				}
				else
				{
					return TriggerSide.Left;
				}
			}
			if(v == y)
			{
				sign = Mathf.Sign(a.y);
				if(sign >= 0)
				{
					return TriggerSide.Top;
				}
				else
				{
					return TriggerSide.Bottom;
				}
			}
			
			if(v==z)
			{
				sign = Mathf.Sign(a.z);
				if(sign >= 0)
				{
					return TriggerSide.Front;
				}
				else
				{
					return TriggerSide.Back;
				}
			}
		}
		
		// Reached only when the object sits exactly at this position, where the normalized vector
		// is zero. Any then passes both side checks.
		return TriggerSide.Any;
	}
	
	public override void Triggered (GameObject obj)
	{
		TriggerSide ts = Point2Side(obj.transform.position);
		if(ts == TriggerSide.Any || (enterSides.Count == 0) || enterSides.Contains(TriggerSide.Any) ||enterSides.Contains(ts) )
		{
			base.Triggered (obj);
		}
	}
	
	public override void TriggeredExit (GameObject obj)
	{
		
		
		
		TriggerSide ts = Point2Side(obj.transform.position);
		if(ts == TriggerSide.Any || (exitSides.Count == 0) || exitSides.Contains(TriggerSide.Any) ||exitSides.Contains(ts) )
		{
			base.TriggeredExit (obj);
		}
	}
}
