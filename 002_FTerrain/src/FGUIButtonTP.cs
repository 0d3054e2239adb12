/*
 * A button that also plays a press animation: each Communicate shows frame 1 for animTime seconds,
 * then returns to frame 0.
 */
using UnityEngine;
using System.Collections;

public class FGUIButtonTP : FGUIButton
{
	public TPSpriteAnimationEx anim;

	public float animTime = 0.3f;

	private bool animLock;

	public override void Awake()
	{
		base.Awake();

		anim = gameObject.GetComponent<TPSpriteAnimationEx>();

		// Presses are never allowed faster than the animation runs; e.g. pressRate 0.2 with
		// animTime 0.3 becomes 0.3.
		if(pressRate < animTime)
		{
			pressRate = animTime;
		}
	}

	public override void Start()
	{
		base.Start();
		

	}

	public override void FingerEnd()
	{
		base.FingerEnd();
	}

	public override void Communicate()
	{
		base.Communicate();


		if(anim != null)
		{
			StartCoroutine(Animate());
		}
	}

	public IEnumerator Animate()
	{
		if(animLock)
		{
			yield return null;
		}
		animLock = true;

		anim.GoToAndStop(1);

		yield return StartCoroutine(FTools.FWaitForSeconds(animTime));

		anim.GoToAndStop(0);

		animLock = false;
	}

	public void ResetAnim()
	{
		anim.GoToAndStop(0);
	}
}
