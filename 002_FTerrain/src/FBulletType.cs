/*
 * Bullet kinds come in seven groups of three variants; values follow declaration order, from
 * Ballistic 0 to Nuclear3 20.
 */
using UnityEngine;

public enum FBulletType
{
	Ballistic,
	Ballistic1,
	Ballistic2,
	
	Laser,
	Laser1,
	Laser2,
	
	Explosive,
	Explosive1,
	Explosive2,
	
	Toxic,
	Toxic1,
	Toxic2,
	
	Rocket,
	Rocket2,
	Rocket3,
	
	Homing,
	Homing2,
	Homing3,
	
	Nuclear,
	Nuclear2,
	Nuclear3,
}
