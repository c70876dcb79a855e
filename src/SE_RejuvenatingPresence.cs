/*
 * A healing aura with no expiry. On the server, about every 1.5 seconds it heals each other crew
 * member within 0.7 x units of the host. The heal is tickAmount scaled by the caster's aura
 * multiplier. If the host has the neuroCognRepair tech, each heal on a non-NPC may also strip
 * matching debuff groups. The effect ends when its host dies.
 */
using UnityEngine;
public class SE_RejuvenatingPresence : StatusEffect
{
	float tickAmount;
	float ticksPerSecond;
	float timeSinceLastTick = 0;

	public SE_RejuvenatingPresence(GameEntity parent, GameEntity caster, float tick)
		: base(parent, caster)
	{
		effectType = StatusEffectType.rejuvenatingPresence;
		stackAmount = 1;
		tickAmount = tick;
		duration = 0f;
		// This gives a tick interval of 1 / 0.6666 ≈ 1.50015 s.
		ticksPerSecond = 0.6666f;
		effectGlobalStacking = true;
		statusEffectIconName = "SEIcon_RejuvenatingPresence";
		statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, true, false, false, true, true, false, false, false, false, true, false, false);
		statusEffectName = Language.GetTranslationByOriginal("Rejuvenatin Presence");
		statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Heals nearby allies for {0} every 1.5 seconds."), green + tick.ToString("N0") + white);
        AddStatusEffectGroupsToDescription();
		effectPrefab = parent.isNPC ? MonoSingleton<EffectContainer>.instance.enemyHealDotPrefab : MonoSingleton<EffectContainer>.instance.healDotPrefab;
		AudioHandler.instance.PlaySoundFromGO(parent.gameObject, CombatSound.nanobotInjection);
	}

	public override void Process()
	{
		base.Process();

		if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
			return;

		timeSinceLastTick += Time.deltaTime;
		// The timer is reset to zero, so overshoot from long frames is dropped rather than carried
		// over.
		if (timeSinceLastTick > (1f / ticksPerSecond))
		{
			timeSinceLastTick = 0;
			if (tickAmount > 0)
			{
				float healing = tickAmount;
				// For example, a tick of 100 with an aura multiplier of 0.3 heals 100 × 1.3 = 130.
				healing *= (1.0f + (casterEntity.actualStatics.TotalAuraEffectMultiplier()));

				foreach (GameEntity g in MonoSingleton<LandingPartyHandler>.instance.crew)
				{
					// Only x distance is compared, and the host itself is excluded, so the aura
					// heals allies but never its carrier.
					if (g != parentEntity && Mathf.Abs(g.transform.position.x - parentEntity.transform.position.x) < 0.7f)
					{
						if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
						{
							if (parentEntity != null && parentEntity.techs != null)
							{
								if (parentEntity.techs.neuroCognRepair.achieved)
								{
									if (!g.isNPC)
									{
										// The chance is 1 / (60 × 0.6666) ≈ 0.025 per tick per
										// ally; at about 40 ticks a minute this averages one
										// removal per ally per minute.
										float chance = 1 / (60f * ticksPerSecond);
										if (Random.Range(0f, 1f) < chance)
										{
											g.actualStatics.RemoveStatusEffectGroupMatch(new StatusEffectGroupContainer(false, false, false, true, false, false, true, false, false, false, false, false, false, false, false, false));
										}
									}
								}
							}
						}

						g.OnHeal(casterEntity, healing);
					}
				}

			}
		}

		// A duration of 0 means no expiry; only a nonzero duration ends the effect by time.
		if (duration != 0 && timeSinceStartup > duration)
		{
			toBeRemoved = true;
			return;
		}
		// The death check runs only on the server, because clients return earlier in Process.
		if (parentEntity.dead)
			toBeRemoved = true;
	}
		
	public override void Serialize(NetPacket p)
	{
		base.Serialize(p);
		// The tick amount is written after the base data, matching the single ReadFloat in
		// Deserialize.
		p.Write(tickAmount);
	}

	//deserialize
	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
	{
		float tick = p.ReadFloat();
		return new SE_RejuvenatingPresence(parent, caster, tick);
	}
}
