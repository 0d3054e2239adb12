/*
 * Plays a named clip on the assigned Animation at a given speed, and does nothing if none is
 * assigned.
 */
using UnityEngine;

public class FAnimation : MonoBehaviour
{

	public Animation animation;

	public void PlayAnimation(string nm,float wSpeed=1)
	{
		if (animation != null) {
			
				animation[nm].speed=wSpeed;
				animation.Play(nm);
				
		}

	}
}
