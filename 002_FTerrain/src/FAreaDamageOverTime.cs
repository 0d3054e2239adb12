/*
 * A fire explosion that detonates again every damageRate seconds while base Internal_Detonate
 * succeeds, with lifeSpan 8. Damage is divided by damageRate, so 10 damage at rate 2 deals 5 every
 * 2 seconds.
 */
using UnityEngine;

public class FAreaDamageOverTime : FExplosion {

	public float damageRate = 1;
	
	
	protected override void DamagerReset () {
		base.DamagerReset();
		
		this.damage.type = FDamageType.Fire;
		
		lifeSpan = 8;
		
		upwardsModifier = 0;
	}
	
	protected override void FinishSetup () {
		base.FinishSetup();
		
		originalDamage.damage /= damageRate;
	}
	
	protected override bool Internal_Detonate () {
		
		if (base.Internal_Detonate()) {
			Invoke("Detonate", damageRate);
			return true;
		}
		
		return false;
	}
	
	protected override void DamagerDestroy () {
		CancelInvoke("Detonate");
		
		base.DamagerDestroy();
	}

}
