/// <summary>
/// Revives dead friendly characters and, once the caster has the beamAddTissMigr tech, also heals
/// living allies. Both stats are set in the constructor from item level and quality, and both equal
/// 25 at level 0, where the logarithm of 1 is zero. Resurrect succeeds only within MaxRevivalTime /
/// 2^(deaths − 1) seconds of death, so 30 s after a first death and 15 s after a second. A late try
/// sets revivalFailed, which IsTargetActuallyAllowed then rejects. The untargeted Use revives each
/// dead crew member that CanBeUsedOn accepts. On a living ally, the targeted Use takes 15% of the
/// caster's health and heals five times that amount.
/// </summary>
public class Defibrillator : HealingTool
{
    public const float MaxRevivalTime = 30;
    float healthBonus;
    float electricChargeDamage;

    public Defibrillator(InventoryToolItem tool, GameEntity parent) : base(parent)
    {
        range = 0.15f;
        hasTarget = true;
        cooldownTime = 20;
        executionTime = 2f;
        parentTool = tool;
        toolHealType = HealType.direct;
        skillBarIconSprite = "Defibrillator";
        GetDefibStats();
        usageType = ToolUsage.defib;
    }


    public float electricDamage
    {
        get { return electricChargeDamage; }
    }
    public override bool CanBeUsedOn(GameEntity user, GameEntity target)
    {
        return !target.disabled && target.IsFriendly(user) && target != user && !target.usingTool && (target.dead || user.techs.beamAddTissMigr.achieved) && !target.IsType(GameEntityType.decoy) && !target.IsType(GameEntityType.mechanical) && IsTargetOnSameFloor(user, target);
    }

    public override bool IsTargetActuallyAllowed(GameEntity user, GameEntity target, out string reason)
    {
         if (target.revivalFailed)
        {
            reason = Language.GetTranslationByOriginal("Unable to revive");
            return false;
        }
        reason = null;
        return true;
    }

    private void GetDefibStats()
    {
        healthBonus = (((35 * UnityEngine.Mathf.Log(parentTool.itemLevel + 1, 200)) * (parentTool.itemLevel + 1 + ((parentTool.itemLevel + 1) * (int)parentTool.quality))) / 4) + 25;
        electricChargeDamage = (((90 * UnityEngine.Mathf.Log(parentTool.itemLevel + 1, 200)) * (parentTool.itemLevel + 1 + ((parentTool.itemLevel + 1) * (int)parentTool.quality))) / 4) + 25; ;
    }

    public override string GetStatString()
    {
        return Language.GetTranslationByOriginal("HEAL BONUS:\nELECTIC CHARGE DAMAGE:");
    }

    public override string GetStatValueString()
    {
        if (parentTool.unidentified)
        {
            return "???" + '\n' + "??";
        }
        else
        {
            return healthBonus.ToString("N0") + '\n' + '\n' + electricChargeDamage.ToString("N0");
        }
    }
    public override void Use(GameEntity caster) 
    {
        base.Use(caster);
        StopUsing(caster, true);
        var targets = MonoSingleton<LandingPartyHandler>.instance.crew.FindAll((Character c) => c.dead && CanBeUsedOn(caster, c));

        foreach (Character target in targets)
        {
            Resurrect(caster, target);
            if (!target.revivalFailed && caster.techs.medic_V.achieved)
                target.actualStatics.AddNewStatusEffect(new SE_CombatRecoveryField(target, caster));
        }
    }

    public override void Use(GameEntity caster, GameEntity target)
    {
        base.Use(caster, target);
        StopUsing(caster, true);
        Character character = (Character)target;

        if (character.dead)
        {
            Resurrect(caster, character);
        }
        else if (caster.techs.beamAddTissMigr.achieved)
        {
            float hpDrained = 0.15f * caster.actualStatics.health;
            caster.actualStatics.health -= hpDrained;
            target.OnHeal(caster, 5 * hpDrained);
            EntityEffect.Create(target, MonoSingleton<EffectContainer>.instance.healCastPrefab);
            target.tintEntity.ApplyTintOverTime(UnityEngine.Color.green, 0.75f);
        }
        
    }

    private void Resurrect(GameEntity caster, Character character)
    {        
        EntityEffect.Create(character, MonoSingleton<EffectContainer>.instance.defibPrefab);
        AudioHandler.instance.PlaySoundFromGO(character.gameObject, CombatSound.defibrillator);
        float timeSinceDeath = UnityEngine.Time.time - character.deathTime;
        if (timeSinceDeath > MaxRevivalTime / UnityEngine.Mathf.Pow(2, character.deaths -1 ))
        {
            character.revivalFailed = true;
        }
        else
        {
            character.Revive(caster, healthBonus);
        }
    }
}
