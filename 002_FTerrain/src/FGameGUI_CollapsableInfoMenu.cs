/*
 * Expands or collapses a GUI panel by playing tween components, and flips the button sprite to
 * match. Toggle inverts currentStatus and calls Expand or Collapse. Before expanding, the sync
 * options copy the control's current position or height into the end value of the matching
 * collapse tweens, so collapsing brings the control back to where it stood.
 */
using UnityEngine;


public class FGameGUI_CollapsableInfoMenu : MonoBehaviour 
{

	public dfControl control;

	public dfTweenComponentBase[] expandAnimations;
	public dfTweenComponentBase[] collapseAnimations;

	public bool currentStatus;

	public dfSprite collapseButtonSprite;
	public dfSpriteFlip collapseButtonFlip_open;
	public dfSpriteFlip collapseButtonFlip_close;

	public bool syncStartPosAtStart = false;
	public bool syncStartHeightAtStart = false;

	public void Toggle()
	{
		currentStatus = !currentStatus;

		if(currentStatus) Expand();
		else Collapse();
	}

	public void Expand()
	{
		if(syncStartPosAtStart)
		{
			for(int i = 0; i < collapseAnimations.Length; i++)
			{
				// Tweens of other types fail the cast and are skipped.
				dfTweenVector3 tPos1 = collapseAnimations[i] as dfTweenVector3;
				
				if(tPos1 != null)
				{
					tPos1.EndValue = control.RelativePosition;
				}
			}
		}
		
		if(syncStartHeightAtStart)
		{
			for(int i = 0; i < collapseAnimations.Length; i++)
			{
				dfTweenFloat tPos1 = collapseAnimations[i] as dfTweenFloat;
				
				if(tPos1 != null)
				{
					tPos1.EndValue = control.Height;
				}
			}
		}
	

		if(expandAnimations != null)
		{
			for(int i = 0; i < expandAnimations.Length; i++)
			{
				
				expandAnimations[i].Play();
			}
		}

		if(collapseButtonSprite != null)
		{
			collapseButtonSprite.Flip = collapseButtonFlip_close;
		}
	}

	public void Collapse()
	{
		if(collapseAnimations != null)
		{
			for(int i = 0; i < collapseAnimations.Length; i++)
			{
				collapseAnimations[i].Play();
			}
		}

		if(collapseButtonSprite != null)
		{
			collapseButtonSprite.Flip = collapseButtonFlip_open;
		}
	}
}
