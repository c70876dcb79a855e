/*
 * Heals a living friendly target at once through a short-lived beam. The amount comes from the
 * item's healBonus, scaled by the caster's intelligence and healing bonus. With the caster's
 * synergNanoTreat tech, the range grows from 1.8 to 2.5 and each use also strips the target's
 * negative status effects.
 */
using UnityEngine;

public class TissueRepair : HealingTool
{
    float healBonus;

    public TissueRepair(InventoryToolItem tool, GameEntity parent) : base(parent)
    {
        range = 1.8f;
        hasTarget = true;
        cooldownTime = 4;
        executionTime = 1.5f;
        toolHealType = HealType.direct;
        skillBarIconSprite = "Tissue Repairer";
        parentTool = tool;
        GetTissueRepairStats();
        usageType = ToolUsage.tissue_repair;
    }

    public override void SetParent(GameEntity parent)
    {
        base.SetParent(parent);

        if (parent != null)
        {
            // Range is recomputed whenever the tool changes owner, since the bonus depends on that
            // owner's techs.
            range = parent.techs.synergNanoTreat.achieved ? 1.8f + 0.7f : 1.8f;
        }
    }

    public override bool CanBeUsedOn(GameEntity user, GameEntity target)
    {
        return !target.dead && !target.disabled && user.IsFriendly(target) && !target.IsType(GameEntityType.decoy) && !target.IsType(GameEntityType.mechanical) && IsTargetOnSameFloor(user, target);
    }

    private void GetTissueRepairStats()
    {
        // At item level 0 the logarithm of 1 is zero, so healBonus is exactly 25. Quality
        // multiplies the level term by (1 + quality).
        healBonus = (((8 * Mathf.Log(parentTool.itemLevel + 1, 200)) * (parentTool.itemLevel + 1 + ((parentTool.itemLevel + 1) * (int)parentTool.quality))) / 5) + 25;
    }

    public override string GetStatString()
    {
        return Language.GetTranslationByOriginal("HEALING POWER:");
    }

    public override string GetStatValueString()
    {
        if (parentTool.unidentified)
        {
            return "???";
        }
        else
        {
            return healBonus.ToString("N0");
        }     
    }


    public float ActualTotalHeal(GameEntityStats caster, GameEntity target)
    {
        // The healing bonus is added before the 6.5 multiplier, so it is scaled too. For example,
        // healBonus 25 and intelligence 10 give 75 × 40 / 230 ≈ 13.0, plus 25 is 38.0, then the
        // bonus is added, and times 6.5 that is ≈ 247 plus 6.5 × bonus.
        float healAmount = ((((((healBonus * 3) * ((caster.ActualIntelligence() * 4)) / 230) + healBonus)) + caster.TotalHealingBonus()));
        healAmount *= 5f + 1.5f;
        return healAmount;
    }

    public override void Use(GameEntity caster, GameEntity target)
    {
        // Returns before base.Use and StopUsing, so a dead target starts no cooldown.
        if (target.dead) return;
        base.Use(caster, target);
        StopUsing(caster, true);
        GameObject go = (GameObject)Object.Instantiate(MonoSingleton<EffectContainer>.instance.tissueRepairBeamBeamPrefab, caster.transform.position, Quaternion.identity);
        BeamAnimator beam = go.GetComponent<BeamAnimator>();
        beam.SetupBeam(caster, target);
        Object.Destroy(go, 2);

        target.tintEntity.ApplyTintOverTime(Color.green, 0.75f);
        float amount = ActualTotalHeal(caster.actualStatics, target);
        AudioHandler.instance.PlaySoundFromGO(caster.gameObject, CombatSound.tissureRepairBeam);
        // Network clients skip the heal itself, while the beam, tint and sound play everywhere.
        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            target.OnHeal(caster, amount);
        }

        // The dispel effect plays only when there was a negative effect to remove.
        if (caster.techs.synergNanoTreat.achieved && target.actualStatics.groupSortedStatusEffects[(int)StatusEffectGroup.negative].Count != 0)
        {
            target.actualStatics.RemoveNegativeStatusEffectsWithTissueRepairer();
            EntityEffect.Create(target, MonoSingleton<EffectContainer>.instance.disspellPrefab);
        }

    }
}
