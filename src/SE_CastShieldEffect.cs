/*
 * Gives the parent a timed pool of absorbable damage that AbsorbDamage drains; once a hit exceeds
 * the pool, the overflow is returned and the effect is flagged for removal. While it lasts, if the
 * caster has the sereField tech and the parent is not an NPC, Process heals the parent about once
 * a second on the non-client side. The effect also ends when its duration passes or the parent
 * dies. Serialize writes the absorb cap and then the duration, the order Deserialize reads them
 * back in.
 */
using UnityEngine;

public class SE_CastShieldEffect : StatusEffect
{
	private float damageMaxAbsorbtion;
	private float absorbtionLeft;
	private float timeSinceLastTick;
	
	public SE_CastShieldEffect(GameEntity parent, GameEntity caster, float effectDuration, float dmgAbsorbtion) : base(parent,caster) {
		
        duration = effectDuration;
        timeSinceStartup = 0.0f;

        effectType = StatusEffectType.castShield;   
        stackAmount = 1;

        effectGlobalStacking = true;
        statusEffectIconName = "SEIcon_CastShield";

        statusEffectName = Language.GetTranslationByOriginal("Prolate Shield");
        statusEffectGroup = new StatusEffectGroupContainer(false,false,false,false,false,false,false,true,false,false,false,false,false,false,false,false);

        damageMaxAbsorbtion = dmgAbsorbtion;
		absorbtionLeft = damageMaxAbsorbtion;

        string stamMultiplierStr = green + (damageMaxAbsorbtion).ToString() + white;

        statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Absorbs {0} max of incoming damage. Effect lasts for {1}s."),stamMultiplierStr,effectDuration.ToString());
	
		indicatorPrefab = MonoSingleton<EffectContainer>.instance.protPrefab;
        effectPrefab = MonoSingleton<EffectContainer>.instance.castShieldPrefab;

        AudioHandler.instance.PlaySoundFromGO(parent.gameObject,CombatSound.prolateshieldEngage);
	}

	public override void Activate () {	
        base.Activate();
        // The loop sound is attached only when an effect object exists.
        if (effectObject != null) AudioHandler.instance.AttachSoundToGameObject(CombatSound.prolateshieldLoop,effectObject.gameObject);
	}
	
	public float AbsorbDamage(float damageIn) {
		// Example: with 30 left, a 50 hit returns 20 and ends the shield. With 50 left, a 30 hit
		// leaves 20 and returns 0. A hit equal to what is left drains the pool to 0 without
		// flagging removal.
		if (damageIn > absorbtionLeft) {
			toBeRemoved = true;
			float leftOverDamage = damageIn - absorbtionLeft;
			absorbtionLeft = 0f;
			return leftOverDamage;
		} else {
			absorbtionLeft = absorbtionLeft - damageIn;
		}
		
		return 0.0f;
	}
	
	public override void Process () {
        base.Process();

        if (!toBeRemoved && casterEntity.techs.sereField.achieved && !parentEntity.isNPC) {
            timeSinceLastTick += Time.deltaTime;
            // The timer resets to zero instead of subtracting one second, so leftover time is
            // dropped and ticks come slightly less often than once a second.
            if (timeSinceLastTick > 1f) {
                timeSinceLastTick = 0f;

                // Example: at level 9, log base 200 of 10 is about 0.435; times 10 gives about
                // 4.35, plus 1 gives 5.35, times 10 gives about 53.5 healing.
                float healing = 10f * (1f + Mathf.Log(caster.stats.level + 1, 200f) * (caster.stats.level + 1));
                // Clients still advance the tick timer, but only the non-client side applies the
                // heal.
                if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
                    parentEntity.OnHeal(caster, healing);
                }
            }
        }
		
		if (timeSinceStartup > this.duration) {
			toBeRemoved = true;
			return;
		}
		
		if (parentEntity.dead) {
			toBeRemoved = true;
			return;
		}
	}

	public override void Serialize(NetPacket p) {
		base.Serialize(p);
        p.Write(damageMaxAbsorbtion);
		p.Write(duration);
	}

	public static StatusEffect Deserialize(NetPacket p,GameEntity parent, GameEntity caster) {
		float damageAbsorb = p.ReadFloat();
		float dur;
		dur = p.ReadFloat();
		return new SE_CastShieldEffect(parent,caster,dur,damageAbsorb);
	}	
}
