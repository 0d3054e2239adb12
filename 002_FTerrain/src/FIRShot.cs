/*
 * A bullet whose damage type is set to IR on every reset.
 */
using UnityEngine;

[ System.Serializable ]
public class FIRShot : FBullet {

	public int irChannel = 0;

	
	protected override void DamagerReset () {
		base.DamagerReset();
		this.damage.type = FDamageType.IR;
	}
	
}
