/*
 * Builds the catalogue of named enemy modifiers and serves them by random pick or by name. Each
 * modifier is a set of stat multipliers and additions, or a granted skill. Awake sets the
 * singleton and creates empty collections, and Start fills them. Lookups made before Start find
 * nothing, and GetRandomModifier returns null then. Every modifier goes into the name map, and all
 * but Bounty Target also join the random pool.
 */
using UnityEngine;
using System.Collections.Generic;


public class EnemyModifierHandler : MonoBehaviour
{
    /// <summary>
    /// The last instance to run Awake replaces any earlier one.
    /// </summary>
    static EnemyModifierHandler myInstance = null;

    /// <summary>
    /// The random pool holds the modifiers that GetRandomModifier and GetAllModifiers can return.
    /// </summary>
    private List<EnemyModifier> modifiers;
    /// <summary>
    /// Keys are translated names, so lookups must use text in the same language.
    /// </summary>
    private Dictionary<string, EnemyModifier> modifierMap;

    public static EnemyModifierHandler instance => myInstance;

    void Awake()
    {
        myInstance = this;
        modifiers = new List<EnemyModifier>();
        modifierMap = new Dictionary<string, EnemyModifier>();
    }

    void Start()
    {
        // Names are translated when the modifier is created, so the map keys depend on the
        // language active when Start runs.
        EnemyModifier heavyArmor = CreateModifier(Language.GetTranslationByOriginal("Heavy Armor"));
        heavyArmor.AddStatModifier(GameEntityStat.armor, 100f);

        EnemyModifier extraHealth = CreateModifier(Language.GetTranslationByOriginal("Extra Health"));
        extraHealth.AddStatMultiplier(GameEntityStat.totalMaxHealth, 1.75f);

        EnemyModifier champion = CreateModifier(Language.GetTranslationByOriginal("Champion"));
        champion.AddStatMultiplier(GameEntityStat.minDmg, 2.5f);
        champion.AddStatMultiplier(GameEntityStat.maxDmg, 2.5f);
        champion.AddStatMultiplier(GameEntityStat.meleeMinDmg, 2.5f);
        champion.AddStatMultiplier(GameEntityStat.meleeMaxDmg, 2.5f);
        champion.AddStatMultiplier(GameEntityStat.totalMaxHealth, 1.2f);
        champion.AddStatMultiplier(GameEntityStat.moral, 3f);

        EnemyModifier furious = CreateModifier(Language.GetTranslationByOriginal("Frenzied"));
        furious.AddStatMultiplier(GameEntityStat.fireRate, 1.5f);
        // Multiplying reload time by 0.5 halves it, while fire rate and movement speed rise.
        furious.AddStatMultiplier(GameEntityStat.reloadTime, 0.5f);
        furious.AddStatMultiplier(GameEntityStat.movementSpeed, 1.75f);

        EnemyModifier droneHive = CreateModifier(Language.GetTranslationByOriginal("Drone Hive"));
        droneHive.AddSkill(EnemySkill.droneHive);

        EnemyModifier push = CreateModifier(Language.GetTranslationByOriginal("Push"));
        push.AddSkill(EnemySkill.push);

        EnemyModifier pull = CreateModifier(Language.GetTranslationByOriginal("Pull"));
        pull.AddSkill(EnemySkill.pull);

        EnemyModifier teleport = CreateModifier(Language.GetTranslationByOriginal("Teleportation"));
        teleport.AddSkill(EnemySkill.teleportation);

        EnemyModifier radioactiveSkill = CreateModifier(Language.GetTranslationByOriginal("Radioactive"));
        radioactiveSkill.AddSkill(EnemySkill.radioactive);

        EnemyModifier stasisFieldSkill = CreateModifier(Language.GetTranslationByOriginal("Stasis Field"));
        stasisFieldSkill.AddSkill(EnemySkill.stasisField);

        EnemyModifier turretEngineer = CreateModifier(Language.GetTranslationByOriginal("Turret Engineer"));
        turretEngineer.AddSkill(EnemySkill.turretEngineer);

        EnemyModifier absorbShield = CreateModifier(Language.GetTranslationByOriginal("Absorb Shield"));
        absorbShield.AddSkill(EnemySkill.absorbShield);

        EnemyModifier pulsating = CreateModifier(Language.GetTranslationByOriginal("Pulsating"));
        pulsating.AddSkill(EnemySkill.pulsating);

        EnemyModifier scary = CreateModifier(Language.GetTranslationByOriginal("Scary"));
        scary.AddSkill(EnemySkill.scary);

        EnemyModifier missileVolley = CreateModifier(Language.GetTranslationByOriginal("Missile Volley"));
        missileVolley.AddSkill(EnemySkill.missileVolley);

        // Passing false keeps Bounty Target out of the random pool, so it can only be reached
        // through GetModifier.
        EnemyModifier bountyTarget = CreateModifier(Language.GetTranslationByOriginal("Bounty Target"), false);
        bountyTarget.AddStatMultiplier(GameEntityStat.minDmg, 1.5f);
        bountyTarget.AddStatMultiplier(GameEntityStat.maxDmg, 1.5f);
        bountyTarget.AddStatMultiplier(GameEntityStat.meleeMinDmg, 1.5f);
        bountyTarget.AddStatMultiplier(GameEntityStat.meleeMaxDmg, 1.5f);
    }

    EnemyModifier CreateModifier(string name, bool isRandom = true)
    {
        // A null or empty name yields null instead of a modifier.
        if (string.IsNullOrEmpty(name))
            return null;
        EnemyModifier modifier = new EnemyModifier(name);
        // Dictionary.Add throws if two modifiers translate to the same name.
        modifierMap.Add(modifier.name, modifier);
        if(isRandom)
        {
            modifiers.Add(modifier);
        }
        return modifier;
    }

    public EnemyModifier GetRandomModifier()
    {
        if (modifiers.Count == 0)
            return null;
        // The integer overload of Random.Range excludes its upper bound, so every pooled index is
        // equally likely. With the 15 pooled modifiers, each has a 1 in 15 chance.
        return modifiers[Random.Range(0, modifiers.Count)];
    }

    public List<EnemyModifier> GetAllModifiers()
    {
        // Returns a new list, so callers can change it without touching the pool. Bounty Target is
        // not in it.
        List<EnemyModifier> all = new List<EnemyModifier>();
        all.AddRange(modifiers);
        return all;
    }

    public EnemyModifier GetModifier(string name)
    {
        // Unknown names return null rather than throwing.
        if(modifierMap.ContainsKey(name))
        {
            return modifierMap[name];
        }
        return null;
    }
}
