/*
 * Gives a lasting effect that, once per second and only off-client, rolls a 25% chance to heal an
 * incapacitated entity by 2% of its maximum health. Process never sets toBeRemoved.
 */
using UnityEngine;

public class SE_InstantCPR : StatusEffect
{
	float lastTick;
	public SE_InstantCPR(GameEntity parent, GameEntity caster) : base(parent, caster)
	{
		effectType = StatusEffectType.instantCPR;

		duration = 0.0f; //instant
		timeSinceStartup = 0.0f;

		effectGlobalStacking = false;
		stackAmount = 1;

		statusEffectIconName = "SEIcon_InstantCPR";
		// The description mentions a 25% chance, which the code below rolls every elapsed second.
		statusEffectDescription = Language.GetTranslationByOriginal("Has a 25% chance every second to help a downed character back up with 2% health.");
		statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, true, false, false, true, true, false, false, false, false, false, false, false);
		statusEffectName = Language.GetTranslationByOriginal("Instant CPR");
		// Starting from creation time means the first roll happens just over a second after the
		// effect is made.
		lastTick = Time.time;
	}

	public override void Destroy()
	{
		base.Destroy();
	}

    public override void Process()
    {
       if (toBeRemoved)
        {
            return;
        }

        base.Process();

		if (Time.time - lastTick > 1.0f)
		{
			if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient && parentEntity.incapacitated && Random.value < 0.25f)
			{
				// Example: with 500 maximum health, one successful roll heals 10.
				parentEntity.OnHeal(parentEntity, parentEntity.actualStatics.TotalMaxHealth(false) * 0.02f, false, false, false);
			}

			// Updated on clients as well, so the one-second spacing runs everywhere even though
			// only non-clients roll.
			lastTick = Time.time;
		}
	}

	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
	{
		return new SE_InstantCPR(parent, caster);
	}
}
