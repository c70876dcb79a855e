/*
 * Runs an enemy-only gas aura through AuraEffect. The base class uses AuraEffectCondition to
 * choose entities and ConstructChild to build a SE_DecontaminationGasChild on each one. The range
 * is the only extra state sent over the network.
 */
using UnityEngine;

/// <summary>
/// Can NOT stack. Use SE_DecontaminationGasChild for stacking.
/// </summary>
public class SE_DecontaminationGas : AuraEffect<SE_DecontaminationGasChild>
{
	public SE_DecontaminationGas(GameEntity parent, GameEntity caster, float auraRange)
		: base(parent, caster, auraRange, ConstructChild)
	{
		effectType = StatusEffectType.decontaminationGas;
		stackAmount = 1;
		effectGlobalStacking = false;
		statusEffectIconName = "SEIcon_PoisonousGas";
		range = auraRange;
		statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, false, false, false, true, false, false, false, false, true, false, false, false);
		statusEffectName = "Decontamination Gas"; // Not Translated as Enemy only
		// The range is concatenated with default float formatting, so a range of 2.5 appears in
		// the text as 2.5.
		statusEffectDescription = "Entity is spraying contamination gas, which hurts enemies inside the range of " + auraRange + " units."; // Not Translated as Enemy only
	}

	static SE_DecontaminationGasChild ConstructChild(GameEntity parent, GameEntity caster, float auraRange, StatusEffect parentEffect)
	{
		return new SE_DecontaminationGasChild(parent, caster, auraRange);
	}

	/// <summary>
	/// An entity qualifies only if it is not the host, not a lootHoarder, and not friendly to the
	/// host.
	/// </summary>
	protected override bool AuraEffectCondition(Entity e)
	{
		GameEntity ge = (GameEntity)e;
		// The last test blocks duplicates, so each target carries at most one child from this
		// source, even though several gas sources can each add their own.
		return ge != parentEntity && !ge.IsType(GameEntityType.lootHoarder) && !parentEntity.IsFriendly(ge) && 
			!ge.actualStatics.HasStatusEffectsFrom(StatusEffectType.decontaminationGasChild, parentEntity);
	}

	public override void Serialize(NetPacket p)
	{
		base.Serialize(p);
		// The range is written after the base data; Deserialize reads it back with a single
		// ReadFloat, so the two must change together.
		p.Write(range);
	}

	//deserialize
	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
	{
		float range = p.ReadFloat();
		return new SE_DecontaminationGas(parent, caster, range);
	}
}
