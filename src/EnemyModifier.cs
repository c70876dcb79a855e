/*
 * Collects a named set of stat changes and at most one skill, then applies them to an enemy.
 * Callers fill it with AddStatModifier, AddStatMultiplier and AddSkill. Apply walks the stat
 * changes in insertion order and writes each one to the enemy's stats, rebuilding secondary stats
 * after each. It then builds the skill handler, adds it to the enemy and registers its AI task for
 * the aggro state. Multipliers scale a per-stat multiplier value, while additions go to a per-stat
 * status-effect value; armor additions are first scaled by level.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemyModifier
{
    private string modifierName;
    /// <summary>
    /// Holds a single skill, set through AddSkill.
    /// </summary>
    private EnemySkill skillIdentifier;
    /// <summary>
    /// Entries are applied in insertion order. The same stat may appear more than once, and each
    /// entry applies on its own.
    /// </summary>
    private List<StatModifier> statModifiers;

    /// <summary>
    /// One pending change: which stat, how much, and whether to add or multiply.
    /// </summary>
    private class StatModifier
    {
        public enum Type { addition, multiplication }
        public GameEntityStat stat;
        public float value;
        public Type type;

        public StatModifier(GameEntityStat modifiedStat, float modValue, Type modType)
        {
            stat    = modifiedStat;
            value   = modValue;
            type    = modType;
        }
    };

    public EnemyModifier(string name)
    {
        modifierName    = name;
        statModifiers   = new List<StatModifier>();
    }

    /// <summary>
    /// Read-only access to the name given at construction; nothing in this class changes it
    /// afterward.
    /// </summary>
    public string name{ get { return modifierName; } }

    public void AddSkill(EnemySkill skill)
    {
        // A second call replaces the earlier skill rather than adding another.
        skillIdentifier = skill;
    }

    public void AddStatModifier(GameEntityStat stat, float addition)
    {
        // The value is stored as given. For armor it is converted by level only when Apply runs.
        statModifiers.Add(new StatModifier(stat, addition, StatModifier.Type.addition));
    }

    public void AddStatMultiplier(GameEntityStat stat, float multiplier)
    {
        // Multipliers on the same stat compound: 1.5 then 2 leaves that multiplier at three times
        // its prior value.
        statModifiers.Add(new StatModifier(stat, multiplier, StatModifier.Type.multiplication));
    }

    /// <summary>
    /// Nothing records that Apply has run. Applying the same modifier twice to one enemy compounds
    /// the multipliers again, repeats the additions and adds the skill again.
    /// </summary>
    public void Apply(Enemy enemy)
    {
        foreach (StatModifier modifier in statModifiers)
        {
            ApplyStatModifier(enemy.actualStatics, modifier);
        }

        // Add skill
        if (skillIdentifier != EnemySkill.none)
        {
            // Returns null for skills it cannot build, and in that case nothing is added to the
            // enemy.
            EnemySkillHandler skill = CreateSkillHandler(skillIdentifier, enemy);
            if (skill != null)
            {
                enemy.AddSkill(skill);
                
                // Add Skill-related AI tasks
                if (skill.aiTask >= 0)
                {
                    // Reached only when the skill reports a non-negative AI task. An enemy without
                    // an AI profile keeps the skill but gets no task.
                    EntityAIProfile profile = enemy.ai.profile;
                    if (profile != null)
                    {
                        // The task is added under the aggro state only.
                        profile.AddTask(EntityAI.State.aggro, skill.aiTask, 6, null);
                    }
                }
            }
        }
    }

    private void ApplyStatModifier(GameEntityStats stats, StatModifier mod)
    {
        // Multiplication changes the stat's multiplier value. Every other modifier is treated as
        // an addition to the stat's status-effect value.
        if (mod.type == StatModifier.Type.multiplication)
        {
            // A stat missing from this switch is left unchanged, though secondary stats are still
            // rebuilt below.
            switch(mod.stat)
            {
                case GameEntityStat.agility:
                    stats.agilityMultiplier.value           *= mod.value;
                break;
                case GameEntityStat.armor:
                    stats.armorMultiplier.value             *= mod.value;
                break;
                case GameEntityStat.bulletLeech:
                    stats.bulletLeechMultiplier.value       *= mod.value;
                break;
                case GameEntityStat.clipSize:
                    stats.clipSizeMultiplier.value          *= mod.value;
                break;
                case GameEntityStat.corrDmg:
                    stats.corrDmgMultiplier.value           *= mod.value;
                break;
                case GameEntityStat.corrRes:
                    stats.corrResMultiplier.value           *= mod.value;
                break;
                case GameEntityStat.critChance:
                    stats.critChanceMultiplier.value        *= mod.value;
                break;
                case GameEntityStat.dodgeChance:
                    stats.dodgeChanceMultiplier.value       *= mod.value;
                break;
                case GameEntityStat.fireDmg:
                    stats.fireDmgMultiplier.value           *= mod.value;
                break;
                case GameEntityStat.fireRate:
                    stats.fireRateMultiplier.value          *= mod.value;
                break;
                case GameEntityStat.fireRes:
                    stats.fireResMultiplier.value           *= mod.value;
                break;
                case GameEntityStat.healthLeech:
                    stats.healthLeechMultiplier.value       *= mod.value;
                break;
                case GameEntityStat.hitRating:
                    stats.hitRatingMultiplier.value         *= mod.value;
                break;
                case GameEntityStat.intelligence:
                    stats.intelligenceMultiplier.value      *= mod.value;
                break;
                case GameEntityStat.maxDmg:
                    stats.maxDmgMultiplier.value            *= mod.value;
                break;
                case GameEntityStat.meleeMaxDmg:
                    stats.meleeMaxDmgMultiplier.value       *= mod.value;
                break;
                case GameEntityStat.meleeMinDmg:
                    stats.meleeMinDmgMultiplier.value       *= mod.value;
                break;
                case GameEntityStat.minDmg:
                    stats.minDmgMultiplier.value            *= mod.value;
                break;
                case GameEntityStat.moral:
                    stats.moralMultiplier.value             *= mod.value;
                break;
                case GameEntityStat.movementSpeed:
                    stats.movementSpeedMultiplier.value     *= mod.value;
                break;
                case GameEntityStat.radDmg:
                    stats.radDmgMultiplier.value            *= mod.value;
                break;
                case GameEntityStat.radRes:
                    stats.radResMultiplier.value            *= mod.value;
                break;
                case GameEntityStat.range:
                    stats.rangeMultiplier.value             *= mod.value;
                break;
                case GameEntityStat.reloadTime:
                    stats.reloadTimeMultiplier.value        *= mod.value;
                break;
                case GameEntityStat.speed:
                    stats.speedMultiplier.value             *= mod.value;
                break;
                case GameEntityStat.stamina:
                    stats.staminaMultiplier.value           *= mod.value;
                break;
                case GameEntityStat.strength:
                    stats.strengthMultiplier.value          *= mod.value;
                break;
                case GameEntityStat.willpower:
                    stats.willpowerMultiplier.value         *= mod.value;
                break;
                case GameEntityStat.totalMaxHealth:
                    stats.totalMaxHealthMultiplier.value    *= mod.value;
                break;
            }
        }
        else
        {
            // Additions are summed into the status-effect value, so +5 applied twice gives +10.
            switch(mod.stat)
            {
                case GameEntityStat.agility:
                    stats.agilityStatusEffect.value         += mod.value;
                break;
                case GameEntityStat.armor:
                    // Armor additions scale with level. At level 20, log base 20 is 1 and level*2
                    // is 40, so a value of 10 adds 10 * 0.021875 * 2 * 1 * 40 = 17.5 armor. At
                    // level 1 the log is 0, so nothing is added.
                    float armor                             = mod.value * 0.021875f * 2f * Mathf.Log(stats.baseStats.level, 20.0f) * (stats.baseStats.level * 2);
                    stats.armorStatusEffect.value           += armor;
                break;
                case GameEntityStat.bulletLeech:
                    stats.bulletLeechStatusEffect.value     += mod.value;
                break;
                case GameEntityStat.clipSize:
                    stats.clipSizeStatusEffect.value        += mod.value;
                break;
                case GameEntityStat.corrDmg:
                    stats.corrDmgStatusEffect.value         += mod.value;
                break;
                case GameEntityStat.corrRes:
                    stats.corrResStatusEffect.value         += mod.value;
                break;
                case GameEntityStat.critChance:
                    stats.critChanceStatusEffect.value      += mod.value;
                break;
                case GameEntityStat.dodgeChance:
                    stats.dodgeChanceStatusEffect.value     += mod.value;
                break;
                case GameEntityStat.fireDmg:
                    stats.fireDmgStatusEffect.value         += mod.value;
                break;
                case GameEntityStat.fireRate:
                    stats.fireRateStatusEffect.value        += mod.value;
                break;
                case GameEntityStat.fireRes:
                    stats.fireResStatusEffect.value         += mod.value;
                break;
                case GameEntityStat.healthLeech:
                    stats.healthLeechStatusEffect.value     += mod.value;
                break;
                case GameEntityStat.hitRating:
                    stats.hitRatingStatusEffect.value       += mod.value;
                break;
                case GameEntityStat.intelligence:
                    stats.intelligenceStatusEffect.value    += mod.value;
                break;
                case GameEntityStat.maxDmg:
                    stats.maxDmgStatusEffect.value          += mod.value;
                break;
                case GameEntityStat.meleeMaxDmg:
                    stats.meleeMaxDmgStatusEffect.value     += mod.value;
                break;
                case GameEntityStat.meleeMinDmg:
                    stats.meleeMinDmgStatusEffect.value     += mod.value;
                break;
                case GameEntityStat.minDmg:
                    stats.minDmgStatusEffect.value          += mod.value;
                break;
                case GameEntityStat.moral:
                    stats.moralStatusEffect.value           += mod.value;
                break;
                case GameEntityStat.movementSpeed:
                    stats.movementSpeedStatusEffect.value   += mod.value;
                break;
                case GameEntityStat.radDmg:
                    stats.radDmgStatusEffect.value          += mod.value;
                break;
                case GameEntityStat.radRes:
                    stats.radResStatusEffect.value          += mod.value;
                break;
                case GameEntityStat.range:
                    stats.rangeStatusEffect.value           += mod.value;
                break;
                case GameEntityStat.reloadTime:
                    stats.reloadTimeStatusEffect.value      += mod.value;
                break;
                case GameEntityStat.speed:
                    stats.speedStatusEffect.value           += mod.value;
                break;
                case GameEntityStat.stamina:
                    stats.staminaStatusEffect.value         += mod.value;
                break;
                case GameEntityStat.strength:
                    stats.strengthStatusEffect.value        += mod.value;
                break;
                case GameEntityStat.willpower:
                    stats.willpowerStatusEffect.value       += mod.value;
                break;
                case GameEntityStat.totalMaxHealth:
                    stats.totalMaxHealthStatusEffect.value  += mod.value;
                break;
            }
        }

        // Runs after every single modifier, so secondary stats reflect all changes applied so far.
        stats.InitSecondaryStats();
    }

    /// <summary>
    /// Maps a skill id to a new handler bound to the given enemy.
    /// </summary>
    private EnemySkillHandler CreateSkillHandler(EnemySkill skill, Enemy targetEnemy)
    {
        switch(skill)
        {
            case EnemySkill.droneHive:                      return new DroneHive(targetEnemy);
            case EnemySkill.push:                           return new Push(targetEnemy);
            case EnemySkill.pull:                           return new Pull(targetEnemy);
            case EnemySkill.teleportation:                  return new Teleportation(targetEnemy);
            case EnemySkill.radioactive:                    return new Radioactive(targetEnemy);
            case EnemySkill.stasisField:                    return new StasisField(targetEnemy);
            case EnemySkill.turretEngineer:                 return new TurretEngineer(targetEnemy);
            case EnemySkill.absorbShield:                   return new AbsorbShield(targetEnemy);
            case EnemySkill.pulsating:                      return new Pulsating(targetEnemy);
            case EnemySkill.scary:                          return new Scary(targetEnemy);
            case EnemySkill.missileVolley:                  return new MissileVolley(targetEnemy);
            // Any skill not listed above logs an error and yields null, which Apply treats as no
            // skill.
            default:        Debug.LogError("EnemySkill " + skill + " not found!"); return null;
        }
    }
}
