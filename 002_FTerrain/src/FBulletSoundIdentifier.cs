/*
 * Component that holds a reference to an FBullet.
 */
using UnityEngine;

public class FBulletSoundIdentifier : MonoBehaviour
{
	public FBullet bullet;
}
