/*
 * Holds the crowd groups assigned to it; the shown code adds no behaviour.
 */
using UnityEngine;


public class FAnimatedCrowdController : MonoBehaviour
{
	public FAnimatedCrowdGroup[] crowdGroups;
}
