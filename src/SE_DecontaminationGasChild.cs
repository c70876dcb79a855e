/*
 * Damages an entity once per second while it is inside a gas aura, scaling the damage with the
 * caster's level. Damage is applied only off-client, while every peer advances the tick timer.
 */
using UnityEngine;

public class SE_DecontaminationGasChild : AuraEffectChild
{
	float damagePerTick;
	float tickPeriod;
	float nextTick;

	public SE_DecontaminationGasChild(GameEntity parent, GameEntity caster, float auraRange) : base(parent, caster, auraRange)
	{
		effectType = StatusEffectType.decontaminationGasChild;
		effectGlobalStacking = false;
		stackAmount = 1;

		statusEffectIconName = "SEIcon_PoisonousGas";
		statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, true, false, true, false, false, false, false, false, false, false, true, false);
		statusEffectName = "Decontamination Gas";

		// Example: a level 4 caster gives 13.5 × 4 = 54 damage per tick.
		damagePerTick = 13.5f * caster.stats.level;
		tickPeriod = 1.0f;
		statusEffectDescription = "Entity is inside a decontamination gas cloud. Does [56C25B]" + damagePerTick.ToString("N0") + "[FFFFFF] damage per second.";
		AddStatusEffectGroupsToDescription();
	}

    public override void Process()
    {
        base.Process();

		float currentTime = Time.time;

        // nextTick starts at 0, so the first Process after creation deals damage at once.
        if (currentTime > nextTick)
        {
            if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
            {
				parentEntity.OnDamage(casterEntity, null, damagePerTick, DamageType.physical, false, true);
			}
			nextTick = currentTime + tickPeriod;
        }
    }

	public override void Serialize(NetPacket p)
	{
		base.Serialize(p);
		// Only range is sent; the receiver recomputes the damage from its own view of the caster's
		// level.
		p.Write(range);
	}

	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
	{
		float range = p.ReadFloat();

		return new SE_DecontaminationGasChild(parent, caster, range);
	}
}
