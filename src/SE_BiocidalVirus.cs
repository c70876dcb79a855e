/*
 * Applies a 15-second damage-over-time virus that can spread to nearby enemies. On the server,
 * Process advances two timers each frame. Generation 0 and 1 copies infect qualifying enemies in
 * the same room every 4 seconds, and each new copy gets the next generation number, so the chain
 * stops at generation 2. Every copy from one outbreak shares a single afflictedEntities list by
 * reference, so no entity is infected twice. Damage ticks once per second unless the host is
 * mechanical, robot, turret or drone. Clients only run the base Process.
 */
using UnityEngine;
using System.Collections.Generic;
public class SE_BiocidalVirus : StatusEffect
{
	byte generation;
	float spreadInterval = 4;
	float timeSinceLastSpread;
	float timeSinceLastTick;
	List<GameEntity> afflictedEntities;
	float tickAmount;
	bool isAllowedToDamage = true;

	public SE_BiocidalVirus(GameEntity parent, GameEntity caster, byte generation, List<GameEntity> afflictedEntities)
		: base(parent, caster)
	{
		duration = 15f;
		timeSinceStartup = 0f;
		effectType = StatusEffectType.biocidalVirus;
		effectGlobalStacking = false;
		stackAmount = 1;
		statusEffectIconName = "SEIcon_BiocidalViralVector";
		statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, true, false, true, false, false, false, false, false, false, false, true, false);
		statusEffectName = Language.GetTranslationByOriginal("Biocidal Virus");
		// Per-tick damage is the mean of total max and min weapon damage, times 0.25, times fire
		// rate; for example max 100 and min 60 give 80, times 0.25 gives 20, and at fire rate 2
		// this is 40 per tick.
		tickAmount = ((caster.actualStatics.TotalMaxDmg(caster.weapon.actualStats)+caster.actualStatics.TotalMinDmg(caster.weapon.actualStats))/2f)*0.25f* caster.actualStatics.TotalFireRate(caster.weapon.actualStats);
		statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Does {0} damage / s for 15s. Spreads to nearby enemies twice in 4s intervals. Decreases effectiveness of heals by 50%."), green + tickAmount.ToString("N0"));
		AddStatusEffectGroupsToDescription();
		indicatorPrefab = MonoSingleton<EffectContainer>.instance.snarePrefab;

		this.afflictedEntities = afflictedEntities;

		// Only the server seeds the list, and it adds the host so later spreads skip it; clients
		// keep whatever was passed in (null from Deserialize) and never reach the spreading code.
		if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient && this.afflictedEntities == null)
		{
			this.afflictedEntities = new List<GameEntity>();
			this.afflictedEntities.Add(parent);
		}

		// This flag also gates spreading inside Process, so a mechanical, robot, turret or drone
		// host neither takes damage nor passes the virus on.
		isAllowedToDamage = (!parentEntity.IsType(GameEntityType.mechanical) && !parentEntity.IsType(GameEntityType.robot) && !parentEntity.IsType(GameEntityType.turret) && !parentEntity.IsType(GameEntityType.drone));

		this.generation = generation;
	}

	protected override StatusEffect CounterConstructor()
	{
		// Parent and caster are swapped here, while the generation and shared list are kept.
		return new SE_BiocidalVirus(caster, parentEntity, generation, afflictedEntities);
	}

	public override void Process()
	{
		if (toBeRemoved)
		{
			return;
		}

		base.Process();

		if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			return;
		}

		timeSinceLastSpread += Time.deltaTime;
		timeSinceLastTick += Time.deltaTime;

		// With a 4 s interval and a 15 s lifetime, a spreading copy gets at most three spread
		// checks before it expires.
		if (generation < 2)
		{
			if (timeSinceLastSpread > spreadInterval)
			{
				// Resetting to zero drops the frame's overshoot past the interval.
				timeSinceLastSpread = 0;
				parentEntity.currentRoom.ForEachEntity(delegate (Entity ent)
				{
					if (isAllowedToDamage && ent != parentEntity && !ent.dead && !ent.IsFriendlyTowardsPlayer())
					{
						if (ent.ai.state == EntityAI.State.aggro)
						{
							// Only horizontal distance is compared, so an enemy counts as nearby
							// when its x is within 0.8 units, whatever its height.
							if (Mathf.Abs(parentEntity.transform.position.x-ent.transform.position.x)<0.8f)
							{
								if (!((GameEntity)ent).IsType(GameEntityType.mechanical) && !afflictedEntities.Contains((GameEntity)ent) && !MonoSingletonMultiScene<NetworkManager>.instance.isClient)
								{
									((GameEntity)ent).actualStatics.AddNewStatusEffect(new SE_BiocidalVirus((GameEntity)ent, caster, (byte)(generation + 1), afflictedEntities));
									// Adding the entity to the shared list marks it for every copy
									// in this outbreak, not only for this one.
									afflictedEntities.Add((GameEntity)ent);
								}
							}
						}
					}
				});
			}
		}
		// The timer is reset to zero rather than reduced by one second, so a long frame does not
		// produce extra ticks.
		if (timeSinceLastTick >= 1f)
		{
			if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient && isAllowedToDamage)
			{
				parentEntity.OnDamage(caster, null, tickAmount, DamageType.physical, false, true, null);
			}
			timeSinceLastTick = 0f;
		}

		// Expiry is checked after the tick, so a final tick can still land in the frame where the
		// effect ends.
		if (timeSinceStartup > duration)
		{
			toBeRemoved = true;
			return;
		}
	}

	public override StatusEffect SpreadingClone(GameEntity randomEntity, GameEntity caster)
	{
		// Unlike the spread in Process, this clone keeps the same generation instead of
		// incrementing it.
		return new SE_BiocidalVirus(randomEntity, caster, generation, afflictedEntities);
	}

	//deserialize
	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
	{
		// Generation 0 and a null list are placeholders, because the client path never spreads or
		// deals damage.
		return new SE_BiocidalVirus(parent, caster, 0, null);
	}
}
