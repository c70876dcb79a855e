/*
 * Aura placed on an entity that makes nearby hostile drones attack it. The base aura uses
 * AuraEffectCondition to pick drones and ConstructChild to give each one an
 * SE_DroneTargetOverrideEffectChild with the same range. The aura ends when its holder or its
 * caster dies. Its range is written after the base data and read back in the same order.
 */
using UnityEngine;

public class SE_DroneTargetOverrideEffect : AuraEffect<SE_DroneTargetOverrideEffectChild>
{
	public SE_DroneTargetOverrideEffect(GameEntity parent, GameEntity caster, float auraRange) : base(parent, caster, auraRange, new AuraEffect<SE_DroneTargetOverrideEffectChild>.AuraChildConstructor<SE_DroneTargetOverrideEffectChild>(SE_DroneTargetOverrideEffect.ConstructChild))
	{
		this.effectType = StatusEffectType.droneTargetOverride;
		this.stackAmount = 1;
		this.effectGlobalStacking = false;
		this.statusEffectIconName = "SEIcon_DroneTargetFrequency";
		this.range = auraRange;
		this.statusEffectGroup = new StatusEffectGroupContainer(false, false, true, false, false, false, true, false, false, false, false, false, true, false, false, false);
		this.statusEffectName = Language.GetTranslationByOriginal("Drone Target");
		this.statusEffectDescription = Language.GetTranslationByOriginal("Every nearby drone will attack this character.");
		base.AddStatusEffectGroupsToDescription();
	}

	/// <summary>
	/// parentEffect is not used; the child only needs the two entities and the range.
	/// </summary>
	private static SE_DroneTargetOverrideEffectChild ConstructChild(GameEntity parent, GameEntity caster, float auraRange, StatusEffect parentEffect)
	{
		return new SE_DroneTargetOverrideEffectChild(parent, caster, auraRange);
	}

	protected override bool AuraEffectCondition(Entity e)
	{
		GameEntity gameEntity = (GameEntity)e;
		// A drone qualifies only if it is not friendly to the aura holder and carries neither this
		// aura nor a child override, so a drone that is already redirected is skipped.
		return gameEntity.IsType(GameEntityType.drone) && !gameEntity.actualStatics.HasDebuffOfType(this.effectType) && !gameEntity.actualStatics.HasDebuffOfType(StatusEffectType.droneTargetOverrideChild) && !this.parentEntity.IsFriendly(gameEntity);
	}

	public override void Process()
	{
		if (this.toBeRemoved)
		{
			return;
		}
		base.Process();
		if (this.parentEntity.dead || this.casterEntity.dead)
		{
			this.toBeRemoved = true;
		}
	}

	public override void Activate()
	{
		base.Activate();
		// Refreshes the holder's own threat target as soon as the aura starts.
		this.parentEntity.threat.UpdateThreatEntity();
	}

	public override void Serialize(NetPacket p)
	{
		base.Serialize(p);
		p.Write(this.range);
	}

	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
	{
		float range = p.ReadFloat();
		return new SE_DroneTargetOverrideEffect(parent, caster, range);
	}
}
