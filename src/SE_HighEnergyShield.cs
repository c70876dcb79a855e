/*
 * Gives the parent an absorb shield of 100 times the caster's actual stamina, which AbsorbDamage
 * drains while returning any overflow. The first time the pool runs dry with the explosion flag
 * set, the non-client side spawns a blue explosion at the parent's feet, passing maxAbsorb, and
 * the flag clears. Process then refills the pool once a second by 5 times stamina, and the
 * explosion is armed again only when the pool refills past the cap. A disruptorShards debuff on
 * the parent ends the shield. Deserialize reads nothing extra, so a rebuilt copy starts full and
 * armed.
 */
using UnityEngine;

public class SE_HighEnergyShield : StatusEffect
{
	private float absorbAmount;
	private float maxAbsorb;
    private bool explosionAvailable;
    private float timeSinceLastTick;
	
	public SE_HighEnergyShield(GameEntity parent, GameEntity caster) : base(parent,caster) {
        timeSinceStartup = 0.0f;

		// Example: stamina 12 gives 1200 for both the cap and the starting pool.
		maxAbsorb = absorbAmount = caster.actualStatics.ActualStamina() * 100;

		effectType = StatusEffectType.highEnergyShield;
        effectGlobalStacking = true;
		stackAmount = 1;
        statusEffectIconName = "SEIcon_HighEnergyShield";
        statusEffectGroup = new StatusEffectGroupContainer(false,false,false,false,false,false,false,true,false,false,false,false,false,false,false,false);
		
		statusEffectName = Language.GetTranslationByOriginal("High-Energy Absorb Shield");
		
        explosionAvailable = true;
        timeSinceLastTick = 0f;
		
        effectPrefab = MonoSingleton<EffectContainer>.instance.HighEnergyShieldPrefab;
        indicatorPrefab = MonoSingleton<EffectContainer>.instance.protPrefab;
    }

    public float canStillAbsorb {
        get { return absorbAmount; }
    }
	
	public override string description {
		get {
			string absorbAmountStr = green + absorbAmount.ToString() + white;
			// Example: 600 left of a 1200 cap shows as 50%.
			string chargeLevelStr = blue + (100 * absorbAmount / maxAbsorb).ToString("N0") + "%"+white;			
			string absorbtionStr = string.Format(Language.GetTranslationByOriginal("Absorbs {0} damage. Automatically charges when the shield is not attacked. Explodes on depletion if fully charged before."),absorbAmountStr);
			string chargeLvlStr = Language.GetTranslationByOriginal("Charge level");
			string isExplosionAvailStr = Language.GetTranslationByOriginal("Explosion available");
			
			return absorbtionStr+"\n\n"+chargeLvlStr+": "+chargeLevelStr+"\n"+isExplosionAvailStr+": " + (explosionAvailable ? blue + Language.GetTranslationByOriginal("YES") : red + Language.GetTranslationByOriginal("NO"));
		}
	}
	
	public float AbsorbDamage(float damageIn) {
        // A shield already flagged for removal lets all damage through.
        if (toBeRemoved) return damageIn;

		// Example: with 200 left, a 500 hit returns 300; with 500 left, a 200 hit returns 0.
		float leftOverDamage = Mathf.Max(0,-(absorbAmount - damageIn));
		
		absorbAmount -= damageIn;
		if (absorbAmount < 0) {
			absorbAmount = 0f;
			
			if (explosionAvailable)
            {
                if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
                    MonoSingleton<ExplosionHandler>.instance.CreateExplosion(parentEntity, parentEntity.transform.position, ExplosionDamageSpot.feet, ExplosionType.explosionBlue, maxAbsorb, 0.6f, DamageType.physical, 2.0f, 0.075f);

				// The flag clears on clients too, although only the non-client side spawns the
				// explosion.
				explosionAvailable = false;			
			}
		}
		
		return leftOverDamage;
	}
	
	public override void Process () {
		if (toBeRemoved) return;
			
        base.Process();
		
		if (parentEntity.actualStatics.HasDebuffOfType(StatusEffectType.disruptorShards)) {
			toBeRemoved = true;
			return;
		}
		
		timeSinceLastTick += Time.deltaTime;
        if (timeSinceLastTick > 1.0f)
        {
			timeSinceLastTick = 0f;

            // No recharge happens while the explosion is still armed, so a partly drained shield
            // stays drained until it is emptied.
            if (!explosionAvailable)
            {
                float rechargeAmount = caster.actualStatics.ActualStamina() * 5;
                absorbAmount += rechargeAmount;
                // Example: cap 1200 and stamina 12 add 60 per tick. After 20 ticks an empty pool
                // is exactly 1200, which is not above the cap, so the flag is set on the 21st
                // tick.
                if (absorbAmount > maxAbsorb)
                {
                    absorbAmount = maxAbsorb;
                    explosionAvailable = true;
                }
            }
        }
	}

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        return new SE_HighEnergyShield(parent, caster);
    }

}
