/*
 * Jams a hostile target's ranged weapon for a time that grows with quality. GetJammerStats sets
 * the duration and cooldown from item level and quality. CanBeUsedOn refuses targets whose current
 * jam still has enough time left. Use scales the duration by the target's diminishing-returns
 * factor for weapon jams.
 */
using UnityEngine;

public class WeaponJammer : ToolUsageHandler
{
	private float effectDuration;

	public WeaponJammer(InventoryToolItem tool, GameEntity parent) :
		base(parent)
	{
		usageType = ToolUsage.weapon_malfunction;
		hasTarget = true;
		range = 2.0f;
		cooldownTime = 25f;
		executionTime = 2f;
		useInCombatOnly = true;
		skillBarIconSprite = "Weapon Jammer";
		parentTool = tool;
		GetJammerStats();
	}

	public override bool CanBeUsedOn(GameEntity user, GameEntity target)
	{
		if (!(user.threat.IsStillAggroing(target) || user.IsWithinAggroRange(target)))
			return false;
		// Recasting is blocked while the first active jam still has at least 1.1 × executionPeriod
		// left.
		if (target.actualStatics.HasDebuffOfType(StatusEffectType.weaponJam) && target.actualStatics.typeSortedStatusEffects[(int)StatusEffectType.weaponJam][0].timeLeft >= 1.1f * executionPeriod)
			return false;
		return !target.dead && !user.IsFriendly(target) && target.weapon != null && !target.weapon.actualStats.baseStats.isMelee;
	}

	protected void GetJammerStats()
	{
		// The level term is multiplied by quality, so quality 0 always gives a duration of exactly
		// 2 seconds.
		effectDuration = 2 + 15 * (parentTool.itemLevel * .052f * -.01f * Mathf.Log(1f / (parentTool.itemLevel * .052f * 100), 12f) + .0053f) * (int)parentTool.quality;
		// This replaces the constructor's 25. At quality 0 it becomes 25 × (1 − 0.0005 × level),
		// so level 100 gives 23.75.
		cooldownTime = 25f * (1f - (.0005f * parentTool.itemLevel + (parentTool.itemLevel * .04f * -.01f * Mathf.Log(1f / (parentTool.itemLevel * .04f * 100), 12f) + .0053f) * (int)parentTool.quality));
	}

	public override string GetStatString()
	{
		// The label is translated as one combined string, including the line breaks.
		return Language.GetTranslationByOriginal("EFFECT DURATION:" + "\n\n" + "COOLDOWN:");
	}

	public override string GetStatValueString()
	{
		if (parentTool.unidentified)
			return "???" + "\n\n" + "???";
        return effectDuration.ToString("N1") + "s" + "\n\n" + cooldownTime.ToString("N1") + "s";
	}

	public override void Use(GameEntity caster, GameEntity target)
	{
		base.Use(caster, target);
		StopUsing(caster, true);

		// The diminishing factor shortens repeated jams on the same target.
		var diminishedFactor = target.actualStatics.GetDiminishedFactor(StatusEffectType.weaponJam);

		target.actualStatics.AddNewStatusEffect(new SE_WeaponJam(target, caster, effectDuration * diminishedFactor), false);
	}
}
