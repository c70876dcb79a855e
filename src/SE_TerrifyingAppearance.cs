/*
 * Gives an entity a lasting aura that, about once per second and only off-client, may frighten
 * nearby hostile ground enemies by giving each a five-second fear effect. Process never sets
 * toBeRemoved.
 */
using UnityEngine;

public class SE_TerrifyingAppearance : StatusEffect
{
	float lastTick;

	public SE_TerrifyingAppearance(GameEntity parent, GameEntity caster) : base(parent, caster)
	{
		effectType = StatusEffectType.terrifyingAppearance;
		duration = 0.0f; //instant
		timeSinceStartup = 0.0f;
		effectGlobalStacking = false;
		stackAmount = 1;

		statusEffectIconName = "SEIcon_TerrifyingAppearance";
		statusEffectDescription = Language.GetTranslationByOriginal("Has an 2% chance of fearing nearby enemies every second.");
		statusEffectGroup = new StatusEffectGroupContainer(false, false, false, true, false, false, false, true, false, false, false, false, false, false, false, false);
		statusEffectName = Language.GetTranslationByOriginal("Terrifying Appearance");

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
			if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
			{
				//Has a 2% chance to cause Fear to enemies within a 1.2f radius
				parentEntity.currentRoom.ForEachEntity(x =>
				{
					// Friendly entities, critters, bosses, airborne entities and mechanical
					// entities are never frightened.
					if (!x.IsFriendly(parentEntity) && !x.isCritter && !((GameEntity)x).IsType(GameEntityType.boss) && !x.inAir && !((GameEntity)x).IsType(GameEntityType.mechanical))
					{
						// Random.Range with int bounds returns 0 to 99, so only 0 and 1 pass, a 2%
						// chance per eligible enemy. Distance is checked on x only.
						if (Mathf.Abs(x.transform.position.x - parentEntity.transform.position.x) < 1.2f && Random.Range(0, 100) < 2)
						{
							((GameEntity)x).actualStatics.AddNewStatusEffect(new SE_Fear((GameEntity)x, parentEntity, 5.0f));
						}
					}
				}, true, true);
			}
			// Reset on clients as well, keeping the one-second spacing on every peer.
			lastTick = Time.time;
		}

	}

	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
	{
		return new SE_TerrifyingAppearance(parent, caster);
	}
}
