/*
 * Physical damage over time that lasts while its caster lives and stays attached to the host,
 * instead of running on a timer. A looping gnawing sound starts in the constructor and is stopped
 * and released in Destroy. The effect stacks globally with a stack amount of five, and only the
 * server applies damage.
 */
using FMOD.Studio;
using UnityEngine;

public class SE_Parasite : SE_HealthOverTime
{
    private EventInstance gnawingLoop;
    public SE_Parasite(GameEntity parent, GameEntity caster, float tick) : base(parent, caster, tick, 0f, 1f, DamageType.physical)
	{
		stackAmount = 5;
		effectGlobalStacking=true;
		statusEffectIconName = "SEIcon_Parasites";
		effectType = StatusEffectType.parasite;
		statusEffectGroup= new StatusEffectGroupContainer( false, false, false, false, true, false, true, false, false, false, false, false, false, false, true, false );
		statusEffectName = Language.GetTranslationByOriginal("Parasites");
        statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Does {0} physical damage per second while reducing healing efficiency by 50%"), red + tick.ToString("N0") + white);
		AddStatusEffectGroupsToDescription();
		indicatorPrefab = EffectContainer.instance.bleedPrefab;
        // Because the sound starts at construction, an instance rebuilt by Deserialize plays it as
        // well.
        gnawingLoop = AudioHandler.instance.AttachSoundToGameObject(CombatSound.gnawer_gnaw_loop, parent.gameObject, -1f);
        gnawingLoop.start();
    }

    public override void Destroy()
    {
        base.Destroy();

        gnawingLoop.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        gnawingLoop.release();
    }

    public override void Process()
	{
		if (toBeRemoved)
		{
			return;
		}
		bkb += Time.deltaTime;
		// bkb gathers frame time. Once it exceeds one tick interval it resets to zero, dropping
		// any overshoot, and a single tick of damage is dealt.
		if (bkb > 1f / ticksPerSecond)
		{
			bkb = 0.0f;
			if (!NetworkManager.instance.isClient && !parentEntity.dead)
			{
				parentEntity.OnDamage(casterEntity, null, tickAmount, damageType, false, true, null);
			}
		}

		// There is no duration check: the parasite drops off only when its caster dies or leaves
		// the host's attached entities.
		if (caster.dead || !parentEntity.attachedEntities.Contains(caster))
		{
			toBeRemoved = true;
		}
	}

	public override void Serialize(NetPacket p)
	{
		base.Serialize(p);
		p.Write(tickAmount);
		p.Write(duration);
	}

	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
	{
		float tick = p.ReadFloat();
		
		return new SE_Parasite(parent, caster, tick);
    }
}
