/*
 * Holds one entity's live combat state (health, morale, recent damage and status effects) and
 * derives its combat stats from base stats, gear, status modifiers, tech unlocks and party size.
 * New status effects wait in queues until ProcessStatusEffects moves them into the active set.
 * That call then runs each effect's Process, drops icons of finished effects, purges flagged
 * effects and refreshes stack labels, in that order. Active effects are indexed four ways (a
 * master list, per type, per type and caster, per group), and removal is deferred through the
 * toBeRemoved flag until ProcessStatusEffectCleanUp purges every index together. Stat getters
 * split on isNPC: the NPC branch reads the parent entity's stats and gear, the player branch sums
 * the crew member's armor, helmet, tool and weapons, and most apply a per-stat additive and
 * multiplier container. TotalMaxHealth caps or raises entityHealth as a side effect, so any getter
 * that calls it can move health.
 */
using Extensions;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Instances are built either for a live GameEntity or for a CrewMember with no entity; parent is
/// null in the second case, so code that touches parent (icons, health link, sprint, party scaling)
/// depends on which constructor ran.
/// </summary>
public class GameEntityStats {

    /// <summary>
    /// Used by AddStatusEffectTimeStamp, which trims the oldest stamp only when the count already
    /// exceeds this before appending; a type's list therefore grows to four entries at most, and
    /// GetDiminishedFactor maps four to a factor of 0.
    /// </summary>
    private const int statusEffectTimeStampsSaved = 3;
    /// <summary>
    /// Window in seconds: once the newest stamp of a type is older than this, both
    /// AddStatusEffectTimeStamp and GetDiminishedFactor clear that type's list, so diminishing
    /// returns reset after 15 quiet seconds.
    /// </summary>
    private const float statusEffectTimeStampSaveTime = 15f;

    /// <summary>
    /// Seconds between two "Immune to" droplets for the same effect type; ShowImmunityMessage keeps
    /// the last shown time per type in immunityTimeStamps.
    /// </summary>
    private const float ImmunityWarningCooldown = 2f;

    /// <summary>
    /// ProcessDamageTimeStamps drops hit records older than this many seconds, so
    /// damageTakenPerSecond only reflects hits from the last 8 seconds.
    /// </summary>
    private const float damageTimeStampLifetime = 8f;

    /// <summary>
    /// Sprint target speed and ramp-up time; ActualMovementSpeed lerps toward 2.7 as sprintTime
    /// climbs to 0.8 seconds.
    /// </summary>
    private const float maximumSprintSpeed = 2.7f;
    private const float sprintRampupTime = 0.8f;

    /// <summary>
    /// One recorded hit: the amount passed in and the Time.time at construction, read back by
    /// ProcessDamageTimeStamps to build a damage rate.
    /// </summary>
    private class DamageTimeStamp {

        private float damageAmount;
        /// <summary>
        /// Set by the field initializer, so it holds the moment the hit was recorded and cannot
        /// change afterwards.
        /// </summary>
        public readonly float timeStamp = Time.time;

        public DamageTimeStamp(float amount) {
            this.damageAmount = amount;
        }

        public float damageTaken {
            get {
                return (damageAmount);
            }
        }
    }

    /// <summary>
    /// Raised by the health setter with the positive drop after clamping, e.g. 80 set to 50 raises
    /// 30; healing, ForceHealth and the caps applied inside TotalMaxHealth raise nothing.
    /// </summary>
    public event Action<float> OnTakeDamage;

    /// <summary>
    /// Base values read by both branches: level, class, base attributes, base HP and the critter
    /// flag.
    /// </summary>
    public EntityStats baseStats;

    /// <summary>
    /// The owning entity; null when the CrewMember constructor built this object, which is why
    /// movement, hit and health code checks it before use.
    /// </summary>
    private GameEntity parent;

    /// <summary>
    /// Set for crew characters; the player-branch stat getters read the equipped armor, helmet,
    /// tool and weapons from it.
    /// </summary>
    private CrewMember crewMember;

    /// <summary>
    /// Supplies the achieved flags for talents; taken from parent.techs or, for a bare crew member,
    /// from the owner's player tree, and left null when the entity has no techs.
    /// </summary>
    private TechTree techTree;

    /// <summary>
    /// Per-type count of effects flagged during the first pass of ProcessStatusEffects, zeroed at
    /// the start of each call; the second pass subtracts it from type-wide stack counts.
    /// </summary>
    private int[] removeAmountByType;
    /// <summary>
    /// Master list of active effects in arrival order; the per-type, per-caster and per-group
    /// indexes hold the same objects.
    /// </summary>
    public List<StatusEffect> statusEffects;
    /// <summary>
    /// Effects this entity has cast and registered; only their presence and count are used here.
    /// </summary>
    private List<StatusEffect> castedStatusEffects;

    /// <summary>
    /// One list per StatusEffectType value; entry 0 of a list is the oldest surviving effect of
    /// that type, which the stack cap drops first and the icon code shows first.
    /// </summary>
    public List<StatusEffect>[] typeSortedStatusEffects;

    /// <summary>
    /// Status effects sorted by type, then by caster.
    /// </summary>
    public Dictionary<GameEntity, List<StatusEffect>>[] casterSortedStatusEffects;
    /// <summary>
    /// One list per group index; an effect joins one list for each index in its
    /// effectGroup.groupIndices, so the same effect can appear in several lists.
    /// </summary>
    public List<StatusEffect>[] groupSortedStatusEffects;

    /// <summary>
    /// Effects waiting to enter the active set; filled by AddNewStatusEffect and emptied by
    /// ProcessStatusEffectQueue on the next processing pass.
    /// </summary>
    public List<StatusEffect> statusEffectQueue;

    /// <summary>
    /// Spreading effects waiting separately; they are appended to statusEffectQueue at the start of
    /// the next queue pass and then go through the same immunity checks.
    /// </summary>
    public List<StatusEffect> spreadingStatusEffectQueue;

    /// <summary>
    /// Per type, the recent times an effect of that type became active; drives GetDiminishedFactor.
    /// </summary>
    public List<float>[] statusEffectTimeStamps;

    /// <summary>
    /// Hits recorded by AddRecentDamage, trimmed by age in ProcessDamageTimeStamps.
    /// </summary>
    private List<DamageTimeStamp> damageTimeStamps;
    /// <summary>
    /// Scratch list that collects expired hits during the index loop so they are removed after it,
    /// keeping indexes stable while iterating.
    /// </summary>
    private List<DamageTimeStamp> removedDamageTimeStamps;

    /// <summary>
    /// Immunities given with AddInherentImmunity; IsImmuneTo consults them only when the parent is
    /// an NPC.
    /// </summary>
    private List<StatusEffectType> parentInherentImmunities;
    /// <summary>
    /// Time the immunity droplet was last shown per type; starting at 0 means the first message
    /// appears once Time.time reaches the 2 second cooldown.
    /// </summary>
    private float[] immunityTimeStamps;

    /// <summary>
    /// Copied from the parent and forced to false for crew members; the stat getters branch on this
    /// field, while several status checks read parent.isNPC directly.
    /// </summary>
    private bool isNPC;

    /// <summary>
    /// Current health; the health setter clamps and syncs it, ForceHealth writes it raw, and
    /// TotalMaxHealth caps or raises it as a side effect.
    /// </summary>
    private float entityHealth;
    /// <summary>
    /// Rate set by ProcessDamageTimeStamps and read by goingToDieSoon; 0 when no hits are recorded.
    /// </summary>
    private float damageTakenPerSecond;

    //Combat Stopwatch Stuff
    private float totalDamageTakenInThisCombat;
    /// <summary>
    /// Combat stopwatch: start and stop times of the current fight, with one damage total and one
    /// duration per finished fight kept for the averages.
    /// </summary>
    private float combatStartTimeStamp;
    private float combatStopTimeStamp;
    private List<float> combatDamageList;
    private List<float> combatDurationList;

    /// <summary>
    /// Current morale, changed only through ModifyMorale and clamped to the range 0 to
    /// TotalMaxMorale.
    /// </summary>
    private float entityMorale;
    /// <summary>
    /// Cleared by ModifyMorale once morale is back to at least 10% of its maximum, which also flags
    /// the oldest panic effect.
    /// </summary>
    private bool isPanicking;

    //status modify effects and multipliers
    private StatusModifyEffect entityStrengthStatusEffect;
    /// <summary>
    /// Each stat has an additive container, read through .value, and a multiplier container, read
    /// through a float cast; CreateStatusEffectModifierContainers builds the additives with the
    /// default constructor and the multipliers with 1f.
    /// </summary>
    private StatusModifyEffect entityStrengthMultiplier;
    private StatusModifyEffect entityAgilityStatusEffect;
    private StatusModifyEffect entityAgilityMultiplier;
    private StatusModifyEffect entitySpeedStatusEffect;
    private StatusModifyEffect entitySpeedMultiplier;
    private StatusModifyEffect entityIntelligenceStatusEffect;
    private StatusModifyEffect entityIntelligenceMultiplier;
    private StatusModifyEffect entityWillpowerStatusEffect;
    private StatusModifyEffect entityWillpowerMultiplier;
    private StatusModifyEffect entityStaminaStatusEffect;
    private StatusModifyEffect entityStaminaMultiplier;
    private StatusModifyEffect entityMovementSpeedStatusEffect;
    private StatusModifyEffect entityMovementSpeedMultiplier;
    private StatusModifyEffect entityHitRatingStatusEffect;
    private StatusModifyEffect entityHitRatingMultiplier;
    private StatusModifyEffect entityReloadTimeStatusEffect;
    private StatusModifyEffect entityReloadTimeMultiplier;
    private StatusModifyEffect entityClipSizeStatusEffect;
    private StatusModifyEffect entityClipSizeMultiplier;
    private StatusModifyEffect entityFireRateStatusEffect;
    private StatusModifyEffect entityFireRateMultiplier;
    private StatusModifyEffect entityCritChanceStatusEffect;
    private StatusModifyEffect entityCritChanceMultiplier;
    private StatusModifyEffect entityCritMultStatusEffect;
    private StatusModifyEffect entityCritMultMultiplier;
    private StatusModifyEffect entityMoralStatusEffect;
    private StatusModifyEffect entityMoralMultiplier;
    private StatusModifyEffect entityRangeStatusEffect;
    private StatusModifyEffect entityRangeMultiplier;
    private StatusModifyEffect entityToolUsageMultiplierStatusEffect;
    private StatusModifyEffect entityToolUsageMultiplierMultiplier;
    private StatusModifyEffect entityAbilityCDMultiplierStatusEffect;
    private StatusModifyEffect entityAbilityCDMultiplierMultiplier;
    private StatusModifyEffect entityArmorStatusEffect;
    private StatusModifyEffect entityArmorMultiplier;
    private StatusModifyEffect entityFireResStatusEffect;
    private StatusModifyEffect entityFireResMultiplier;
    private StatusModifyEffect entityCorrResStatusEffect;
    private StatusModifyEffect entityCorrResMultiplier;
    private StatusModifyEffect entityRadResStatusEffect;
    private StatusModifyEffect entityRadResMultiplier;
    private StatusModifyEffect entityFireDmgStatusEffect;
    private StatusModifyEffect entityFireDmgMultiplier;
    private StatusModifyEffect entityCorrDmgStatusEffect;
    private StatusModifyEffect entityCorrDmgMultiplier;
    private StatusModifyEffect entityRadDmgStatusEffect;
    private StatusModifyEffect entityRadDmgMultiplier;
    private StatusModifyEffect entityMinDmgStatusEffect;
    private StatusModifyEffect entityMinDmgMultiplier;
    private StatusModifyEffect entityMaxDmgStatusEffect;
    private StatusModifyEffect entityMaxDmgMultiplier;
    private StatusModifyEffect entityHealthLeechStatusEffect;
    private StatusModifyEffect entityHealthLeechMultiplier;
    private StatusModifyEffect entityBulletLeechStatusEffect;
    private StatusModifyEffect entityBulletLeechMultiplier;
    private StatusModifyEffect entityDodgeChanceStatusEffect;
    private StatusModifyEffect entityDodgeChanceMultiplier;
    private StatusModifyEffect entityTotalBlockChance;
    private StatusModifyEffect entityTotalBlockChanceMultiplier;
    private StatusModifyEffect entityTotalBlockAmount;
    private StatusModifyEffect entityTotalBlockAmountMultiplier;
    private StatusModifyEffect entityTotalMaxHealthStatusEffect;
    private StatusModifyEffect entityTotalMaxHealthMultiplier;
    /// <summary>
    /// Max health from the last TotalMaxHealth call made without ignoreHealthLink; when the next
    /// such call finds a larger max, current health rises by the difference.
    /// </summary>
    private float previousMaxHealth;
    private StatusModifyEffect entityMeleeMinDmgStatusEffect;
    private StatusModifyEffect entityMeleeMinDmgMultiplier;
    private StatusModifyEffect entityMeleeMaxDmgStatusEffect;
    private StatusModifyEffect entityMeleeMaxDmgMultiplier;

    /// <summary>
    /// Champion stamina cache; -1 means not computed yet, and once set it keeps that value for the
    /// life of the object.
    /// </summary>
    protected float cachedChampionStamina = -1f;

    /// <summary>
    /// Builds every index before anything reads them; the modifier containers and type lists must
    /// exist before TotalMaxHealth runs at the end, since it casts the max-health multiplier and
    /// reads type lists.
    /// </summary>
    public GameEntityStats(EntityStats baseStat, GameEntity parentEntity) {
        this.baseStats = baseStat;
        this.parent = parentEntity;

        this.isNPC = parent.isNPC;

        // For crew characters, links the crew member back to this object through actualStats and
        // treats it as a player regardless of parent.isNPC.
        if (parent.IsType(GameEntityType.crewMember)) {
            this.crewMember = ((Character)parent).crewMember;
            this.crewMember.actualStats = this;
            isNPC = false;
        }

        this.statusEffects = new List<StatusEffect>();
        this.statusEffectQueue = new List<StatusEffect>();
        this.castedStatusEffects = new List<StatusEffect>();
        this.spreadingStatusEffectQueue = new List<StatusEffect>();
        this.damageTimeStamps = new List<DamageTimeStamp>();
        removedDamageTimeStamps = new List<DamageTimeStamp>();

        this.parentInherentImmunities = new List<StatusEffectType>();
        // Every per-type array is sized numEffects and every per-group array 17. The group size
        // must be at least the number of StatusEffectGroup values, or indexing by (int)group will
        // go out of range.
        this.immunityTimeStamps = new float[(int)StatusEffectType.numEffects];

        removeAmountByType = new int[(int)StatusEffectType.numEffects];

        //create an array of lists of status effects
        //each element is one type, and will contain a list of all current status effects of a given type
        //that way we have O(1) access to a given type, and then O(n) to iterate over all in the type
        typeSortedStatusEffects = new List<StatusEffect>[(int)StatusEffectType.numEffects];
        for (int i = 0; i < (int)StatusEffectType.numEffects; i++) {
            typeSortedStatusEffects[i] = new List<StatusEffect>();
        }

        // Per type, a dictionary from caster to that caster's effects; keys are added on first
        // use, and cleanup only empties their lists.
        casterSortedStatusEffects = new Dictionary<GameEntity, List<StatusEffect>>[(int)StatusEffectType.numEffects];
        for (int i = 0; i < (int)StatusEffectType.numEffects; i++) {
            casterSortedStatusEffects[i] = new Dictionary<GameEntity, List<StatusEffect>>();
        }

        groupSortedStatusEffects = new List<StatusEffect>[17];
        for (int i = 0; i < 17; i++) {
            groupSortedStatusEffects[i] = new List<StatusEffect>();
        }

        statusEffectTimeStamps = new List<float>[(int)StatusEffectType.numEffects];
        for (int i = 0; i < (int)StatusEffectType.numEffects; i++) {
            statusEffectTimeStamps[i] = new List<float>();
        }

        // Runs before TotalMaxHealth below, which casts the max-health multiplier and reads the
        // stamina containers through ActualStamina.
        CreateStatusEffectModifierContainers();

        // Without techs, techTree stays null; SetTechTree can be called later once parent.techs is
        // assigned.
        if (parentEntity.techs != null) {
            SetTechTree();
        }

        // previousMaxHealth starts at 0, so the TotalMaxHealth call on the right already lifts
        // entityHealth from 0 to the full max unless parent is incapacitated; the setter then
        // stores the same value without raising OnTakeDamage, and previousMaxHealth is set from
        // the result.
        health = TotalMaxHealth();
        previousMaxHealth = health;

        // Morale starts full; TotalMaxMorale depends on willpower and level.
        entityMorale = TotalMaxMorale();
    }

    /// <summary>
    /// Builds stats for a crew member that has no entity in the scene: parent stays null, the tech
    /// tree comes from the owner, and health and morale are not set here; InitSecondaryStats fills
    /// both.
    /// </summary>
    public GameEntityStats(EntityStats baseStat, CrewMember parentCrewMember) {

        this.baseStats = baseStat;
        this.parent = null;
        this.crewMember = parentCrewMember;
        this.techTree = TechTree.GetPlayerTechTree(parentCrewMember.owner);
        isNPC = false;

        this.statusEffects = new List<StatusEffect>();
        this.statusEffectQueue = new List<StatusEffect>();
        this.spreadingStatusEffectQueue = new List<StatusEffect>();
        this.damageTimeStamps = new List<DamageTimeStamp>();
        removedDamageTimeStamps = new List<DamageTimeStamp>();

        this.parentInherentImmunities = new List<StatusEffectType>();
        this.immunityTimeStamps = new float[(int)StatusEffectType.numEffects];

        this.removeAmountByType = new int[(int)StatusEffectType.numEffects];

        typeSortedStatusEffects = new List<StatusEffect>[(int)StatusEffectType.numEffects];
        for (int i = 0; i < (int)StatusEffectType.numEffects; i++) {
            typeSortedStatusEffects[i] = new List<StatusEffect>();
        }

        casterSortedStatusEffects = new Dictionary<GameEntity, List<StatusEffect>>[(int)StatusEffectType.numEffects];
        for (int i = 0; i < (int)StatusEffectType.numEffects; i++) {
            casterSortedStatusEffects[i] = new Dictionary<GameEntity, List<StatusEffect>>();
        }

        groupSortedStatusEffects = new List<StatusEffect>[17];
        for (int i = 0; i < 17; i++) {
            groupSortedStatusEffects[i] = new List<StatusEffect>();
        }

        CreateStatusEffectModifierContainers();
    }

    /// <summary>
    /// Re-reads the parent's tech tree; needs a non-null parent.
    /// </summary>
    public void SetTechTree() {
        techTree = parent.techs;
    }

    /// <summary>
    /// Creates the two containers per stat that the getters read; the additive ones come from the
    /// default constructor and the multipliers start from 1f.
    /// </summary>
    private void CreateStatusEffectModifierContainers() {

        entityAgilityStatusEffect = new StatusModifyEffect();
        entityArmorStatusEffect = new StatusModifyEffect();
        entityBulletLeechStatusEffect = new StatusModifyEffect();
        entityClipSizeStatusEffect = new StatusModifyEffect();
        entityCorrDmgStatusEffect = new StatusModifyEffect();
        entityCorrResStatusEffect = new StatusModifyEffect();
        entityCritChanceStatusEffect = new StatusModifyEffect();
        entityCritMultStatusEffect = new StatusModifyEffect();
        entityDodgeChanceStatusEffect = new StatusModifyEffect();
        entityFireDmgStatusEffect = new StatusModifyEffect();
        entityFireRateStatusEffect = new StatusModifyEffect();
        entityFireResStatusEffect = new StatusModifyEffect();
        entityHealthLeechStatusEffect = new StatusModifyEffect();
        entityHitRatingStatusEffect = new StatusModifyEffect();
        entityIntelligenceStatusEffect = new StatusModifyEffect();
        entityMeleeMaxDmgStatusEffect = new StatusModifyEffect();
        entityMeleeMinDmgStatusEffect = new StatusModifyEffect();
        entityMoralStatusEffect = new StatusModifyEffect();
        entityMovementSpeedStatusEffect = new StatusModifyEffect();
        entityRadDmgStatusEffect = new StatusModifyEffect();
        entityRadResStatusEffect = new StatusModifyEffect();
        entityRangeStatusEffect = new StatusModifyEffect();
        entityReloadTimeStatusEffect = new StatusModifyEffect();
        entitySpeedStatusEffect = new StatusModifyEffect();
        entityStaminaStatusEffect = new StatusModifyEffect();
        entityStrengthStatusEffect = new StatusModifyEffect();
        entityWillpowerStatusEffect = new StatusModifyEffect();
        entityTotalBlockChance = new StatusModifyEffect();
        entityTotalBlockAmount = new StatusModifyEffect();
        entityTotalMaxHealthStatusEffect = new StatusModifyEffect();
        entityMinDmgStatusEffect = new StatusModifyEffect();
        entityMaxDmgStatusEffect = new StatusModifyEffect();
        entityToolUsageMultiplierStatusEffect = new StatusModifyEffect();
        entityAbilityCDMultiplierStatusEffect = new StatusModifyEffect();

        entityAgilityMultiplier = new StatusModifyEffect(1f);
        entityArmorMultiplier = new StatusModifyEffect(1f);
        entityBulletLeechMultiplier = new StatusModifyEffect(1f);
        entityClipSizeMultiplier = new StatusModifyEffect(1f);
        entityCorrDmgMultiplier = new StatusModifyEffect(1f);
        entityCorrResMultiplier = new StatusModifyEffect(1f);
        entityCritChanceMultiplier = new StatusModifyEffect(1f);
        entityCritMultMultiplier = new StatusModifyEffect(1f);
        entityDodgeChanceMultiplier = new StatusModifyEffect(1f);
        entityFireDmgMultiplier = new StatusModifyEffect(1f);
        entityFireRateMultiplier = new StatusModifyEffect(1f);
        entityFireResMultiplier = new StatusModifyEffect(1f);
        entityHealthLeechMultiplier = new StatusModifyEffect(1f);
        entityHitRatingMultiplier = new StatusModifyEffect(1f);
        entityIntelligenceMultiplier = new StatusModifyEffect(1f);
        entityMeleeMaxDmgMultiplier = new StatusModifyEffect(1f);
        entityMeleeMinDmgMultiplier = new StatusModifyEffect(1f);
        entityMoralMultiplier = new StatusModifyEffect(1f);
        entityMovementSpeedMultiplier = new StatusModifyEffect(1f);
        entityRadDmgMultiplier = new StatusModifyEffect(1f);
        entityRadResMultiplier = new StatusModifyEffect(1f);
        entityRangeMultiplier = new StatusModifyEffect(1f);
        entityReloadTimeMultiplier = new StatusModifyEffect(1f);
        entitySpeedMultiplier = new StatusModifyEffect(1f);
        entityStaminaMultiplier = new StatusModifyEffect(1f);
        entityStrengthMultiplier = new StatusModifyEffect(1f);
        entityWillpowerMultiplier = new StatusModifyEffect(1f);
        entityTotalBlockChanceMultiplier = new StatusModifyEffect(1f);
        entityTotalBlockAmountMultiplier = new StatusModifyEffect(1f);
        entityTotalMaxHealthMultiplier = new StatusModifyEffect(1f);
        entityMinDmgMultiplier = new StatusModifyEffect(1f);
        entityMaxDmgMultiplier = new StatusModifyEffect(1f);
        entityToolUsageMultiplierMultiplier = new StatusModifyEffect(1f);
        entityAbilityCDMultiplierMultiplier = new StatusModifyEffect(1f);
    }

    /// <summary>
    /// Adds an immunity that IsImmuneTo checks for NPC parents; a duplicate is stored again but
    /// changes nothing for the Contains check.
    /// </summary>
    public void AddInherentImmunity(StatusEffectType type) {
        parentInherentImmunities.Add(type);
    }

    /// <summary>
    /// Refills health and morale to their current maxima; the CrewMember constructor sets neither.
    /// </summary>
    public void InitSecondaryStats() {
        health = TotalMaxHealth();
        entityMorale = TotalMaxMorale();
    }

    //returns a free ID, useful for generating status effect icons
    public byte FindFreeStatusEffectID() {
        // Picks one above the highest ID found in both queues and the active list, then steps once
        // more if the parent already shows an icon under that key. Example: IDs 3 and 7 in use
        // give 8, or 9 when icon 8 exists. The icon check runs once, and the byte cast wraps an ID
        // of 255 around to 0.
        byte id = 0;

        //do a linear search, finding the status effect
        //with the largest ID
        foreach (StatusEffect effect in statusEffectQueue) {
            if (effect.ID >= id) {
                id = (byte)(effect.ID + 1);
            }
        }
        foreach (StatusEffect effect in spreadingStatusEffectQueue) {
            if (effect.ID >= id) {
                id = (byte)(effect.ID + 1);
            }
        }
        foreach (StatusEffect effect in statusEffects) {
            if (effect.ID >= id) {
                id = (byte)(effect.ID + 1);
            }
        }
        if (parent.statusEffectIcons.ContainsKey(id)) {
            id++;
        }

        return id;
    }

    /// <summary>
    /// The stacking mode is taken from the first effect in the type list. Type-wide stacks count
    /// every entry including ones already flagged, while per-caster stacks skip flagged entries;
    /// e.g. caster A with three burning effects, one flagged, counts 2. A caster key whose list was
    /// emptied by cleanup counts 0.
    /// </summary>
    public int NumStatusEffectsInStack(GameEntity caster, StatusEffectType effectType) {

        //if its empty
        if (typeSortedStatusEffects[(int)effectType].Count == 0) {
            return 0;
        }

        //if the effect is not sourced
        //just return how many there are
        if (typeSortedStatusEffects[(int)effectType][0].globalStacking == false) {
            return typeSortedStatusEffects[(int)effectType].Count;
        }
        //otherwise the effect IS sourced, so we need to find the correct dictionary
        //prematurely exit if that key isn't available
        if (casterSortedStatusEffects[(int)effectType].ContainsKey(caster) == false) {
            return 0;
        }

        //otherwise it is sourced, and we know for a fact this dictionary exists, so return its count
        //but we have to exclude certain effects, mainly the ones that will be removed by the time this is read
        int count = 0;
        foreach (StatusEffect e in casterSortedStatusEffects[(int)effectType][caster]) {
            if (!e.toBeRemoved) {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Flags the newest count entries of the stack, walking back from index numStacks - 1; e.g. a
    /// stack of 3 and count 2 flags entries 2 and 1 and keeps the oldest. Nothing happens when
    /// count exceeds the stack. Flagged effects stay indexed until the next cleanup.
    /// </summary>
    public void ConsumeStatusEffectsFromStack(GameEntity consumer, StatusEffectType effectType, int count) {
        int numStacks = NumStatusEffectsInStack(consumer, effectType);
        if (count > numStacks) return;
        for (int i = 0; i < count; i++) {
            if (!typeSortedStatusEffects[(int)effectType][numStacks - 1 - i].globalStacking) {
                typeSortedStatusEffects[(int)effectType][numStacks - 1 - i].toBeRemoved = true;
                continue;
            }
            casterSortedStatusEffects[(int)effectType][consumer][numStacks - 1 - i].toBeRemoved = true;
        }

        // With nothing left, the icon tied to the oldest entry of this consumer's caster list is
        // removed at once instead of waiting for the processing pass.
        if (NumStatusEffectsInStack(consumer, effectType) == 0) {
            parent.RemoveStatusEffectIcon(casterSortedStatusEffects[(int)effectType][consumer][0]);
        }
    }

    /// <summary>
    /// Lets the player drop a positive buff; null effects, effects without a group, effects with
    /// group flag 7 or without flag 8, and near-permanent effects that are not removable are
    /// ignored.
    /// </summary>
    public void RemoveBeneficialBuffEffectByRightClickingIcon(StatusEffect effect) {
        if (effect == null) return;
        if (effect.effectGroup == null) return;
        //is it negative
        if (effect.effectGroup.effectGroups[7] == true) { return; }
        //is it actually beneficial
        if (effect.effectGroup.effectGroups[8] != true) { return; }
        // A duration under 0.01 seconds blocks removal unless the effect is marked removable.
        if (effect.GetDuration() < 0.01f && !effect.removable) { return; }

        // On a client only the request is sent through ClientSend; nothing is flagged locally.
        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
            ClientSend.EntitySync.RemoveStatusEffectByClicking(parent, effect);
        }
        else {
            // Type-wide effects are flagged for the whole type regardless of caster, per-caster
            // effects only within the clicked effect's caster list; the icon goes immediately, the
            // effects at the next cleanup.
            if (effect.globalStacking == false) {
                foreach (StatusEffect eff in typeSortedStatusEffects[(int)effect.type]) {
                    eff.toBeRemoved = true;
                }
            }
            else {
                GameEntity caster = effect.caster;
                foreach (StatusEffect eff in casterSortedStatusEffects[(int)effect.type][caster]) {
                    eff.toBeRemoved = true;
                }
            }
            parent.RemoveStatusEffectIcon(effect);
        }
    }

    //PUBLIC: Adds a status effect to the status effect queue
    //It will be processed on the next Update
    public void AddNewStatusEffect(StatusEffect effect, bool isSynced = false) {
        // Checks run in order: a client drops unsynced adds, a mismatched parent is logged and
        // dropped, the vanguard talent blocks negative incapacitating effects, an active sentry
        // mode silently drops snares and incapacitation, and the drill talent halves
        // incapacitating durations. Surviving effects are only queued; immunity, host sync and
        // activation happen in ProcessStatusEffectQueue.
        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient && !isSynced) return;

        if (parent != effect.parentGameEntity) {
            Debug.LogError("Parent game entity for status effect " + effect.GetType() + " did not match with GameEntityStats parent!");
            return;
        }

        //If Military Saluto SG is achieved for player, prevent them
        //From the stun effect
        if (techTree != null && techTree.militarySalutoGen.achieved) {
            // Only vanguards benefit; the effect must be both incapacitating and negative, and the
            // refusal shows the throttled immunity droplet.
            if (baseStats.characterClass == CharacterClass.vanguard) {
                if(effect.effectGroup.effectGroups[(int)StatusEffectGroup.incapacitating] == true  && effect.effectGroup.effectGroups[(int)StatusEffectGroup.negative] == true) {
                    ShowImmunityMessage(effect);
                    return;
                }
            }
        }

        //canceling the movement effect if the entitiy has a sentry mode active
        if (effect.effectGroup.effectGroups[(int)StatusEffectGroup.snare] || effect.effectGroup.effectGroups[(int)StatusEffectGroup.incapacitating]) {

            // Any active primary sentry-mode effect drops the snare or incapacitating effect
            // without a message.
            int sentryCount = typeSortedStatusEffects[(int)StatusEffectType.engSentryModePrimary].Count;
            if (sentryCount > 0) {
                return;
            }
        }

        //reducing disabling status effect durations while having the disciplined dillegence talent
        if (!parent.isNPC && techTree.mandDisDrill.achieved && effect.effectGroup.effectGroups[(int)StatusEffectGroup.incapacitating] == true) {
            // Halved before queuing, e.g. a 4 second stun becomes 2 seconds; negative damage
            // effects get a separate cut later in ProcessStatusEffectQueue.
            effect.SetDuration(0.5f * effect.GetDuration());
        }

        //adding it to the queue
        statusEffectQueue.Add(effect);
    }

    /// <summary>
    /// Skips the parent and talent checks of AddNewStatusEffect; the immunity checks still run when
    /// the queue is processed, since this queue is merged into the main one first.
    /// </summary>
    public void AddNewSpreadingStatusEffect(StatusEffect effect, bool isSynced = false) {
        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient && !isSynced) return;

        // The host forwards the effect right away with the spreading flag set; once merged, the
        // effect also passes through the host send in ProcessStatusEffectQueue, there with the
        // flag false.
        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost) {
            HostSend.EntitySync.AddStatusEffect(effect, true);
        }

        //adding it to the status queue
        spreadingStatusEffectQueue.Add(effect);
    }

    //PRIVATE: Adds a status effect from the queue
    //this is done so that operations can be done on status effects while they are iterated in the updates
    private void AddNewStatusEffectFromQueue(StatusEffect effect) {

        //check for a duplicate. if there is one, mark it to removed,
        //and remove its corresponding icon
        bool forceUpdateIcons = false;

        // Only the first active effect of the same type that shares the caster, or that stacks
        // type-wide, is examined, because of the break below. A single-stack match is replaced: it
        // is flagged and its icon dropped. A full multi-stack flags its oldest entry so that,
        // after the cleanup and the insert that follow, the stack size stays at maxStack.
        foreach (StatusEffect eff in statusEffects) {
            if (eff.type == effect.type) {
                if (eff.caster == effect.caster || eff.globalStacking == false) {
                    if (effect.maxStack == 1 && effect.toBeRemoved != true) {
                        eff.toBeRemoved = true;
                        parent.RemoveStatusEffectIcon(eff);
                    }
                    else if (effect.maxStack > 1) {
                        // Type-wide stack at its cap: e.g. maxStack 3 with three present flags
                        // entry 0, so after purge and insert there are three again. The matched
                        // effect's icon is removed and forceUpdateIcons makes the insert below
                        // recreate an icon for the new first valid effect.
                        if (!effect.globalStacking && typeSortedStatusEffects[(int)effect.type].Count >= effect.maxStack) {
                            typeSortedStatusEffects[(int)effect.type][0].toBeRemoved = true;
                            if (parent.statusEffectIcons.ContainsKey((int)typeSortedStatusEffects[(int)effect.type][0].ID)) {
                                parent.RemoveStatusEffectIcon(eff);
                                forceUpdateIcons = true;
                            }
                        }
                        else if (effect.globalStacking && NumStatusEffectsInStack(effect.caster, effect.type) >= effect.maxStack) {
                            // Per-caster stack at its cap: the caster's oldest entry is flagged,
                            // with the same icon handling as the type-wide case.
                            casterSortedStatusEffects[(int)effect.type][effect.caster][0].toBeRemoved = true;
                            if (parent.statusEffectIcons.ContainsKey((int)casterSortedStatusEffects[(int)effect.type][effect.caster][0].ID)) {
                                parent.RemoveStatusEffectIcon(eff);
                                forceUpdateIcons = true;
                            }
                        }
                    }

                    //if the effect is marked to removed, this implies the effect stack icon is present
                    //we need immediate removal of the icon within this function (usually we wait until process time to do it)
                    if (eff.toBeRemoved && parent.statusEffectIcons.ContainsKey((int)eff.ID)) {
                        parent.RemoveStatusEffectIcon(eff);
                    }

                    break;
                }
            }
        }

        //running a clean up in case there has been any marked to removed
        //the processing work can be kept at a minimum this way, instead of doing it at the end of the
        //processing of status effects
        ProcessStatusEffectCleanUp();

        //first add it to the main status effect list
        statusEffects.Add(effect);

        //then to the type sorted array
        typeSortedStatusEffects[(int)effect.type].Add(effect);

        //making duplicate time stamps
        AddStatusEffectTimeStamp(effect);

        //then to the caster sorted
        //check if the dictionary contains this caster as a key first
        //if not, add it with an empty list
        if (effect.caster != null) {
            if (casterSortedStatusEffects[(int)effect.type].ContainsKey(effect.caster) == false) {
                casterSortedStatusEffects[(int)effect.type].Add(effect.caster, new List<StatusEffect>());
            }

            casterSortedStatusEffects[(int)effect.type][effect.caster].Add(effect);
        }
        //now also to the association with the effect groups
        for (int i = 0; i < effect.effectGroup.groupIndices.Length; i++) {
            // Each group index must be below 17, the size of groupSortedStatusEffects.
            groupSortedStatusEffects[effect.effectGroup.groupIndices[i]].Add(effect);
        }

        //now for generating the status icon and updating the icons on the entities
        if (!effect.globalStacking) {
            if (effect.maxStack > 1) {
                // For type-wide stacks this count includes flagged entries, but the cleanup just
                // before the insert has purged them, so it equals the live count here.
                if (NumStatusEffectsInStack(effect.caster, effect.type) == 1) {
                    GameObject statusObj = parent.AddNewStatusEffectIcon(effect);
                    if (statusObj != null) {
                        parent.statusEffectLabels[statusObj].text = string.Empty;
                    }
                }
                else {
                    StatusEffect validEffect = GetFirstValidStatusEffect(effect.caster, effect);
                    for (int i = 0; i < typeSortedStatusEffects[(int)effect.type].Count; i++) {
                        if (!typeSortedStatusEffects[(int)effect.type][i].toBeRemoved) {
                            validEffect = typeSortedStatusEffects[(int)effect.type][i];
                            break;
                        }
                    }
                    //we really want to force it when we remove the old status icon
                    if (forceUpdateIcons || (validEffect != null && NumStatusEffectsInStack(effect.caster, effect.type) >= 1 && !parent.statusEffectIcons.ContainsKey(validEffect.ID))) {
                        GameObject statusObj = parent.AddNewStatusEffectIcon(validEffect, true);
                        if (statusObj != null) {
                            parent.statusEffectLabels[statusObj].text = NumStatusEffectsInStack(effect.caster, effect.type).ToString();
                        }
                    }
                }
            }
            else {
                // Single-stack effects each get their own icon with no count label.
                GameObject statusObj = parent.AddNewStatusEffectIcon(effect);
                if (statusObj != null) {
                    parent.statusEffectLabels[statusObj].text = string.Empty;
                }
            }
        }
        else {
            // Same as the type-wide case, but stacks and icons are tracked per caster.
            if (effect.maxStack > 1) {
                if (NumStatusEffectsInStack(effect.caster, effect.type) == 1) {
                    GameObject statusObj = parent.AddNewStatusEffectIcon(effect);
                    if (statusObj != null) {
                        parent.statusEffectLabels[statusObj].text = string.Empty;
                    }
                }
                else {
                    StatusEffect validEffect = GetFirstValidStatusEffect(effect.caster, effect);
                    if (forceUpdateIcons || (validEffect != null && NumStatusEffectsInStack(effect.caster, effect.type) >= 1 && !parent.statusEffectIcons.ContainsKey(validEffect.ID))) {
                        GameObject statusObj = parent.AddNewStatusEffectIcon(validEffect, true);
                        if (statusObj != null) {
                            parent.statusEffectLabels[statusObj].text = NumStatusEffectsInStack(effect.caster, effect.type).ToString();
                        }
                    }
                }
            }
            else {
                GameObject statusObj = parent.AddNewStatusEffectIcon(effect);
                if (statusObj != null) {
                    parent.statusEffectLabels[statusObj].text = string.Empty;
                }
            }
        }
    }

    //this method gets the first valid status effect given a reference status effect
    public StatusEffect GetFirstValidStatusEffect(GameEntity caster, StatusEffect effect) {
        // Returns the oldest unflagged entry of the reference effect's stack, looked up type-wide
        // or in its caster's list according to its stacking mode, or null when every entry is
        // flagged.
        StatusEffect validStatusEffect = null;
        if (!effect.globalStacking) {
            for (int j = 0; j < typeSortedStatusEffects[(int)effect.type].Count; j++) {
                if (!typeSortedStatusEffects[(int)effect.type][j].toBeRemoved) {
                    validStatusEffect = typeSortedStatusEffects[(int)effect.type][j];
                    break;
                }
            }
        }
        else {
            for (int j = 0; j < casterSortedStatusEffects[(int)effect.type][effect.caster].Count; j++) {
                if (!casterSortedStatusEffects[(int)effect.type][effect.caster][j].toBeRemoved) {
                    validStatusEffect = casterSortedStatusEffects[(int)effect.type][effect.caster][j];
                    break;
                }
            }
        }
        return validStatusEffect;
    }

    /// <summary>
    /// Logs one line listing each active effect as name, ID and caster, then each non-null icon
    /// keyed by ID, so effect IDs can be compared with shown icons.
    /// </summary>
    public void DebugLogStatusEffects() {
        string strng = parent + ": status effects: ";
        foreach (StatusEffect se in statusEffects) {
            strng += se.effectName + " " + se.ID + "/" + se.caster + ", ";
        }
        strng += " ||| icons: ";
        foreach (KeyValuePair<int, UIStatusEffectIcon> icon in parent.statusEffectIcons) {
            if (icon.Value != null) {
                strng += icon.Key + "--" + icon.Value.name + ", ";
            }
        }
        Debug.Log(strng);
    }

    /// <summary>
    /// Searches only the active list; queued effects with the ID are not found, and null is
    /// returned when none matches.
    /// </summary>
    public StatusEffect FindStatusEffect(byte id) {
        foreach (StatusEffect effect in statusEffects) {
            if (effect.ID == id) {
                return effect;
            }
        }
        return null;
    }

    //this function will flag any effect with the given id to be removed
    public void RemoveStatusEffect(byte id) {
        // Queues are searched before the active list, so an effect not yet activated is caught
        // too; a flagged queued effect is skipped and discarded with the queue, a flagged active
        // one leaves at the next cleanup.
        foreach (StatusEffect effect in statusEffectQueue) {
            if (effect.ID == id) {
                effect.toBeRemoved = true;
                return; //can do this because it's a unique id, will only remove one status effect
            }
        }
        foreach (StatusEffect effect in spreadingStatusEffectQueue) {
            if (effect.ID == id) {
                effect.toBeRemoved = true;
                return; //can do this because it's a unique id, will only remove one status effect
            }
        }
        foreach (StatusEffect effect in statusEffects) {
            if (effect.ID == id) {
                effect.toBeRemoved = true;
                return; //can do this because it's a unique id, will only remove one status effect
            }
        }
    }

    //this method sends the status effects from the queue into the main list of active status effects
    private void ProcessStatusEffectQueue() {
        // Tracks whether a negative effect arrived while the adaptive hardiness talent is owned
        // and no hardiness effect is active; the hardiness effect is queued only after the loop,
        // at most once per pass.
        bool addedPossiblyAdaptiveEffect = false;
        // Spreading effects are merged first so they pass the same immunity checks and host sync
        // as direct ones.
        if (spreadingStatusEffectQueue.Count > 0) {
            statusEffectQueue.AddRange(spreadingStatusEffectQueue);
            spreadingStatusEffectQueue.Clear();
        }

        // Checks run in order: hyperadaptive defences, the self-image talent, then gear or
        // inherent immunity; any refusal flags the effect, shows the throttled message and skips
        // it. Survivors may get a shorter duration, are sent to clients by the host, indexed and
        // then activated.
        foreach (StatusEffect effect in statusEffectQueue) {
            //if the effect is marked to be removed, this is handled in the ProcessStatusEffectCleanUp()
            //effects marked to be removed are not deconstructed on-the-spot
            if (effect.toBeRemoved) continue;

            //Immunity ruling cases
            if (!parent.isNPC && techTree.hyperBiodef.achieved) {
                // While a hyperadaptive effect is active, the first one's typeImmunity is the
                // single type refused.
                if (typeSortedStatusEffects[(int)StatusEffectType.hyperadaptiveBiodefences].Count > 0) {

                    //if the effect is of the last received debuff type, block it
                    if (((SE_HyperadapativeBiodefences)typeSortedStatusEffects[(int)StatusEffectType.hyperadaptiveBiodefences][0]).typeImmunity == effect.type) {
                        ShowImmunityMessage(effect);
                        effect.toBeRemoved = true;
                        continue;
                    }
                }
            }

            //Unwaver SelfImg Immunity
            if (techTree.unwaverSelfImg.achieved) {
                // Needs group flags 7 and 9 both set and a player parent.
                if (effect.effectGroup.effectGroups[7] == true && effect.effectGroup.effectGroups[9] == true && !parent.isNPC) {
                    ShowImmunityMessage(effect);
                    effect.toBeRemoved = true;
                    continue;
                }
            }

            //Immunity check
            if (IsImmuneTo(effect.type)) {
                ShowImmunityMessage(effect);
                effect.toBeRemoved = true;
                continue;
            }
            else {

                //Saving bool for word correct units adaptive 
                if (techTree.adaptMindBodHard.achieved && effect.effectGroup.effectGroups[(int)StatusEffectGroup.negative] == true && !parent.isNPC) {
                    // Set only while no hardiness effect is active, so a whole batch of debuffs
                    // asks for one hardiness effect.
                    if (typeSortedStatusEffects[(int)StatusEffectType.adaptiveMindBodyHardiness].Count == 0) {
                        addedPossiblyAdaptiveEffect = true;
                    }
                }
                
                if (!parent.isNPC && techTree.antiAllo.achieved && effect.effectGroup.effectGroups[(int)StatusEffectGroup.damage] == true && effect.effectGroup.effectGroups[(int)StatusEffectGroup.negative] == true) {
                        
                    // Negative damage effects last 67% as long, e.g. 6 seconds becomes 4.02.
                    effect.SetDuration(effect.GetDuration() * 0.67f);
                }
                
                //if its not immune, send the data to the host
                if (MonoSingletonMultiScene<NetworkManager>.instance.isHost) {
                    HostSend.EntitySync.AddStatusEffect(effect, false);
                }

                AddNewStatusEffectFromQueue(effect);
                // Activate runs after indexing, so the effect can already be found by type, caster
                // and group when it starts.
                effect.Activate();
            }           
        }

        //after the queue is processed, reset it
        if (statusEffectQueue.Count > 0) {
            // Flagged queue entries, including refused ones, are discarded here without ever
            // entering the active set.
            statusEffectQueue.Clear();
        }

        if (addedPossiblyAdaptiveEffect) {
            // Queued after the clear so it survives into the next pass, where it goes through the
            // same checks.
            AddNewStatusEffect(new SE_AdaptiveMindBodyHardiness(parent, parent));
        }
    }

    /// <summary>
    /// Records the time an effect of this type became active. Example: stamps at 0, 5 and 10
    /// seconds, then a new one at 12 keeps all four; a new one at 30, with the newest stamp at 12,
    /// clears the list and starts over with one entry.
    /// </summary>
    private void AddStatusEffectTimeStamp(StatusEffect effect) {
        //if empty, add it
        if (statusEffectTimeStamps[(int)effect.type].Count == 0) {
            statusEffectTimeStamps[(int)effect.type].Add(Time.time);
            return;
        }
        else {
            //if the save time has elapsed, consider it outside of the bracket
            if (Time.time - statusEffectTimeStamps[(int)effect.type][statusEffectTimeStamps[(int)effect.type].Count - 1] > statusEffectTimeStampSaveTime) {
                statusEffectTimeStamps[(int)effect.type].Clear();
            }

            //remove the first one if more than the max amount
            if (statusEffectTimeStamps[(int)effect.type].Count > statusEffectTimeStampsSaved) {
                statusEffectTimeStamps[(int)effect.type].RemoveAt(0);
            }

            //add the new one at the end
            statusEffectTimeStamps[(int)effect.type].Add(Time.time);
        }
    }

    /// <summary>
    /// Shows at most one droplet per type per 2 seconds: shown at 3.0, suppressed at 4.0, shown
    /// again at 5.0.
    /// </summary>
    private void ShowImmunityMessage(StatusEffect effect) {
        float curTime = Time.time;
        if (immunityTimeStamps[(int)effect.type] + ImmunityWarningCooldown <= curTime) {
            immunityTimeStamps[(int)effect.type] = curTime;
            MessageDisplay.instance.AddDropletLabel(parent, true, string.Format("Immune to {0}!", effect.effectName), Color.grey);
        }
    }

    //0 is normal, returns 0->1.0f diminishing returns multiplier
    public float GetDiminishedFactor(StatusEffectType type) {
        // No history, or a newest stamp older than 15 seconds, gives the full factor 1 and clears
        // the stale list. Otherwise the factor falls with the stamp count: 1 gives 0.75, 2 gives
        // 0.5, 3 gives 0.25 and 4 gives 0.
        if (statusEffectTimeStamps[(int)type].Count == 0) return 1.0f;
        if (Time.time - statusEffectTimeStamps[(int)type][statusEffectTimeStamps[(int)type].Count - 1] > statusEffectTimeStampSaveTime) {
            statusEffectTimeStamps[(int)type].Clear();
            return 1.0f;
        }
        switch (statusEffectTimeStamps[(int)type].Count) {
            case 1: return 0.75f;
            case 2: return 0.5f;
            case 3: return 0.25f;
            default: return 0f;
        }
    }

    /// <summary>
    /// Also counts effects already flagged for removal, since the type list still holds them until
    /// cleanup.
    /// </summary>
    public bool HasStatusEffectsFrom(StatusEffectType type, GameEntity caster) {
        foreach (StatusEffect effect in typeSortedStatusEffects[(int)type]) {
            if (effect.caster == caster) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the first matching effect's timeSinceLastRefresh, or -1 when the caster has no
    /// effect of this type.
    /// </summary>
    public float TimeSinceLastRefresh(StatusEffectType type, GameEntity caster) {
        foreach (StatusEffect effect in typeSortedStatusEffects[(int)type]) {
            if (effect.caster == caster) {
                return effect.timeSinceLastRefresh;
            }
        }
        return -1;
    }

    //This method calls each statu effects own process method, the statu effects define their own behaviour
    public void ProcessStatusEffects() {
        //check for incoming status effects first
        ProcessStatusEffectQueue();

        //reset the array for querying how many of each type to be removed
        for (int i = 0; i < (int)StatusEffectType.numEffects; i++) {
            // Must be zeroed every pass, since the second pass subtracts these counts from stack
            // sizes to decide icon removal.
            removeAmountByType[i] = 0;
        }

        //process all status effects first
        //some status effects subtract/add from the total amount of status effects, that's why this needs to be the first pass
        foreach (StatusEffect effect in statusEffects) {
            // Effects run their own Process first; flags set during this pass are counted per type
            // for the icon decisions below.
            effect.Process();
            if (effect.toBeRemoved) {
                removeAmountByType[(int)effect.type]++;
            }
        }

        //run second pass to basically update stackable effects and dynamic-uh-huh-huh
        //and to delete the ones that are supposed to be removed
        int removedBool = 0;
        foreach (StatusEffect effect in statusEffects) {
            if (effect.toBeRemoved) {
                //if this is not a stackable effect, it already was removed within the process method
                //so deconstruct the status icon associated with it
                if (effect.maxStack == 1) {
                    removedBool = 1;
                    // Single-stack effects each own an icon, so it goes with them.
                    parent.RemoveStatusEffectIcon(effect);
                }
                //sourced, stackable effect
                if (!effect.globalStacking && NumStatusEffectsInStack(effect.caster, effect.type) - removeAmountByType[(int)effect.type] <= 0) {
                    // Type-wide counts still include flagged entries, so this pass's flagged count
                    // is subtracted: a stack of 3 with all 3 flagged reaches 0 and loses its icon,
                    // while 1 flagged of 3 leaves 2 and keeps it.
                    parent.RemoveStatusEffectIcon(effect);
                }
                //non-sourced and stackable effect
                //nullcheck for caster
                if (effect.globalStacking) {
                    if (effect.caster == null) {
                        Debug.LogWarning(this + ": caster nulli! " + effect.effectName + " " + effect.ID);
                    }
                    // Per-caster counts already skip flagged entries, so no subtraction is needed
                    // here.
                    if (NumStatusEffectsInStack(effect.caster, effect.type) <= 0) {
                        parent.RemoveStatusEffectIcon(effect);
                    }
                }
            }
        }

        //do a clean up pass
        ProcessStatusEffectCleanUp();

        //update the icons last
        foreach (StatusEffect effect in statusEffects) {
            // Only stackable effects carry count labels to refresh.
            if (effect.maxStack <= 1) continue;
            GameObject obj = parent.GetStatusEffectRelatedIcon(effect);
            if (obj != null) {
                UIStatusEffectIcon icon = obj.GetComponent<UIStatusEffectIcon>();
                // A fake stack, when set, replaces the real count on the label.
                if (effect.hasFakeStack) {
                    parent.statusEffectLabels[obj].text = effect.fakeStack.ToString();
                }
                //there is the possibility that the icon was never added in the first place, and since we
                //do a dictionary lookup in the number update, we should do a container check
                else if (parent.statusEffectLabels.ContainsKey(obj)) {
                    parent.statusEffectLabels[obj].text = NumStatusEffectsInStack(effect.caster, effect.type).ToString();
                }

                // The icon is pointed at the oldest surviving entry, since the effect it showed
                // may have been purged in this pass.
                StatusEffect firstValidEffect = GetFirstValidStatusEffect(effect.caster, effect);

                //check if the first valid effect is stacking or not
                if (firstValidEffect.maxStack == 1) {
                    icon.SetEffect(firstValidEffect);
                }
                else {
                    icon.SetData(parent, (int)firstValidEffect.type, firstValidEffect.caster, firstValidEffect);
                }
            }
        }
    }

    /// <summary>
    /// Purges every flagged effect from all indexes. Each index is filled together with the master
    /// list, so an empty master list means nothing to purge. Reversible stat effects get their
    /// RemoveEffect call first, while they can still be reached; only effects in that group are
    /// visited by the first loop.
    /// </summary>
    private void ProcessStatusEffectCleanUp() {
        if (statusEffects.Count == 0) return;

        //sending the causality links off and removing the status modifiers
        foreach (StatusEffect effect in groupSortedStatusEffects[(int)StatusEffectGroup.reversibleStatEffect]) {
            if (effect.toBeRemoved) {
                //Method Call on the way out for the removal Groups
                if (effect.type == StatusEffectType.statModifyEffect) {
                    ((StatModifyEffect)effect).RemoveEffect();
                }
                else if (effect.type == StatusEffectType.statMultiplyEffect) {
                    ((StatMultiplyEffect)effect).RemoveEffect();
                }

                // For NPC parents, a flagged effect carrying groups 5 and 7 spreads when its
                // caster has biostaSprAttack; only reversible-group effects reach this check.
                if (parent.isNPC && effect.caster.techs.biostaSprAttack.achieved && effect.effectGroup.effectGroups[5] && effect.effectGroup.effectGroups[7]) {
                    effect.Spread();
                }
            }
        }

        //removing all the status effect groups marked to be removed
        statusEffects.RemoveAll((x) => x.toBeRemoved == true);
        for (int i = 0; i < (int)StatusEffectType.numEffects; i++) {
            typeSortedStatusEffects[i].RemoveAll((x) => x.toBeRemoved);
        }
        for (int i = 0; i < (int)StatusEffectType.numEffects; i++) {
            // Caster keys survive with empty lists, which is why per-caster counts can find a key
            // and still return 0.
            foreach (KeyValuePair<GameEntity, List<StatusEffect>> keyPair in casterSortedStatusEffects[i]) {
                keyPair.Value.RemoveAll((x) => x.toBeRemoved);
            }
        }
        for (int i = 0; i < 17; i++) {
            groupSortedStatusEffects[i].RemoveAll((x) => x.toBeRemoved);
        }
    }

    //this method removes all instances of all status effects from this GameEntity
    public void RemoveAllStatusEffects() {

        //these are literally all the types we have
        //we cannot remove them as we iterate them in their respective update cycle, that's why there is the marked to removed variable
        foreach (StatusEffect effect in statusEffects) {
            // Flags and un-icons each active effect; queued effects are left alone and still enter
            // on the next pass.
            effect.toBeRemoved = true;
            parent.RemoveStatusEffectIcon(effect);
        }

        //complete clean up so that they are removed immediately, because this is the function for immediate removal of status effects
        ProcessStatusEffectCleanUp();
    }

    /// <summary>
    /// Flags effects whose group flags equal the container's at every index the effect has, set or
    /// unset; the flagged effects leave at the next cleanup.
    /// </summary>
    public void RemoveStatusEffectGroupMatch(StatusEffectGroupContainer group) {

        foreach (StatusEffect effect in statusEffects) {
            //break if they do not match in group (regardless if group is true or not)
            int i;
            for (i = 0; i < effect.effectGroup.effectGroups.Length; i++) {
                if (effect.effectGroup.effectGroups[i] != group.effectGroups[i]) {
                    break;
                }
            }

            //break if they do not match out group
            if (i != effect.effectGroup.effectGroups.Length) {
                continue;
            }
            effect.toBeRemoved = true;
        }
    }

    /// <summary>
    /// Flags effects that share at least one set flag with the container; a container with one flag
    /// set catches every effect carrying that flag, whatever else it has.
    /// </summary>
    public void RemoveStatusEffectLooseGroupMatch(StatusEffectGroupContainer group) {
        foreach (StatusEffect effect in statusEffects) {
            // Break if match.
            int i;
            for (i = 0; i < effect.effectGroup.effectGroups.Length; i++) {
                if (effect.effectGroup.effectGroups[i] == group.effectGroups[i] && group.effectGroups[i]) {
                    break;
                }
            }

            // If not break (so if no match).
            if (i == effect.effectGroup.effectGroups.Length) {
                continue;
            }
            effect.toBeRemoved = true;
        }
    }

    /// <summary>
    /// Flags effects that carry every flag the container sets; extra flags on the effect do not
    /// matter, so a container requiring two flags skips an effect carrying only one of them.
    /// </summary>
    public void RemoveStatusEffectStrictGroupMatch(StatusEffectGroupContainer group) {
        foreach (StatusEffect effect in statusEffects) {

            //break if the effect lacks a group that is required by the group container
            int i;
            for (i = 0; i < effect.effectGroup.effectGroups.Length; i++) {
                if (effect.effectGroup.effectGroups[i] != group.effectGroups[i] && group.effectGroups[i]) {
                    break;
                }
            }

            if (i != effect.effectGroup.effectGroups.Length) {
                continue;
            }
            effect.toBeRemoved = true;
        }
    }

    /// <summary>
    /// True while any indexed effect is in the healing group, including ones flagged but not yet
    /// purged.
    /// </summary>
    public bool HasHealingBuffs() {
        return groupSortedStatusEffects[(int)StatusEffectGroup.healing].Count > 0;
    }

    /// <summary>
    /// Checks the four shield types, each by its own type list.
    /// </summary>
    public bool HasShieldBuffs() {
        return (typeSortedStatusEffects[(int)StatusEffectType.shield].Count > 0 || typeSortedStatusEffects[(int)StatusEffectType.bossShield].Count > 0
            || typeSortedStatusEffects[(int)StatusEffectType.castShield].Count > 0 || typeSortedStatusEffects[(int)StatusEffectType.auraShield].Count > 0);
    }

    public bool HasNegativeDebuffs() {
        return groupSortedStatusEffects[(int)StatusEffectGroup.negative].Count > 0;
    }

    /// <summary>
    /// Builds a container with group indices 9 and 10 set and reports whether any active effect
    /// carries either of them.
    /// </summary>
    public bool HasMovementImpairingStatusEffects() {
        StatusEffectGroupContainer group = new StatusEffectGroupContainer(
                            false, false, false, false, false, false, false, false, false, true, true,
                            false, false, false, false, false
                            );
        foreach (StatusEffect effect in statusEffects) {
            //break if they do not match in group (regardless if group is true or not)
            for (int i = 0; i < effect.effectGroup.effectGroups.Length; i++) {
                if (effect.effectGroup.effectGroups[i] == group.effectGroups[i] && group.effectGroups[i] == true) {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Flags active effects and main-queue effects of the enum type; the spreading queue is not
    /// searched.
    /// </summary>
    public void RemoveStatusEffectsOfType(StatusEffectType type) {
        foreach (StatusEffect effect in typeSortedStatusEffects[(int)type]) {
            effect.toBeRemoved = true;
        }
        foreach (StatusEffect effect in statusEffectQueue) {
            if (effect.type == type) {
                effect.toBeRemoved = true;
            }
        }
    }

    /// <summary>
    /// Matches the exact runtime class; subclasses of the given type are not matched because
    /// GetType is compared by equality.
    /// </summary>
    public void RemoveStatusEffectsOfType(Type statusEffectType) {
        foreach (StatusEffect effect in statusEffects) {
            if (effect.GetType() == statusEffectType) {
                effect.toBeRemoved = true;
            }
        }
        foreach (StatusEffect effect in statusEffectQueue) {
            if (effect.GetType() == statusEffectType) {
                effect.toBeRemoved = true;
            }
        }
    }

    /// <summary>
    /// Bioscan cleanse driven by the remover's techs, with the remover cast to GameEntity: it flags
    /// the oldest negative effect, or all of them when the remover has enhScaDetMat.
    /// </summary>
    public void RemoveDebuffsWithBioscan(Entity remover) {
        GameEntity e = (GameEntity)remover;
        foreach (StatusEffect effect in groupSortedStatusEffects[(int)StatusEffectGroup.negative]) {
            // The new hyperadaptive effect is only queued, so the active count stays 0 through the
            // loop and a full cleanse queues one per removed debuff, each remembering the removed
            // type.
            if (!parent.isNPC && e.techs.hyperBiodef.achieved && typeSortedStatusEffects[(int)StatusEffectType.hyperadaptiveBiodefences].Count == 0) {
                AddNewStatusEffect(new SE_HyperadapativeBiodefences(parent, parent, effect.effectName, effect.type));
            }

            effect.removedWithBioscan = true;
            effect.toBeRemoved = true;
            if (!e.techs.enhScaDetMat.achieved) {
                break;
            }
        }

        //Electro Disturbance tech
        if (e.techs.electrDisturb.achieved) {
            // Kills each living drone returned by parent.threat.GetEntities, with the remover
            // credited as killer.
            List<Entity> entitiesFound = parent.threat.GetEntities(entity => !entity.dead && ((GameEntity)entity).IsType(GameEntityType.drone));
            foreach (Entity en in entitiesFound) {
                en.Kill(remover);
            }
        }
    }

    /// <summary>
    /// Flags positive effects that also carry group flag 5 or 6.
    /// </summary>
    public void RemovePositiveStatusEffectsWithBioscan(Entity remover) {
        foreach (StatusEffect effect in groupSortedStatusEffects[(int)StatusEffectGroup.positive]) {
            if (effect.effectGroup.effectGroups[6] ||
                effect.effectGroup.effectGroups[5]) {
                effect.toBeRemoved = true;
            }
        }
    }

    /// <summary>
    /// Flags one random negative effect, which may already be flagged; nothing happens when the
    /// group is empty.
    /// </summary>
    public void RemoveOneNegativeStatusEffectWithBioscan(Entity remover) {
        if(groupSortedStatusEffects[(int)StatusEffectGroup.negative].Count == 0) {
            return;
        }

        StatusEffect effectToRemove = groupSortedStatusEffects[(int)StatusEffectGroup.negative].GetRandom();
        effectToRemove.toBeRemoved = true;
    }

    //The Tissue Repairer removes ALL negative stats
    public void RemoveNegativeStatusEffectsWithTissueRepairer() {
        // Flags each negative effect; they leave at the next cleanup.
        foreach (StatusEffect effect in groupSortedStatusEffects[(int)StatusEffectGroup.negative]) {
            effect.toBeRemoved = true;
        }
    }

    public bool HasCorrosiveDebuff() {
        // True when any of the three corrosive effect types is active.
        if (typeSortedStatusEffects[(int)StatusEffectType.polyoxidizing_jackets].Count != 0 || typeSortedStatusEffects[(int)StatusEffectType.toxic_residue].Count != 0 || typeSortedStatusEffects[(int)StatusEffectType.extended_dissociation].Count != 0) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Reports any indexed effect of the type, beneficial or not; the shield checks in the block
    /// methods use it too.
    /// </summary>
    public bool HasDebuffOfType(StatusEffectType type) {
        return typeSortedStatusEffects[(int)type].Count != 0;
    }

    /// <summary>
    /// Adds once; a second add of the same effect is ignored.
    /// </summary>
    public void AddCastedStatusEffect(StatusEffect e) {
        if (!castedStatusEffects.Contains(e)) {
            castedStatusEffects.Add(e);
        }
    }

    public void RemoveCastedStatusEffect(StatusEffect e) {
        if (castedStatusEffects.Contains(e)) {
            castedStatusEffects.Remove(e);
        }
    }

    public bool HasActiveCastedStatusEffects() {
        return castedStatusEffects.Count > 0;
    }

    /// <summary>
    /// Players are immune when any of the five equipped gear slots lists the type; NPCs only
    /// through their inherent list.
    /// </summary>
    public bool IsImmuneTo(StatusEffectType type) {
        if (!parent.isNPC) {
            if (crewMember.weapon.immunities.Contains(type)) return true;
            if (crewMember.secondaryWeapon.immunities.Contains(type)) return true;
            if (crewMember.armor.immunities.Contains(type)) return true;
            if (crewMember.helmet.immunities.Contains(type)) return true;
            if (crewMember.tool.immunities.Contains(type)) return true;
        }
        else {
            return parentInherentImmunities.Contains(type);
        }
        return false;
    }

    /// <summary>
    /// The setter clamps to the range 0 to TotalMaxHealth(), mirrors changes to a linked entity and
    /// raises OnTakeDamage for drops. TotalMaxHealth runs before prevHealth is read, so any cap or
    /// gain it applies becomes the starting value. Example: health 80 of 100, setting 120 stores
    /// 100 with no event; setting 50 raises 30.
    /// </summary>
    public float health {
        get {
            return entityHealth;
        }
        set {
            //clamping the value between 0 and max health
            float realMaxHealth = TotalMaxHealth();
            float prevHealth = entityHealth;
            value = value < 0f ? 0f : value;
            value = value > realMaxHealth ? realMaxHealth : value;

            //making sure the entity actually has health and is not the damage entity
            if (parent != null && parent.healthLink != null) {
                if (value != entityHealth) {
                    // The linked entity's ForceHealth writes raw, with no clamp or event, so the
                    // mirror does not loop back.
                    parent.healthLink.actualStatics.ForceHealth(value);
                }
            }

            if (OnTakeDamage != null && value < prevHealth) {
                OnTakeDamage(prevHealth - value);
            }

            //finally, modify the value
            entityHealth = value;
        }
    }

    /// <summary>
    /// Raw write: no clamp, link sync or damage event.
    /// </summary>
    public void ForceHealth(float value) {
        entityHealth = value;
    }

    public float relativeHealth {
        get {
            // TotalMaxHealth is recomputed with its side effects; a max of 0 makes this float
            // division NaN or infinite.
            return entityHealth / TotalMaxHealth();
        }
    }

    //knowing whether or not the agent probably would be dying in a second, this is to perhaps preempt a max HP reaching of 0
    public void AddRecentDamage(float amount) {
        // Feeds both the 8 second damage-rate window and the running total for the current fight.
        DamageTimeStamp timeStamp = new DamageTimeStamp(amount);
        damageTimeStamps.Add(timeStamp);
        totalDamageTakenInThisCombat += amount;
    }

    /// <summary>
    /// True at or below a quarter of max health when two seconds at the current damage rate would
    /// use up what is left. Example: max 400, health 80 and 45 per second gives 90 ≥ 80, so true.
    /// </summary>
    public bool goingToDieSoon {
        get {
            float realMaxHealth = TotalMaxHealth();
            float healthCheck = realMaxHealth * 0.25f;
            return (health <= healthCheck && damageTakenPerSecond * 2f >= health);
        }
    }

    /// <summary>
    /// The rate is the damage of unexpired hits over the span from the oldest of them to now: both
    /// bounds start at Time.time and stamps are never newer. Example at time 14: hits of 30 at 10
    /// and 20 at 12 give 50 / 4 = 12.5. If every stamp has expired, or all were taken at the
    /// current time, the span is zero and the float division gives NaN or infinity.
    /// </summary>
    public void ProcessDamageTimeStamps() {
        // No hits: the rate is 0 and there is nothing to trim.
        if (damageTimeStamps.Count == 0) {
            damageTakenPerSecond = 0f;
            return;
        }

        //find the largest time and lowest time
        float largestTimeStamp = Time.time;
        float lowestTimeStamp = Time.time;

        //find the total damage taken as well
        float totalDamageTaken = 0f;

        //process the timestamps, and eliminate overdued ones
        for (int i = 0; i < damageTimeStamps.Count; i++) {
            //if its past the lifetime, remove it from the array
            if (Time.time > (damageTimeStamps[i].timeStamp + damageTimeStampLifetime)) {
                removedDamageTimeStamps.Add(damageTimeStamps[i]);
                continue;
            }

            totalDamageTaken += damageTimeStamps[i].damageTaken;

            //otherwise
            //see if it has the largest timestamp
            if (damageTimeStamps[i].timeStamp > largestTimeStamp) {
                largestTimeStamp = damageTimeStamps[i].timeStamp;
            }

            //see if its the lowest
            if (damageTimeStamps[i].timeStamp < lowestTimeStamp) {
                lowestTimeStamp = damageTimeStamps[i].timeStamp;
            }
        }

        //now find the amount of damage taken per second
        damageTakenPerSecond = totalDamageTaken / (largestTimeStamp - lowestTimeStamp);

        //clean up the removed timestamps
        foreach (DamageTimeStamp stamp in removedDamageTimeStamps) {
            // Expired hits are removed after the loop so indexing stays valid while iterating.
            damageTimeStamps.Remove(stamp);
        }
        removedDamageTimeStamps.Clear();
    }

    /// <summary>
    /// Resets the fight total and start time; the history lists are created on first use and kept
    /// across fights.
    /// </summary>
    public void StartGatheringCombatData() {
        totalDamageTakenInThisCombat = 0f;
        combatStartTimeStamp = Time.time;

        if (combatDamageList == null) {
            combatDamageList = new List<float>();
        }
        if (combatDurationList == null) {
            combatDurationList = new List<float>();
        }
    }

    /// <summary>
    /// Appends this fight's total and duration; before any start call the lists are null and
    /// nothing is stored.
    /// </summary>
    public void StopGatheringCombatData() {
        combatStopTimeStamp = Time.time;

        if (combatDamageList != null) {
            combatDamageList.Add(totalDamageTakenInThisCombat);
        }

        if (combatDurationList != null) {
            combatDurationList.Add(combatStopTimeStamp - combatStartTimeStamp);
        }
    }

    /// <summary>
    /// Mean damage per recorded fight, 0 when none are recorded.
    /// </summary>
    public float GetAverageDMGTakenInCombat() {
        float damageSum = 0f;
        if (combatDamageList != null && combatDamageList.Count != 0) {
            foreach(float damage in combatDamageList) {
                damageSum += damage;
            }
            return (damageSum /= combatDamageList.Count);
        }
        return 0f;
    }

    /// <summary>
    /// Mean fight length in seconds, 0 when none are recorded.
    /// </summary>
    public float GetAverageCombatDuration() {
        float durationSum = 0f;
        if (combatDurationList != null && combatDurationList.Count != 0) {
            foreach (float duration in combatDurationList) {
                durationSum += duration;
            }
            return (durationSum /= combatDurationList.Count);
        }
        return 0f;
    }

    public float morale {
        get {
            return entityMorale;
        }
    }

    //this return the AFFECTED amount not actual amount post-increase
    public float ModifyMorale(float amount) {
        // Returns the change that survived clamping: morale 90 of max 100 plus 25 ends at 100 and
        // returns 10.
        float prevMorale = entityMorale;
        float realMaxMorale = TotalMaxMorale();
        entityMorale += amount;

        if (entityMorale < 0f) {
            entityMorale = 0f;
        }
        else if (entityMorale > realMaxMorale) {
            entityMorale = realMaxMorale;
        }

        // Panic ends at 10% of max morale, e.g. 30 of 300, and the oldest panic effect is flagged.
        if (isPanicking && entityMorale >= 0.1f * realMaxMorale) {
            isPanicking = false;
            if(typeSortedStatusEffects[(int)StatusEffectType.panic].Count > 0) {
                typeSortedStatusEffects[(int)StatusEffectType.panic][0].toBeRemoved = true;
            }
        }

        return entityMorale - prevMorale;
    }

    public bool panicking {
        get {
            return isPanicking;
        }
    }

    public StatusModifyEffect strengthStatusEffect {
        get {
            return entityStrengthStatusEffect;
        }
    }

    public StatusModifyEffect strengthMultiplier {
        get {
            return entityStrengthMultiplier;
        }
    }

    /// <summary>
    /// NPCs take the parent's strength times the multiplier, without the additive container.
    /// Players sum base, gear and the additive, keep at least base with unwaverSelfImg, gain 25%
    /// below half health with contSecWind, and clamp negatives to 0 before the multiplier. Example:
    /// base 20, gear 5 and a -10 effect give 15, or 20 with the floor.
    /// </summary>
    public float ActualStrength() {
        if (isNPC) {
            return (float)entityStrengthMultiplier * parent.stats.strength;
        }
        else {
            float str = baseStats.strength +
                       crewMember.armor.actualStrength +
                       crewMember.helmet.actualStrength +
                       crewMember.tool.actualStrength +
                       strengthStatusEffect.value +
                       (crewMember.weapon != null ? crewMember.weapon.actualStrength : 0f) +
                       (crewMember.secondaryWeapon != null ? crewMember.secondaryWeapon.actualStrength : 0f);

            if (techTree.unwaverSelfImg.achieved) {
                str = str < baseStats.strength ? baseStats.strength : str;
            }

            //Combat dependent stats
            if(parent != null) {
                // Taken from Champions 2: Berzerk
                if (techTree.contSecWind.achieved && this.relativeHealth < 0.5f) {
                    // relativeHealth calls TotalMaxHealth, so this getter can also adjust health.
                    str = str * 1.25f;
                }
            }

            return str < 0f ? 0f : (float)entityStrengthMultiplier * str;
        }
    }

    public StatusModifyEffect agilityStatusEffect {
        get {
            return entityAgilityStatusEffect;
        }
    }

    public StatusModifyEffect agilityMultiplier {
        get {
            return entityAgilityMultiplier;
        }
    }

    /// <summary>
    /// Same pattern as strength without the low-health bonus: players sum base, gear and additive,
    /// unwaverSelfImg floors at base, and negatives clamp to 0.
    /// </summary>
    public float ActualAgility() {
        if (isNPC) {
            return (float)entityAgilityMultiplier * parent.stats.agility;
        }
        else {
            float agi = baseStats.agility +
                       crewMember.armor.actualAgility +
                       crewMember.helmet.actualAgility +
                       crewMember.tool.actualAgility +
                       agilityStatusEffect.value +
                       (crewMember.weapon != null ? crewMember.weapon.actualAgility : 0f) +
                       (crewMember.secondaryWeapon != null ? crewMember.secondaryWeapon.actualAgility : 0f);

            if (techTree.unwaverSelfImg.achieved) {
                agi = agi < baseStats.agility ? baseStats.agility : agi;
            }

            return agi < 0f ? 0f : (float)entityAgilityMultiplier * agi;
        }
    }

    public StatusModifyEffect speedStatusEffect {
        get {
            return entitySpeedStatusEffect;
        }
    }

    public StatusModifyEffect speedMultiplier {
        get {
            return entitySpeedMultiplier;
        }
    }

    //Speed = Actions (movement, sprint, crit)
    public float ActualSpeed() {
        // Same summing as agility; with enhSelfCon, any active negative effect adds a flat 15
        // after the floor, e.g. 30 becomes 45 before the multiplier.
        if (isNPC) {
            return (float)entitySpeedMultiplier * parent.stats.speed;
        }
        else {
            float spd = baseStats.speed +
                       crewMember.armor.actualSpeed +
                       crewMember.helmet.actualSpeed +
                       crewMember.tool.actualSpeed +
                       speedStatusEffect.value + 
                       (crewMember.weapon != null ? crewMember.weapon.actualSpeed : 0f) +
                       (crewMember.secondaryWeapon != null ? crewMember.secondaryWeapon.actualSpeed : 0f);

            if (techTree.unwaverSelfImg.achieved) {
                spd = spd < baseStats.speed ? baseStats.speed : spd;
            }

            if (techTree.enhanSelfCon.achieved && groupSortedStatusEffects[(int)StatusEffectGroup.negative].Count != 0) {
                spd += 15f;
            }

            return spd < 0f ? 0f : (float)entitySpeedMultiplier * spd;
        }
    }

    public StatusModifyEffect intelligenceStatusEffect {
        get {
            return entityIntelligenceStatusEffect;
        }
    }

    public StatusModifyEffect intelligenceMultiplier {
        get {
            return entityIntelligenceMultiplier;
        }
    }

    //Intelligence (hit failure, spell cast, honorbound)
    public float ActualIntelligence() {
        // Same pattern; feeds crit chance, drone and turret damage and the ability cooldown
        // factor.
        if (isNPC) {
            return (float)entityIntelligenceMultiplier * parent.stats.intelligence;
        }
        else {
            float int_ = baseStats.intelligence +
                       crewMember.armor.actualIntelligence +
                       crewMember.helmet.actualIntelligence +
                       crewMember.tool.actualIntelligence +
                       intelligenceStatusEffect.value + 
                       (crewMember.weapon != null ? crewMember.weapon.actualIntelligence : 0f) +
                       (crewMember.secondaryWeapon != null ? crewMember.secondaryWeapon.actualIntelligence : 0f);

            if (techTree.unwaverSelfImg.achieved) {
                int_ = int_ < baseStats.intelligence ? baseStats.intelligence : int_;
            }

            return int_ < 0f ? 0f : (float)entityIntelligenceMultiplier * int_;
        }
    }

    public StatusModifyEffect willpowerStatusEffect {
        get {
            return entityWillpowerStatusEffect;
        }
    }

    public StatusModifyEffect willpowerMultiplier {
        get {
            return entityWillpowerMultiplier;
        }
    }

    //Willpower (morale, first aid bonus, First Aider, Bookworm Talent)
    public float ActualWillpower() {
        // Same pattern; TotalMaxMorale multiplies this by 10 and by level.
        if (isNPC) {
            return (float)willpowerMultiplier * parent.stats.willpower;
        }
        else {
            float will = baseStats.willpower +
                       crewMember.armor.actualWillpower +
                       crewMember.helmet.actualWillpower +
                       crewMember.tool.actualWillpower +
                       willpowerStatusEffect.value +                       
                       (crewMember.weapon != null ? crewMember.weapon.actualWillpower : 0f) +
                       (crewMember.secondaryWeapon != null ? crewMember.secondaryWeapon.actualWillpower : 0f);

            if (techTree.unwaverSelfImg.achieved) {
                will = will < baseStats.willpower ? baseStats.willpower : will;
            }

            return will < 0f ? 0f : (float)willpowerMultiplier * will;
        }
    }

    public StatusModifyEffect staminaStatusEffect {
        get {
            return entityStaminaStatusEffect;
        }
    }

    public StatusModifyEffect staminaMultiplier {
        get {
            return entityStaminaMultiplier;
        }
    }

    //Stamina (health, healing cost, block chance, dodge chance)
    public float ActualStamina() {
        // Feeds max health and block amount; enemies with modifiers use a cached champion value
        // instead of their own stamina.
        if (isNPC) {
            if (parent is Enemy && ((Enemy)parent).modifiers.Count > 0) {
                // Computed once as the larger of the enemy's stamina and EnemyStatScaler at its
                // base level with 12, so later level changes do not reach it.
                if(cachedChampionStamina < 0f) {
                    //Champions should have at least 2.Level Stamina, this is due to formulas preventing some enemies to get above 2.0 Level Stam
                    cachedChampionStamina = Mathf.Max(parent.stats.stamina, ((Enemy) parent).EnemyStatScaler(parent.actualStatics.baseStats.level, 12));
                }
                return (float) staminaMultiplier * cachedChampionStamina;
            }
            return (float)staminaMultiplier * parent.stats.stamina;
        }
        else {
            float stam = baseStats.stamina +
                       crewMember.armor.actualStamina +
                       crewMember.helmet.actualStamina +
                       crewMember.tool.actualStamina +
                       staminaStatusEffect.value + 
                       (crewMember.weapon != null ? crewMember.weapon.actualStamina : 0f) +
                       (crewMember.secondaryWeapon != null ? crewMember.secondaryWeapon.actualStamina : 0f);

            if (techTree.unwaverSelfImg.achieved) {
                stam = stam < baseStats.stamina ? baseStats.stamina : stam;
            }

            return stam < 0f ? 0f : (float)staminaMultiplier * stam;
        }
    }

    public StatusModifyEffect movementSpeedStatusEffect {
        get {
            return entityMovementSpeedStatusEffect;
        }
    }

    public StatusModifyEffect movementSpeedMultiplier {
        get {
            return entityMovementSpeedMultiplier;
        }
    }

    /// <summary>
    /// Tetrodotoxin and nerve gas each multiply speed by 0.6 and stack, giving 0.36 together. Players
    /// start from 0.55 plus 0.45 per 100 speed and multiply in each gear bonus. For example, speed
    /// 100 with no gear gives 1.0.
    /// </summary>
    public float ActualMovementSpeed() {
        // Multiplies 0.6 per active slowing type before either branch; players also take 0.8 when
        // crippled and 1.2 with enhSelfCon under any negative effect.
        float m_MultiplierBeforeSpeed = 1f;
        if (typeSortedStatusEffects[(int)StatusEffectType.tetrodotoxin].Count != 0) {
            m_MultiplierBeforeSpeed *= 0.6f;
        }
        if (typeSortedStatusEffects[(int)StatusEffectType.nerveGas].Count != 0) {
            m_MultiplierBeforeSpeed *= 0.6f;
        }

        if (isNPC) {
            // NPC speed is base movement speed plus 0.45 per 100 speed, scaled by the multiplier
            // and the slows; a cloaked entity with an EnemyAbility_FastStealth tool usage moves
            // 2.5 times faster.
            float speed = (float)entityMovementSpeedMultiplier * m_MultiplierBeforeSpeed * (parent.stats.movementBaseSpeed + (parent.actualStatics.ActualSpeed() / 100f) * 0.45f);
            if (parent.cloaked && parent.GetToolUsage<EnemyAbility_FastStealth>() != null) {
                speed *= 2.5f;
            }
            // Sprint time check
            if (parent != null) {
                // Mathf.Lerp clamps its fraction, so speed reaches 2.7 once sprintTime is 0.8
                // seconds or more; e.g. speed 1.0 at 0.4 seconds gives 1.85.
                speed = Mathf.Lerp(speed, 2.7f, parent.sprintTime / 0.8f);
            }
            return speed;
        }
        else {
            float spd = (0.55f + ActualSpeed() / 100f * 0.45f) *
                                       (1 + crewMember.armor.actualMovementSpeed) *
                                       (1 + crewMember.helmet.actualMovementSpeed) *
                                       (1 + crewMember.tool.actualMovementSpeed) *
                                       (crewMember.weapon != null ? 1 + crewMember.weapon.actualMovementSpeed : 1) *
                                       (crewMember.secondaryWeapon != null ? 1 + crewMember.secondaryWeapon.actualMovementSpeed : 1);

            if (typeSortedStatusEffects[(int)StatusEffectType.crippled].Count != 0) {
                m_MultiplierBeforeSpeed *= 0.8f;
            }

            if (techTree.enhanSelfCon.achieved && groupSortedStatusEffects[(int)StatusEffectGroup.negative].Count != 0) {
                m_MultiplierBeforeSpeed *= 1.2f;
            }

            // The additive container enlarges the factor, not the speed: base 1.0 with a 0.6 slow,
            // multiplier 1 and additive 0.1 ends at 1.0 × 0.7 = 0.7; the floor keeps at least 0.1
            // before sprinting.
            spd *= m_MultiplierBeforeSpeed * (float)entityMovementSpeedMultiplier + entityMovementSpeedStatusEffect.value;
            spd = spd < 0.1f ? 0.1f : spd;
            
            // Sprint time check
            if (parent != null) {
                // Same sprint blend as NPCs, applied after the floor.
                spd = Mathf.Lerp(spd, 2.7f, parent.sprintTime / 0.8f);
            }
            return spd;
        }
    }

    public StatusModifyEffect hitRatingStatusEffect {
        get {
            return entityHitRatingStatusEffect;
        }
    }

    public StatusModifyEffect hitRatingMultiplier {
        get {
            return entityHitRatingMultiplier;
        }
    }

    /// <summary>
    /// NPC rating: 9 × agility / sqrt(agility / 2) + 12 per level, plus gear and the additive.
    /// Player rating: 9 × agility × sqrt(agility / 2) + 3 per level; e.g. agility 8 gives 9 × 8 × 2
    /// = 144, plus 15 at level 5.
    /// </summary>
    public float ActualHitRating(InventoryWeaponItem weapon) {
        if (isNPC) {
            float agility = ActualAgility();
            return (float)entityHitRatingMultiplier * (
                    9 * (agility / Mathf.Sqrt(agility / 2)) + (12 * baseStats.level) +
                    parent.armorActualStats.actualHitRating +
                    parent.helmetActualStats.actualHitRating +
                    weapon.actualHitRating +                     
                    parent.toolActualStats.actualHitRating +
                    hitRatingStatusEffect.value
                );
        }
        else {
            float m_MultiplierBeforeHit = 1f;
            float agility = ActualAgility();
            float hitRating = (
                    9f * (agility * Mathf.Sqrt(agility / 2)) + 3f * baseStats.level +
                    crewMember.armor.actualHitRating +
                    crewMember.helmet.actualHitRating +
                    weapon.actualHitRating + 
                    crewMember.tool.actualHitRating +
                    hitRatingStatusEffect.value
                ) * m_MultiplierBeforeHit;

            // Bonuses multiply in turn: ranged weapons 10% with compAidTarg, scout two-handers
            // 20%, and up to 10% with instictAiming after five stationary seconds, e.g. 2.5
            // seconds gives 5%.
            if (techTree.compAidTarg.achieved && !isNPC && !weapon.baseStats.isMelee) {
                hitRating *= 1.1f;
            }
            if (baseStats.characterClass == CharacterClass.scout && weapon.baseStats.isTwoHanded) {
                hitRating *= 1.2f;
            }
            if (parent != null && !parent.walking && techTree.instictAiming.achieved) {
                hitRating *= 1 + 0.1f * Mathf.Clamp01(parent.hasBeenStationary / 5f);
            }

            return (float)entityHitRatingMultiplier * hitRating;
        }
    }

    public StatusModifyEffect reloadTimeStatusEffect {
        get {
            return entityReloadTimeStatusEffect;
        }
    }

    public StatusModifyEffect reloadTimeMultiplier {
        get {
            return entityReloadTimeMultiplier;
        }
    }

    /// <summary>
    /// Nerve gas multiplies reload time by 0.6, which makes reloads shorter. Speed takes off
    /// speed/70 seconds for NPCs and speed/40 for players, before the multiplier. With high speed
    /// and a short base reload, the result can go negative.
    /// </summary>
    public float TotalReloadTime(InventoryWeaponItem weapon) {
        float m_MultiplierBeforeReload = (float)entityReloadTimeMultiplier;
        if (typeSortedStatusEffects[(int)StatusEffectType.nerveGas].Count != 0) {
            m_MultiplierBeforeReload *= 0.6f;
        }

        if (isNPC) {
            return m_MultiplierBeforeReload * ((1f + weapon.actualReloadTime) * weapon.baseStats.reloadTime - parent.actualStatics.ActualSpeed() / 70f);
        }
        else {
            // Player path: an automatic reloader cuts the time, medics take 20% longer, gear
            // multiplies the base time, speed is subtracted, the additive is added, and engineers
            // with mechanoArm on special or projectile weapons get 0.8. Example: base 2 s, no
            // gear, speed 20 and multiplier 1 give 2 − 0.5 = 1.5 s.
            bool hasAutoReload = crewMember.tool.usageContainer != null && crewMember.tool.usageContainer.type == ToolUsage.automatic_reload;
            // An automatic reloader with reloadTimeMultiplier 0.3 leaves 70% of the time.
            float percMultiplier = hasAutoReload ? 1 - ((AutomaticReloader)crewMember.tool.usageContainer).reloadTimeMultiplier : 1;
            percMultiplier *= m_MultiplierBeforeReload;

            if (baseStats.characterClass == CharacterClass.medic) {
                percMultiplier *= 1.2f;
            }

            float time = (1f + crewMember.armor.actualReloadTime) *
                            (1 + crewMember.helmet.actualReloadTime) *
                            (1 + crewMember.tool.actualReloadTime) *
                            (1 + weapon.actualReloadTime) * weapon.baseStats.reloadTime;

            // mechanoArm is read from TechTree.local, not from this entity's techTree.
            float mechanoMultiplier = baseStats.characterClass == CharacterClass.engineer && (weapon.baseStats.weaponType == WeaponItem.Type.special || weapon.baseStats.weaponType == WeaponItem.Type.projectile) && TechTree.local.mechanoArm.achieved ? 0.8f : 1f;

            return (percMultiplier * (time - ActualSpeed() / 40f) + reloadTimeStatusEffect.value) * mechanoMultiplier;
        }
    }

    public StatusModifyEffect clipSizeStatusEffect {
        get {
            return entityClipSizeStatusEffect;
        }
    }

    public StatusModifyEffect clipSizeMultiplier {
        get {
            return entityClipSizeMultiplier;
        }
    }

    /// <summary>
    /// Players add gear clip bonuses to the multiplier rather than multiplying by them: multiplier
    /// 1 and armor 0.2 give 1.2 × a 10 round clip = 12, before the additive.
    /// </summary>
    public float TotalClipSize(InventoryWeaponItem weapon) {
        /*enemies do not have clips*/
        if (isNPC) {
            return (float)entityClipSizeMultiplier * weapon.actualClipSize + clipSizeStatusEffect.value;
        }
        /*for everything else*/
        else {
            return ((float)entityClipSizeMultiplier + crewMember.armor.actualClipSize + crewMember.helmet.actualClipSize + crewMember.tool.actualClipSize) * weapon.actualClipSize + clipSizeStatusEffect.value;
        }
    }

    public StatusModifyEffect fireRateStatusEffect {
        get {
            return entityFireRateStatusEffect;
        }
    }

    public StatusModifyEffect fireRateMultiplier {
        get {
            return entityFireRateMultiplier;
        }
    }

    /// <summary>
    /// Slows multiply 0.6 each; haste auras multiply by 1 + haste and then by 1 + the aura effect
    /// bonus; player turrets gain the owner's multiturret bonus.
    /// </summary>
    public float TotalFireRate(InventoryWeaponItem weapon) {
        float m_MultiplierBeforeFireRate = (float)entityFireRateMultiplier;
        if (typeSortedStatusEffects[(int)StatusEffectType.tetrodotoxin].Count != 0) {
            m_MultiplierBeforeFireRate *= 0.6f;
        }
        if (typeSortedStatusEffects[(int)StatusEffectType.nerveGas].Count != 0) {
            m_MultiplierBeforeFireRate *= 0.6f;
        }
        if (typeSortedStatusEffects[(int)StatusEffectType.hasteAura].Count != 0 && typeSortedStatusEffects[(int)StatusEffectType.hasteAuraChild].Count != 0) {
            // With both the aura and its child present, only the larger haste counts: 0.2 and 0.3
            // give × 1.3, then × (1 + aura bonus).
            m_MultiplierBeforeFireRate *= Mathf.Max(1f + ((SE_HasteFieldAura)typeSortedStatusEffects[(int)StatusEffectType.hasteAura][0]).haste, 1f + ((SE_HasteFieldAuraChild)typeSortedStatusEffects[(int)StatusEffectType.hasteAuraChild][0]).haste);
            m_MultiplierBeforeFireRate *= 1 + TotalAuraEffectMultiplier();
        }
        else if (typeSortedStatusEffects[(int)StatusEffectType.hasteAuraChild].Count != 0) {
            m_MultiplierBeforeFireRate *= 1f + ((SE_HasteFieldAuraChild)typeSortedStatusEffects[(int)StatusEffectType.hasteAuraChild][0]).haste;
            m_MultiplierBeforeFireRate *= 1 + TotalAuraEffectMultiplier();
        }
        else if (typeSortedStatusEffects[(int)StatusEffectType.hasteAura].Count != 0) {
            m_MultiplierBeforeFireRate *= 1f + ((SE_HasteFieldAura)typeSortedStatusEffects[(int)StatusEffectType.hasteAura][0]).haste;
            m_MultiplierBeforeFireRate *= 1 + TotalAuraEffectMultiplier();
        }


        if (parent != null && parent.IsType(GameEntityType.turret) && parent.owner != null && !parent.owner.isNPC) {
            if (parent.owner.tool.type == ToolUsage.multiturret) {
                // A turret whose player owner holds a multiturret tool scales by its
                // fireRateBonus, e.g. 0.25 gives 25% more.
                m_MultiplierBeforeFireRate *= 1 + ((MultiTurretTool)parent.owner.tool).fireRateBonus;
            }
        }

        //Enemies don't have actual weapon usage or skills as of now, use default finishing statics
        if (isNPC) {
            return m_MultiplierBeforeFireRate * weapon.actualFireRate;
        }
        else {
            if (weapon.baseStats.isMelee) {
                // Melee speed is added to the multiplier, e.g. speed 26 adds 0.2.
                m_MultiplierBeforeFireRate += ActualSpeed() / 130f;
            }

            float mechanoMultiplier = baseStats.characterClass == CharacterClass.engineer && (weapon.baseStats.weaponType == WeaponItem.Type.special || weapon.baseStats.weaponType == WeaponItem.Type.projectile) && TechTree.local.mechanoArm.achieved ? 0.8f : 1f;

            // Gear and weapon rates are summed with the additive before the multipliers.
            return (crewMember.armor.actualFireRate + crewMember.helmet.actualFireRate +
                                    crewMember.tool.actualFireRate + weapon.actualFireRate + fireRateStatusEffect.value) * m_MultiplierBeforeFireRate * mechanoMultiplier;
        }
    }

    public StatusModifyEffect critChanceStatusEffect {
        get {
            return entityCritChanceStatusEffect;
        }
    }

    public StatusModifyEffect critChanceMultiplier {
        get {
            return entityCritChanceMultiplier;
        }
    }

    /// <summary>
    /// Chance = x / (x + 30.000708 − 0.0007070707 × level), where x = (1.01 − 0.01 × level) ×
    /// intelligence × (1 + rating / 1000). Example: level 1, intelligence 30 and no rating give x =
    /// 30 and about 0.5.
    /// </summary>
    public float TotalCritChance(InventoryWeaponItem weapon) {
        /*crit chance for enemies*/
        if (isNPC) {
            float finalCritRating = parent.armorActualStats.actualCritRating +
                                parent.helmetActualStats.actualCritRating +
                                parent.toolActualStats.actualCritRating + weapon.actualCritRating +
                                critChanceStatusEffect.value;

            //Handling resting crit rating on a scale of int, here very crudely modelled on fairly low crit rating expectancy 
            float critIntMod = (1 + finalCritRating / 1000) / 1;
            float multiIntValue = (1.01f - 0.01f * parent.stats.level) * (parent.stats.intelligence * critIntMod);

            return (float)entityCritChanceMultiplier * (multiIntValue / (multiIntValue + (30.000708f - 0.0007070707f * parent.stats.level)));
        }
        /*crit chance for player entities (includes drones, turrets, decoys, basically almost everything else)*/
        else {

            float finalCritRating = crewMember.armor.actualCritRating +
                                   crewMember.helmet.actualCritRating +
                                   crewMember.tool.actualCritRating + weapon.actualCritRating +
                                   critChanceStatusEffect.value;
            // A laser scope adds its critBonus to the rating; scouts then gain 15% with advAnaTra
            // and 20% with two-handers.
            if (crewMember.tool.usageContainer != null && crewMember.tool.usageContainer.type == ToolUsage.laser_scope) {
                finalCritRating += ((LaserScope)crewMember.tool.usageContainer).critBonus;
            }
            if(techTree.advAnaTra.achieved && baseStats.characterClass == CharacterClass.scout) {
                finalCritRating *= 1.15f;
            }

            if (baseStats.characterClass == CharacterClass.scout && weapon.baseStats.isTwoHanded) {
                finalCritRating *= 1.2f;
            }

            float weaponBasedCrit = 1f;

            // Dual-wielding marines get 10% more final chance.
            if (baseStats.characterClass == CharacterClass.marine && parent != null && parent.dualWielding) {
                weaponBasedCrit *= 1.1f;
            }

            //Handling resting crit rating on a scale of int, here very crudely modelled on fairly low crit rating expectancy 
            float critIntMod = 1 + (finalCritRating / 1000) / 1;
            float multiIntValue = (1.01f - 0.01f * baseStats.level) * (ActualIntelligence() * critIntMod);

            return weaponBasedCrit * (float)entityCritChanceMultiplier * (multiIntValue / (multiIntValue + (30.000708f - 0.0007070707f * crewMember.stats.level)));
        }
    }

    public StatusModifyEffect critMultStatusEffect {
        get {
            return entityCritMultStatusEffect;
        }
    }

    public StatusModifyEffect critMultMultiplier {
        get {
            return entityCritMultMultiplier;
        }
    }

    /// <summary>
    /// The NPC factor starts at 1 and the player factor at 0.5, each plus gear and the additive,
    /// times the multiplier.
    /// </summary>
    public float TotalCritDmgMult(InventoryWeaponItem weapon) {
        /*crit multi for enemies*/
        if (isNPC) {
            return (float)entityCritMultMultiplier * (1 + parent.armorActualStats.actualCritDmgMult +
                                    parent.helmetActualStats.actualCritDmgMult +
                                    parent.toolActualStats.actualCritDmgMult + weapon.actualCritDmgMult +
                                    critMultStatusEffect.value);
        }
        else {
            /*For player*/
            return (float)entityCritMultMultiplier * (0.5f + crewMember.armor.actualCritDmgMult +
                                   crewMember.helmet.actualCritDmgMult +
                                   crewMember.tool.actualCritDmgMult + weapon.actualCritDmgMult +
                                   critMultStatusEffect.value);
        }
    }

    public StatusModifyEffect moralStatusEffect {
        get {
            return entityMoralStatusEffect;
        }
    }

    public StatusModifyEffect moralMultiplier {
        get {
            return entityMoralMultiplier;
        }
    }

    //Morale is based directly on Willpower and Level, after testing amazingly stable at this numbers
    public float TotalMaxMorale() {

        /*for enemies*/
        if (isNPC) {
            // Example: willpower 10 at level 3 gives 300 before the multiplier; players add gear
            // morale and the additive inside it.
            return (float)entityMoralMultiplier * ActualWillpower() * 10f * baseStats.level;
        }
        /*for evereything else (including objects like drones, turrets, and decoys)*/
        else {

            return (float)entityMoralMultiplier * (ActualWillpower() * 10f * baseStats.level +
                                   crewMember.armor.actualMoral +
                                   crewMember.helmet.actualMoral +
                                   crewMember.tool.actualMoral + moralStatusEffect.value +
                                   (crewMember.weapon != null ? crewMember.weapon.actualMoral : 0f) +
                                   (crewMember.secondaryWeapon != null ? crewMember.secondaryWeapon.actualMoral : 0f));
        }
    }

    public StatusModifyEffect rangeStatusEffect {
        get {
            return entityRangeStatusEffect;
        }
    }

    public StatusModifyEffect rangeMultiplier {
        get {
            return entityRangeMultiplier;
        }
    }

    /// <summary>
    /// NPCs scale the weapon range by its own bonus only; players multiply all gear range bonuses
    /// and add the additive after the multiplier.
    /// </summary>
    public float TotalRange(InventoryWeaponItem weapon) {

        if (isNPC) {
            return (float)entityRangeMultiplier * (1f + weapon.actualRange) * weapon.baseStats.weaponRange;
        }
        else {
            float dist = (1f + crewMember.armor.actualRange) *
                                    (1 + crewMember.helmet.actualRange) *
                                    (1 + crewMember.tool.actualRange) *
                                    (1 + weapon.actualRange) * weapon.baseStats.weaponRange;

            return (float)entityRangeMultiplier * dist + rangeStatusEffect.value;
        }
    }

    public StatusModifyEffect toolUsageMultiplierStatusEffect {
        get {
            return entityToolUsageMultiplierStatusEffect;
        }
    }

    public StatusModifyEffect toolUsageMultiplierMultiplier {
        get {
            return entityToolUsageMultiplierMultiplier;
        }
    }

    /// <summary>
    /// Each gear slot reduces the factor multiplicatively, speed takes off speed/300, and light
    /// armor with bioenhElastFab gives 0.8 more. Example: armor 0.1 and speed 30 give 0.9 × 0.9 =
    /// 0.81. Speed 300 or more leaves only the additive, which the clamp keeps at 0.01 or more.
    /// </summary>
    public float TotalToolUsageMultiplier() {
        if (isNPC) {
            return (float)toolUsageMultiplierMultiplier * (1f - parent.weapon.actualStats.actualToolUsageMultiplier);
        }
        else {
            float useMultiplier = (1 - crewMember.armor.actualToolUsageMultiplier) *
                                  (1 - crewMember.helmet.actualToolUsageMultiplier) *
                                  (1 - crewMember.tool.actualToolUsageMultiplier) *
                                  (1 - crewMember.weapon.actualToolUsageMultiplier) *
                                  (1 - crewMember.secondaryWeapon.actualToolUsageMultiplier);

            //Hook to speed for Free hands 
            float speedMultiplier = 1f - ActualSpeed() / 300f;
            if (techTree.bioenhElastFab.achieved && crewMember.armor.baseStats.armorType == ArmorType.light) {
                useMultiplier *= 0.8f;
            }

            return Mathf.Clamp((float)toolUsageMultiplierMultiplier * useMultiplier * speedMultiplier + toolUsageMultiplierStatusEffect.value, 0.01f, 1000f);
        }
    }

    public StatusModifyEffect abilityCDMultiplierStatusEffect {
        get {
            return entityAbilityCDMultiplierStatusEffect;
        }
    }

    public StatusModifyEffect abilityCDMultiplierMultiplier {
        get {
            return entityAbilityCDMultiplierMultiplier;
        }
    }

    /// <summary>
    /// Same shape as the tool factor, with intelligence/300 in place of speed: intelligence 60
    /// takes off 20%.
    /// </summary>
    public float TotalAbilityCDMultiplier() {
        if (isNPC) {
            return (float)abilityCDMultiplierMultiplier * (1f - parent.weapon.actualStats.actualAbilityCDMultiplier);
        }
        else {

            float reductionMultiplier = (1 - crewMember.armor.actualAbilityCDMultiplier) *
                                     (1 - crewMember.helmet.actualAbilityCDMultiplier) *
                                     (1 - crewMember.tool.actualAbilityCDMultiplier) *
                                     (1 - crewMember.weapon.actualAbilityCDMultiplier) *
                                     (1 - crewMember.secondaryWeapon.actualAbilityCDMultiplier);

            //Hook to intelligence
            float intMultiplier = 1f - ActualIntelligence() / 300f;

            return Mathf.Clamp((float)abilityCDMultiplierMultiplier * reductionMultiplier * intMultiplier + abilityCDMultiplierStatusEffect.value, 0.01f, 1000f);
        }
    }

    public StatusModifyEffect armorStatusEffect {
        get {
            return entityArmorStatusEffect;
        }
    }

    public StatusModifyEffect armorMultiplier {
        get {
            return entityArmorMultiplier;
        }
    }

    /// <summary>
    /// Each active stack costs a share of armor: corrosion 5% for NPCs and 1% for players, burning
    /// 8%, radiation 10%, with the total floored at 0. Example: two burning stacks and one
    /// radiation stack leave 1 − 0.16 − 0.1 = 0.74.
    /// </summary>
    public float TotalArmor() {
        /****Enemies******/
        if (isNPC) {

            float enArmor = parent.armorActualStats.actualArmor;
            float helmetArmor = parent.helmetActualStats.actualArmor;
            float weaponArmor = parent.weapon.actualStats.actualArmor;
            float corrosionMult = 0f;
            float radiationMult = 0f;
            float fireMult = 0f;

            for (int i = 0; i < typeSortedStatusEffects[(int) StatusEffectType.polyoxidizing_jackets].Count; i++) {
                corrosionMult += 0.05f;
            }
            for (int i = 0; i < typeSortedStatusEffects[(int) StatusEffectType.radiationPoisoning].Count; i++) {
                radiationMult += 0.1f;
            }
            for (int i = 0; i < typeSortedStatusEffects[(int) StatusEffectType.burning].Count; i++) {
                fireMult += 0.08f;
            }

            // Example: 100 gear armor with three corrosion stacks keeps 85 before the multiplier.
            float enfinalArmor = (float)armorMultiplier * ((enArmor + helmetArmor + weaponArmor + armorStatusEffect.value) * (1f - corrosionMult - fireMult - radiationMult));
            if (enfinalArmor < 0f) {
                enfinalArmor = 0f;
            }
            return enfinalArmor;
        }
        /******Player*******/
        else {
            float armor = crewMember.armor.actualArmor;

            //Vanguard XI
            if (baseStats.characterClass == CharacterClass.vanguard && crewMember.tool != null && crewMember.tool.usageContainer != null && crewMember.tool.usageContainer.type == ToolUsage.assault_frame) {
                // Vanguards with an assault frame add its armorBonus to body armor before any
                // multiplier.
                armor += ((AssaultFrame)crewMember.tool.usageContainer).armorBonus;
            }

            float helmet = crewMember.helmet.actualArmor;
            float weapon = crewMember.weapon.actualArmor + crewMember.secondaryWeapon.actualArmor;
            float tool = crewMember.tool.actualArmor;

            float additiveBuff = techTree.marine_XIII.achieved && baseStats.characterClass == CharacterClass.marine ? 1.2f : 1f;

            float corrosionMult = 0f;
            float fireMult = 0f;
            float radiationMult = 0f;

            for (int i = 0; i < typeSortedStatusEffects[(int) StatusEffectType.polyoxidizing_jackets].Count; i++) {
                corrosionMult += 0.01f;
            }
            for (int i = 0; i < typeSortedStatusEffects[(int) StatusEffectType.burning].Count; i++) {
                fireMult += 0.08f;
            }
            for (int i = 0; i < typeSortedStatusEffects[(int) StatusEffectType.radiationPoisoning].Count; i++) {
                radiationMult += 0.1f;
            }

            float multiplierBeforeArmor = 1f;
            if (typeSortedStatusEffects[(int) StatusEffectType.oxidelayers].Count > 0) {
                multiplierBeforeArmor = 1.25f;
            }

            // The marine talent scales gear armour only. The additive effect is added outside that
            // factor, and oxidelayers multiply the total by 1.25.
            float finalArmor = (float)armorMultiplier * ((additiveBuff * (armor + helmet + weapon + tool) + armorStatusEffect.value) * (1f - corrosionMult - fireMult - radiationMult) * multiplierBeforeArmor);
            if (crewMember.tool != null && crewMember.tool.usageContainer != null && crewMember.tool.usageContainer.type == ToolUsage.assault_frame) {
                // Any wearer of an assault frame gets 20% more final armor with vanguard_XI,
                // applied after every other factor.
                finalArmor *= techTree.vanguard_XI.achieved ? 1.2f : 1f;
            }
            if (finalArmor < 0f) {
                finalArmor = 0f;
            }

            return finalArmor;
        }
    }

    public StatusModifyEffect fireResStatusEffect {
        get {
            return entityFireResStatusEffect;
        }
    }

    public StatusModifyEffect fireResMultiplier {
        get {
            return entityFireResMultiplier;
        }
    }

    /// <summary>
    /// NPC resistance is the armor and helmet values only, without the additive; players include
    /// it.
    /// </summary>
    public float TotalFireResistance() {
        if (isNPC) {

            return (float)entityFireResMultiplier * (parent.armorActualStats.actualFireResistance + parent.helmetActualStats.actualFireResistance);
        }

        return (float)entityFireResMultiplier * (crewMember.armor.actualFireResistance + crewMember.helmet.actualFireResistance + fireResStatusEffect.value);
    }

    public StatusModifyEffect corrResStatusEffect {
        get {
            return entityCorrResStatusEffect;
        }
    }

    public StatusModifyEffect corrResMultiplier {
        get {
            return entityCorrResMultiplier;
        }
    }

    public float TotalCorrosionResistance() {
        if (isNPC) {

            return (float)entityCorrResMultiplier * (parent.armorActualStats.actualCorrosionResistance + parent.helmetActualStats.actualCorrosionResistance);
        }

        return (float)entityCorrResMultiplier * (crewMember.armor.actualCorrosionResistance + crewMember.helmet.actualCorrosionResistance + corrResStatusEffect.value);
    }

    public StatusModifyEffect radResStatusEffect {
        get {
            return entityRadResStatusEffect;
        }
    }

    public StatusModifyEffect radResMultiplier {
        get {
            return entityRadResMultiplier;
        }
    }

    public float TotalRadiationResistance() {
        if (isNPC) {

            return (float)radResMultiplier * (parent.armorActualStats.actualRadiationResistance + parent.helmetActualStats.actualRadiationResistance);
        }

        return (float)radResMultiplier * (crewMember.armor.actualRadiationResistance + crewMember.helmet.actualRadiationResistance + radResStatusEffect.value);
    }

    /// <summary>
    /// Party-size damage scaling; player-owned turrets, drones and decoys get 1. Example for four
    /// crew with actualASSLevel converting to 5, before the level bonus: 1 + 0.25 × 16 / 36 × 0.32
    /// ≈ 1.036, × 0.7, × 0.8, × 1.043 ≈ 0.605. A count of 0 matches no table row and keeps the
    /// factor.
    /// </summary>
    private float CharacterCountMultiplier() {
        if ((parent.IsType(GameEntityType.turret) || parent.IsType(GameEntityType.drone) || parent.IsType(GameEntityType.decoy)) && parent.owner != null && !parent.owner.isNPC) {
            return 1f;
        }
        float assMulti = 1f + 0.25f * (MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount * MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount) / 36f * 0.32f;
        // The table shrinks small parties most: 0.3 for one crew member up to 0.9 for six or more.
        if (MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount == 1) { assMulti *= 0.3f ; }
        else if (MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount == 2) { assMulti *= 0.5f ; }
        else if (MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount == 3) { assMulti *= 0.6f ; }
        else if (MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount == 4) { assMulti *= 0.7f ; }
        else if (MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount == 5) { assMulti *= 0.8f ; }
        else if (MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount >= 6) { assMulti *= 0.9f; }

        assMulti *= 0.8f;

        // The exponent is clamped to 0 through 9, so this step ranges from 1 to about 1.46.
        assMulti *= Mathf.Pow(1.043f, (int) Mathf.Clamp(MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount - 3 + (int)Singleton<SettingsManager>.instance.actualASSLevel - 5, 0, 9));

        // NPC levels above 10 scale up to 1.375 at level 20; levels 1 to 5 get fixed boosts from
        // 2.5 down to 1.1, and 6 to 10 none.
        if (parent.isNPC) {
            // Endless mode
            if(baseStats.level > 10) {
                int clampedLevel = Mathf.Clamp(baseStats.level, 10, 20);
                assMulti *= 1 + 0.75f * ((clampedLevel - 10) / 20f);
            }
            else {
                if (baseStats.level == 1) { assMulti *= 2.5f; }
                if (baseStats.level == 2) { assMulti *= 2f; }
                if (baseStats.level == 3) { assMulti *= 1.6f; }
                if (baseStats.level == 4) { assMulti *= 1.3f; }
                if (baseStats.level == 5) { assMulti *= 1.1f; }
            }
        }

        return assMulti;
    }

    /// <summary>
    /// Frame cache: the frame of the last computation is stored, so repeated damage queries in one
    /// frame reuse the value and the room scan runs at most once per frame.
    /// </summary>
    private int damageTechMultiplierLastFrameUpdated = -1;
    private float cachedDamageTechMultiplier = 1f;
    private float DamageTechMultiplier() {
        if(damageTechMultiplierLastFrameUpdated != Time.frameCount) {
            float fVal = 1f;
            // Compe Drone Turrets
            if (parent != null) {
                // Owner talents: engineer_XX gives player-owned drones and turrets 20%, scout_XVII
                // gives player-owned decoys 30%.
                if (parent.IsType(GameEntityType.drone) || parent.IsType(GameEntityType.turret)) {
                    if (parent.owner != null && !parent.owner.isNPC && parent.owner.techs.engineer_XX.achieved) {
                        fVal *= 1.2f;
                    }
                }
                if (parent.IsType(GameEntityType.decoy)) {
                    if (parent.owner != null && !parent.owner.isNPC && parent.owner.techs.scout_XVII.achieved) {
                        fVal *= 1.3f;
                    }
                }
                // Scouts with scout_XII gain 15% when no hostile entity in the room is within 1.5
                // units horizontally; only the x distance is compared.
                if (!parent.isNPC && baseStats.characterClass == CharacterClass.scout && parent.techs.scout_XII.achieved) {

                    bool enemyClose = false;
                    parent.currentRoom.ForEachEntity((e) => {
                        if (!e.IsFriendly(parent)) {
                            if (Mathf.Abs(e.transform.position.x - parent.transform.position.x) < 1.5f) {
                                enemyClose = true;
                            }
                        }
                    }, true, true);
                    if (!enemyClose) {
                        fVal *= 1.15f;
                    }
                }
            }

            cachedDamageTechMultiplier = fVal;
            damageTechMultiplierLastFrameUpdated = Time.frameCount;

            return fVal;
        }
        else {
            return cachedDamageTechMultiplier;
        }
        
    }

    public StatusModifyEffect fireDmgStatusEffect {
        get {
            return entityFireDmgStatusEffect;
        }
    }

    public StatusModifyEffect fireDmgMultiplier {
        get {
            return entityFireDmgMultiplier;
        }
    }

    /// <summary>
    /// NPC elemental damage is the summed gear and additive fire damage times party scaling and the
    /// tech factor.
    /// </summary>
    public float TotalFireDmg(InventoryWeaponItem weapon) {
        if (isNPC) {
            float finalMultiAss = CharacterCountMultiplier() * DamageTechMultiplier();
            return (float)entityFireDmgMultiplier * (parent.armorActualStats.actualFireDmg +
                                (parent.helmetActualStats.actualFireDmg) +
                                 (parent.toolActualStats.actualFireDmg) +
                                 (weapon.actualFireDmg) + fireDmgStatusEffect.value) * (finalMultiAss);
        }
        else {
            // The player fire damage factor is built from the fire damage-multiplier fields.
            // It then adds the general damage bonus and subtracts the medic tool
            // penalty, with a floor of 0.001 so damage never becomes zero or negative.
            float finalBuff = 1 + crewMember.armor.actualFireDmgMult + crewMember.helmet.actualFireDmgMult + crewMember.tool.actualFireDmgMult + weapon.actualFireDmgMult;
            finalBuff += TotalDamageBonus(weapon);
            // Example: 1 + 0.2 gear + 0.1 damage bonus − 0.75 medic penalty = 0.55.
            finalBuff -= GetMedicToolDamageReductionMult();
            if (finalBuff < 0.001f) {
                finalBuff = 0.001f;
            }
            return (float)entityFireDmgMultiplier * (crewMember.armor.actualFireDmg +
                                (crewMember.helmet.actualFireDmg) +
                                 (crewMember.tool.actualFireDmg) +
                                 (weapon.actualFireDmg) + fireDmgStatusEffect.value) * (DamageTechMultiplier()) * finalBuff;
        }
    }

    /// <summary>
    /// Transfers a share of a rolled hit as fire: the summed gear fractions times a random value
    /// between TotalMinDmg and TotalMaxDmg, so the full damage computation runs; a non-positive
    /// share gives 0.
    /// </summary>
    public float TotalFireDmgTransference(InventoryWeaponItem weapon) {
        if (!isNPC) {
            float transDmg = crewMember.armor.actualFireDmgTransf + crewMember.helmet.actualFireDmgTransf + crewMember.tool.actualFireDmgTransf + weapon.actualFireDmgTransf;
            if (transDmg > 0) {
                transDmg *= UnityEngine.Random.Range(TotalMinDmg(weapon), TotalMaxDmg(weapon));
            }
            else {
                transDmg = 0;
            }
            return transDmg;
        }
        else {
            return 0;
        }
    }

    /// <summary>
    /// Bonus factor returned as 1 plus the gear sum; weapon may be null.
    /// </summary>
    public float TotalRangedDmgBonus(InventoryWeaponItem weapon) {
        if (!isNPC) {
            float retu = 1 + (crewMember.armor.actualRangedDmgBonus + crewMember.helmet.actualRangedDmgBonus + crewMember.tool.actualRangedDmgBonus + (weapon != null ? weapon.actualRangedDmgBonus : 0));
            return retu;
        }
        else {
            return 1;
        }
    }

    public float TotalAntiAirBonus(InventoryWeaponItem weapon) {
        if (!isNPC) {
            float retu = 1 + (crewMember.armor.actualAntiAirBonus + crewMember.helmet.actualAntiAirBonus + crewMember.tool.actualAntiAirBonus + (weapon != null ? weapon.actualAntiAirBonus : 0));
            return retu;
        }
        else {
            return 1;
        }
    }

    /// <summary>
    /// Additive bonus folded into the elemental, minimum and maximum damage factors; dual-wielding
    /// marines lose 0.25.
    /// </summary>
    public float TotalDamageBonus(InventoryWeaponItem weapon) {
        if (!isNPC) {
            float retu = (crewMember.armor.actualDamageBonus + crewMember.helmet.actualDamageBonus + crewMember.tool.actualDamageBonus + (weapon != null ? weapon.actualDamageBonus : 0));
            if(crewMember.stats.characterClass == CharacterClass.marine && crewMember.dualWielding) {
                retu -= 0.25f;
            }

            return retu;
        }
        else {
            return 0;
        }
    }

    /// <summary>
    /// Added directly to the speed-based block chance in TotalBlockChance.
    /// </summary>
    public float TotalBlockChanceBonus() {
        if (!isNPC) {
            float retu = (crewMember.armor.actualBlockChance + crewMember.helmet.actualBlockChance + crewMember.tool.actualBlockChance + (crewMember.weapon != null ? crewMember.weapon.actualBlockChance : 0) + (crewMember.secondaryWeapon != null ? crewMember.secondaryWeapon.actualBlockChance : 0));
            return retu;
        }
        else {
            return 0;
        }
    }

    /// <summary>
    /// Added to the shield block amount in TotalBlockAmount.
    /// </summary>
    public float TotalBlockAmountBonus() {
        if (!isNPC) {
            float retu = (crewMember.armor.actualBlockAmount + crewMember.helmet.actualBlockAmount + crewMember.tool.actualBlockAmount + (crewMember.weapon != null ? crewMember.weapon.actualBlockAmount : 0) + (crewMember.secondaryWeapon != null ? crewMember.secondaryWeapon.actualBlockAmount : 0));
            return retu;
        }
        else {
            return 0;
        }
    }

    /// <summary>
    /// Added straight onto armor mitigation in ArmorDamageMitigation.
    /// </summary>
    public float TotalDamageReductionBonus() {
        if (!isNPC) {
            float retu = crewMember.armor.actualDmgReductionBonus + crewMember.helmet.actualDmgReductionBonus + crewMember.tool.actualDmgReductionBonus + (crewMember.weapon != null ? crewMember.weapon.actualDmgReductionBonus : 0) + (crewMember.secondaryWeapon != null ? crewMember.secondaryWeapon.actualDmgReductionBonus : 0);
            return retu;
        }
        else {
            return 0;
        }
    }

    /// <summary>
    /// Healing bonus summed over all five gear slots, 0 for NPCs.
    /// </summary>
    public float TotalHealingBonus() {
        if (!isNPC) {
            float retu = (crewMember.armor.actualHealingBonus + crewMember.helmet.actualHealingBonus + crewMember.tool.actualHealingBonus + (crewMember.weapon != null ? crewMember.weapon.actualHealingBonus : 0) + (crewMember.secondaryWeapon != null ? crewMember.secondaryWeapon.actualHealingBonus : 0));
            return retu;
        }
        else {
            return 0;
        }
    }

    /// <summary>
    /// Owner intelligence times 8, added to player drones' and turrets' damage; intelligence 15
    /// adds 120.
    /// </summary>
    public float DroneTurretDmgIntBonus() {
        return ActualIntelligence() * 8f;
    }

    /// <summary>
    /// Sums the gear slots' drone damage bonus; 0 for NPCs.
    /// </summary>
    public float TotalDroneDmgBonus() {
        if (!isNPC) {
            float retu = (crewMember.armor.actualDroneDmgBonus + crewMember.helmet.actualDroneDmgBonus + crewMember.tool.actualDroneDmgBonus + (crewMember.weapon != null ? crewMember.weapon.actualDroneDmgBonus : 0) + (crewMember.secondaryWeapon != null ? crewMember.secondaryWeapon.actualDroneDmgBonus : 0));
            return retu;
        }
        else {
            return 0;
        }
    }

    public float TotalTurretDmgMult() {
        if (!isNPC) {
            float retu = (crewMember.armor.actualTurretDmgMult + crewMember.helmet.actualTurretDmgMult + crewMember.tool.actualTurretDmgMult + (crewMember.weapon != null ? crewMember.weapon.actualTurretDmgMult : 0) + (crewMember.secondaryWeapon != null ? crewMember.secondaryWeapon.actualTurretDmgMult : 0));
            return retu;
        }
        else {
            return 0;
        }
    }

    /// <summary>
    /// Added to the max health of drones this crew member owns.
    /// </summary>
    public float TotalDroneHealth() {
        if (!isNPC) {
            float retu = (crewMember.armor.actualDroneHealth + crewMember.helmet.actualDroneHealth + crewMember.tool.actualDroneHealth + (crewMember.weapon != null ? crewMember.weapon.actualDroneHealth : 0) + (crewMember.secondaryWeapon != null ? crewMember.secondaryWeapon.actualDroneHealth : 0));
            return retu;
        }
        else {
            return 0;
        }
    }

    /// <summary>
    /// Added to the max health of turrets this crew member owns.
    /// </summary>
    public float TotalTurretHealth() {
        if (!isNPC) {
            float retu = (crewMember.armor.actualTurretHealth + crewMember.helmet.actualTurretHealth + crewMember.tool.actualTurretHealth + (crewMember.weapon != null ? crewMember.weapon.actualTurretHealth : 0) + (crewMember.secondaryWeapon != null ? crewMember.secondaryWeapon.actualTurretHealth : 0));
            return retu;
        }
        else {
            return 0;
        }
    }

    /// <summary>
    /// Flat health added after the talent multipliers on base health but before the max-health
    /// multiplier.
    /// </summary>
    public float TotalHealthItemBonus() {
        if (!isNPC) {
            float retu = (crewMember.armor.actualHealth + crewMember.helmet.actualHealth + crewMember.tool.actualHealth + (crewMember.weapon != null ? crewMember.weapon.actualHealth : 0) + (crewMember.secondaryWeapon != null ? crewMember.secondaryWeapon.actualHealth : 0));
            return retu;
        }
        else {
            return 0;
        }
    }

    /// <summary>
    /// Factor returned as 1 plus the gear sum, and 1 for NPCs; the anti-bio and anti-metal factors
    /// below share this shape.
    /// </summary>
    public float TotalTwoHandedWpnDmgMult() {
        if (!isNPC) {
            float retu = 1f + (crewMember.armor.actualTwoHandedWpnDmgMult + crewMember.helmet.actualTwoHandedWpnDmgMult + crewMember.tool.actualTwoHandedWpnDmgMult + (crewMember.weapon != null ? crewMember.weapon.actualTwoHandedWpnDmgMult : 0) + (crewMember.secondaryWeapon != null ? crewMember.secondaryWeapon.actualTwoHandedWpnDmgMult : 0));
            return retu;
        }
        else {
            return 1;
        }
    }

    public float TotalAntiBioMult() {
        if (!isNPC) {
            float retu = 1f + (crewMember.armor.actualAntiBioMult + crewMember.helmet.actualAntiBioMult + crewMember.tool.actualAntiBioMult + (crewMember.weapon != null ? crewMember.weapon.actualAntiBioMult : 0) + (crewMember.secondaryWeapon != null ? crewMember.secondaryWeapon.actualAntiBioMult : 0));
            return retu;
        }
        else {
            return 1;
        }
    }

    public float TotalAntiMetalMult() {
        if (!isNPC) {
            float retu = 1f + (crewMember.armor.actualAntiMetalMult + crewMember.helmet.actualAntiMetalMult + crewMember.tool.actualAntiMetalMult + (crewMember.weapon != null ? crewMember.weapon.actualAntiMetalMult : 0) + (crewMember.secondaryWeapon != null ? crewMember.secondaryWeapon.actualAntiMetalMult : 0));
            return retu;
        }
        else {
            return 1;
        }
    }

    /// <summary>
    /// Players sum each slot's reduction for the source; enemies return the amount of the first
    /// entry listing the source, and 0 when none lists it.
    /// </summary>
    public float TotalDmgReductionToDmgSource(DamageSource source) {
        if (!isNPC) {
            float retu = 0f;
            retu = (crewMember.armor.actualActualDmgReductionBySource[(int)source] + crewMember.helmet.actualActualDmgReductionBySource[(int)source] + crewMember.tool.actualActualDmgReductionBySource[(int)source] + (crewMember.weapon != null ? crewMember.weapon.actualActualDmgReductionBySource[(int)source] : 0) + (crewMember.secondaryWeapon != null ? crewMember.secondaryWeapon.actualActualDmgReductionBySource[(int)source] : 0));
            return retu;
        }
        else {
            if (parent != null && parent is Enemy) {
                Enemy e = (Enemy)parent;
                if (e.damageSourceMultipliers.Length == 0) {
                    return 0f;
                }
                for (int i = 0; i < e.damageSourceMultipliers.Length; i++) {
                    if (e.damageSourceMultipliers[i].damageSource == source) {
                        return e.damageSourceMultipliers[i].amount;
                    }
                }
            }
            return 0f;
        }
    }

    public StatusModifyEffect corrDmgStatusEffect {
        get {
            return entityCorrDmgStatusEffect;
        }
    }

    public StatusModifyEffect corrDmgMultiplier {
        get {
            return entityCorrDmgMultiplier;
        }
    }

    /// <summary>
    /// Same shape as fire damage, using corrosive values.
    /// </summary>
    public float TotalCorrDmg(InventoryWeaponItem weapon) {
        if (isNPC) {
            float finalMultiAss = CharacterCountMultiplier() * DamageTechMultiplier();
            return (float)entityCorrDmgMultiplier * (parent.armorActualStats.actualCorrDmg +
                                (parent.helmetActualStats.actualCorrDmg) +
                                 (parent.toolActualStats.actualCorrDmg) +
                                 (weapon.actualCorrDmg) + corrDmgStatusEffect.value) * (finalMultiAss);
        }
        else {
            float finalBuff = 1 + crewMember.armor.actualCorrDmgMult + crewMember.helmet.actualCorrDmgMult + crewMember.tool.actualCorrDmgMult + weapon.actualCorrDmgMult;
            finalBuff += TotalDamageBonus(weapon);
            finalBuff -= GetMedicToolDamageReductionMult();
            if (finalBuff < 0.001f) {
                finalBuff = 0.001f;
            }
            return (float)entityCorrDmgMultiplier * (crewMember.armor.actualCorrDmg +
                                (crewMember.helmet.actualCorrDmg) +
                                 (crewMember.tool.actualCorrDmg) +
                                 (weapon.actualCorrDmg) + corrDmgStatusEffect.value) * (DamageTechMultiplier()) * finalBuff;
        }
    }

    /// <summary>
    /// Medics holding a tissue repairer, nanobot injector or mphaseboost deal less damage: 0.75 is
    /// subtracted, 0.55 while healersRevenge is active, and 0.35 less with medic_XIII from
    /// TechTree.local, giving 0.40 or 0.20.
    /// </summary>
    public float GetMedicToolDamageReductionMult() {
        if (isNPC) {
            return 0f;
        }
        if (crewMember.actualStats.baseStats.characterClass != CharacterClass.medic) {
            return 0f;
        }
        if (crewMember.tool.usageContainer.type == ToolUsage.tissue_repair ||
            crewMember.tool.usageContainer.type == ToolUsage.nanobot_injection ||
            crewMember.tool.usageContainer.type == ToolUsage.mphaseboost) {
            float dmgLoss = 0f;
            if (TechTree.local.medic_XIII.achieved) {
                dmgLoss = -0.35f;
            }
            if (HasDebuffOfType(StatusEffectType.healersRevenge)) {
                return 0.55f + dmgLoss;
            }
            else {
                return 0.75f + dmgLoss;
            }
        }
        return 0f;
    }

    public float TotalCorrDmgTransference(InventoryWeaponItem weapon) {
        if (!isNPC) {
            float transDmg = crewMember.armor.actualCorrDmgTransf + crewMember.helmet.actualCorrDmgTransf + crewMember.tool.actualCorrDmgTransf + weapon.actualCorrDmgTransf;
            if (transDmg > 0) {
                transDmg *= UnityEngine.Random.Range(TotalMinDmg(weapon), TotalMaxDmg(weapon));
            }
            else {
                transDmg = 0;
            }
            return transDmg;
        }
        else {
            return 0;
        }
    }

    public StatusModifyEffect radDmgStatusEffect {
        get {
            return entityRadDmgStatusEffect;
        }
    }

    public StatusModifyEffect radDmgMultiplier {
        get {
            return entityRadDmgMultiplier;
        }
    }

    public float TotalRadDmg(InventoryWeaponItem weapon) {
        if (isNPC) {
            float finalMultiAss = CharacterCountMultiplier() * DamageTechMultiplier();
            return (float)entityRadDmgMultiplier * (parent.armorActualStats.actualRadDmg +
                                (parent.helmetActualStats.actualRadDmg) +
                                 (parent.toolActualStats.actualRadDmg) +
                                 (weapon.actualRadDmg) + radDmgStatusEffect.value) * (finalMultiAss);
        }
        else {
            float psycosis = 0f;
            float finalBuff = 1 + crewMember.armor.actualRadDmgMult + crewMember.helmet.actualRadDmgMult + crewMember.tool.actualRadDmgMult + weapon.actualRadDmgMult;
            finalBuff += TotalDamageBonus(weapon);
            finalBuff -= GetMedicToolDamageReductionMult();
            if (finalBuff < 0.001f) {
                finalBuff = 0.001f;
            }
            // A flat bonus added before the multipliers: 2.5 × (log10(level) × (level + level ×
            // quality) + 1) / fire rate. Example: level 10, quality 1 and fire rate 2 give 2.5 ×
            // 21 / 2 = 26.25.
            if (techTree.antPartField.achieved && HasDebuffOfType(StatusEffectType.auraShield)) {
                psycosis = (2.5f * (Mathf.Log10((float) weapon.itemLevel) * (weapon.itemLevel + weapon.itemLevel * (int)weapon.quality) + 1)) / TotalFireRate(weapon);
            }

            return (float)entityRadDmgMultiplier * (crewMember.armor.actualRadDmg +
                                (crewMember.helmet.actualRadDmg) +
                                 (crewMember.tool.actualRadDmg) +
                                 (weapon.actualRadDmg) + radDmgStatusEffect.value + psycosis) * (DamageTechMultiplier()) * finalBuff;
        }
    }

    public float TotalRadDmgTransference(InventoryWeaponItem weapon) {
        if (!isNPC) {
            float transDmg = crewMember.armor.actualRadDmgTransf + crewMember.helmet.actualRadDmgTransf + crewMember.tool.actualRadDmgTransf + weapon.actualRadDmgTransf;
            if (transDmg > 0) {
                transDmg *= UnityEngine.Random.Range(TotalMinDmg(weapon), TotalMaxDmg(weapon));
            }
            else {
                transDmg = 0;
            }
            return transDmg;
        }
        else {
            return 0;
        }

    }

    //this function adds bonus melee damage based on your ActualStrength(), and your level + your level's log10 value
    public float MeleeStrDmgAddition() {
        // Example: strength 65 at level 10 gives mult 0.5 and 0.5 × 1 × 80 + 0.5 = 40.5; at level
        // 1 the log term is 0 and only mult remains.
        float mult = (ActualStrength() / 130f);
        float additionalDamage = (mult * Mathf.Log10((float)baseStats.level) * (baseStats.level + baseStats.level * 7) + mult);
        return additionalDamage;
    }

    public StatusModifyEffect minDmgStatusEffect {
        get {
            return entityMinDmgStatusEffect;
        }
    }

    public StatusModifyEffect minDmgMultiplier {
        get {
            return entityMinDmgMultiplier;
        }
    }

    /// <summary>
    /// NPC damage doubles against airborne targets while antiAirRadar is active, adds the owner's
    /// intelligence bonus for player-owned drones and turrets, and is multiplied by party scaling
    /// and the tech factor.
    /// </summary>
    public float TotalMinDmg(InventoryWeaponItem weapon) {
        if (isNPC) {

            float finalMultiAss = CharacterCountMultiplier() * DamageTechMultiplier();
            float antiAirMultiplier = 1f;
            if (parent != null && HasDebuffOfType(StatusEffectType.antiAirRadar) && parent.target != null && parent.target.inAir) {
                antiAirMultiplier *= 2f;
            }
            //drones and turrets of players gain damage from their owner's intelligence
            float droneTurretBonus = 0f;
            if (parent.IsType(GameEntityType.turret) || parent.IsType(GameEntityType.drone)) {
                if (parent.owner != null && !parent.owner.isNPC) {
                    droneTurretBonus = parent.owner.actualStatics.DroneTurretDmgIntBonus();
                }
            }
            return antiAirMultiplier * ((float)entityMinDmgMultiplier *
                    (droneTurretBonus + parent.armorActualStats.actualMinDmg +
                                        (parent.helmetActualStats.actualMinDmg) +
                                         (parent.toolActualStats.actualMinDmg) +
                                         (weapon.actualMinDmg) + entityMinDmgStatusEffect.value))
                         * (finalMultiAss);
        }

        // Player factor: 15% for marines with marine_IX and for scouts with scout_IX on ranged
        // two-handers, times the tech factor; then the damage bonus is added and the medic penalty
        // subtracted, floored at 0.001. Example: a marine with marine_IX and a 0.1 bonus gets 1.15
        // + 0.1 = 1.25.
        float finalBuff = techTree.marine_IX.achieved && baseStats.characterClass == CharacterClass.marine && !weapon.baseStats.isMelee ? 1.15f : 1f;
        if (techTree.scout_IX.achieved && baseStats.characterClass == CharacterClass.scout && !weapon.baseStats.isMelee && weapon.baseStats.isTwoHanded) {
            finalBuff *= 1.15f;
        }

        finalBuff *= DamageTechMultiplier();
        finalBuff += TotalDamageBonus(weapon);
        finalBuff -= GetMedicToolDamageReductionMult();
        if (finalBuff < 0.001f) {
            finalBuff = 0.001f;
        }

        return finalBuff * (float)entityMinDmgMultiplier * (crewMember.armor.actualMinDmg +
                                 (crewMember.helmet.actualMinDmg) +
                                 (crewMember.tool.actualMinDmg) +
                                 (weapon.actualMinDmg) + entityMinDmgStatusEffect.value);
    }

    public StatusModifyEffect maxDmgStatusEffect {
        get {
            return entityMaxDmgStatusEffect;
        }
    }

    public StatusModifyEffect maxDmgMultiplier {
        get {
            return entityMaxDmgMultiplier;
        }
    }

    /// <summary>
    /// Mirrors TotalMinDmg with the maximum-damage values.
    /// </summary>
    public float TotalMaxDmg(InventoryWeaponItem weapon) {
        if (isNPC) {
            float finalMultiAss = CharacterCountMultiplier() * DamageTechMultiplier();
            float antiAirMultiplier = 1f;
            if (parent != null && HasDebuffOfType(StatusEffectType.antiAirRadar) && parent.target != null && parent.target.inAir) {
                antiAirMultiplier *= 2f;
            }
            //drones and turrets of players gain damage from their owner's intelligence
            float droneTurretBonus = 0f;
            if (parent.IsType(GameEntityType.turret) || parent.IsType(GameEntityType.drone)) {
                if (parent.owner != null && !parent.owner.isNPC) {
                    droneTurretBonus = parent.owner.actualStatics.DroneTurretDmgIntBonus();
                }
            }

            return antiAirMultiplier * ((float)entityMaxDmgMultiplier * (droneTurretBonus + parent.armorActualStats.actualMaxDmg +
                                    (parent.helmetActualStats.actualMaxDmg) +
                                     (parent.toolActualStats.actualMaxDmg) +
                                     (weapon.actualMaxDmg) + entityMaxDmgStatusEffect.value))
                                     * (finalMultiAss);
        }

        float finalBuff = techTree.marine_IX.achieved && baseStats.characterClass == CharacterClass.marine && !weapon.baseStats.isMelee ? 1.15f : 1f;
        if (techTree.scout_IX.achieved && baseStats.characterClass == CharacterClass.scout && !weapon.baseStats.isMelee && weapon.baseStats.isTwoHanded) {
            finalBuff *= 1.15f;
        }

        finalBuff *= DamageTechMultiplier();
        finalBuff += TotalDamageBonus(weapon);
        finalBuff -= GetMedicToolDamageReductionMult();
        if (finalBuff < 0.001f) {
            finalBuff = 0.001f;
        }

        return finalBuff * (float)entityMaxDmgMultiplier * (crewMember.armor.actualMaxDmg +
                                (crewMember.helmet.actualMaxDmg) +
                                (crewMember.tool.actualMaxDmg) +
                                (weapon.actualMaxDmg) + entityMaxDmgStatusEffect.value);
    }

    public StatusModifyEffect healthLeechStatusEffect {
        get {
            return entityHealthLeechStatusEffect;
        }
    }

    public StatusModifyEffect healthLeechMultiplier {
        get {
            return entityHealthLeechMultiplier;
        }
    }

    /// <summary>
    /// NPC leech comes from the parent; players sum all five gear slots and the additive.
    /// </summary>
    public float TotalHealthLeech() {
        if (isNPC) {

            return (float)entityHealthLeechMultiplier * parent.GetNPCHealthLeech();
        }

        return (float)entityHealthLeechMultiplier * (crewMember.armor.actualHealthLeech +
                                (crewMember.helmet.actualHealthLeech) +
                                 (crewMember.tool.actualHealthLeech) +
                                 (crewMember.weapon.actualHealthLeech) +
                                 (crewMember.secondaryWeapon.actualHealthLeech) + healthLeechStatusEffect.value);
    }

    public StatusModifyEffect bulletLeechStatusEffect {
        get {
            return entityBulletLeechStatusEffect;
        }
    }

    public StatusModifyEffect bulletLeechMultiplier {
        get {
            return entityBulletLeechMultiplier;
        }
    }

    /// <summary>
    /// Players use the weapon passed in rather than both equipped weapons.
    /// </summary>
    public float TotalBulletLeech(InventoryWeaponItem weapon) {
        if (isNPC) {

            return (float)bulletLeechMultiplier * parent.GetNPCBulletLeech();
        }

        return (float)bulletLeechMultiplier * (crewMember.armor.actualBulletLeech +
                                (crewMember.helmet.actualBulletLeech) +
                                 (crewMember.tool.actualBulletLeech) +
                                 (weapon.actualBulletLeech) + bulletLeechStatusEffect.value);
    }

    /// <summary>
    /// Gear sum over all five slots; NPCs get 0. The threat, last-bullet, resurrection and loot
    /// factors below share this shape.
    /// </summary>
    public float TotalKnockbackReduction() {
        if (isNPC) {
            return 0;
        }
        else {
            return crewMember.armor.actualKnockbackReduction + crewMember.helmet.actualKnockbackReduction + crewMember.tool.actualKnockbackReduction + crewMember.weapon.actualKnockbackReduction + crewMember.secondaryWeapon.actualKnockbackReduction;
        }
    }

    /// <summary>
    /// Used as a bonus on haste auras in TotalFireRate and on target-highlight hit rating in
    /// ChanceToHit.
    /// </summary>
    public float TotalAuraEffectMultiplier() {
        if (isNPC) {
            return 0;
        }
        else {
            return crewMember.armor.actualAuraEffectMult + crewMember.helmet.actualAuraEffectMult + crewMember.tool.actualAuraEffectMult + crewMember.weapon.actualAuraEffectMult + crewMember.secondaryWeapon.actualAuraEffectMult;
        }
    }

    public float TotalThreatMultiplier() {
        if (isNPC) {
            return 0;
        }
        else {
            return crewMember.armor.actualThreatMult + crewMember.helmet.actualThreatMult + crewMember.tool.actualThreatMult + crewMember.weapon.actualThreatMult + crewMember.secondaryWeapon.actualThreatMult;
        }
    }

    public float TotalLastBulletMultiplier() {
        if (isNPC) {
            return 0;
        }
        else {
            return crewMember.armor.actualLastBulletMult + crewMember.helmet.actualLastBulletMult + crewMember.tool.actualLastBulletMult + crewMember.weapon.actualLastBulletMult + crewMember.secondaryWeapon.actualLastBulletMult;
        }
    }

    public float TotalResurrectionCostMultiplier() {
        if (isNPC) {
            return 0;
        }
        else {
            return crewMember.armor.actualResurrectionCostMult + crewMember.helmet.actualResurrectionCostMult + crewMember.tool.actualResurrectionCostMult + crewMember.weapon.actualResurrectionCostMult + crewMember.secondaryWeapon.actualResurrectionCostMult;
        }
    }

    public float TotalLootDropChanceMultiplier() {
        if (isNPC) {
            return 0;
        }
        else {
            return crewMember.armor.actualLootDropChanceMult + crewMember.helmet.actualLootDropChanceMult + crewMember.tool.actualLootDropChanceMult + crewMember.weapon.actualLootDropChanceMult + crewMember.secondaryWeapon.actualLootDropChanceMult;
        }
    }

    /*Base dodge chance from agility: starts at 2% and gains less per point of agility the higher it gets*/
    private float GetBaseDodgeChance(float totalAgility) {
        // Piecewise: 1.5% per agility up to 10, 1% up to 25, 0.6% up to 50, 0.3% up to 85, then
        // 0.12%, capped at 95%. Example: agility 30 gives 0.02 + 0.15 + 0.15 + 0.03 = 0.35.
        float dodgeChance = 0.02f;
        dodgeChance += Mathf.Clamp(totalAgility, 0f, 10f) * 0.015f;
        dodgeChance += Mathf.Clamp(totalAgility - 10f, 0f, 15f) * 0.010f;
        dodgeChance += Mathf.Clamp(totalAgility - 25f, 0f, 25f) * 0.006f;
        dodgeChance += Mathf.Clamp(totalAgility - 50f, 0f, 35f) * 0.003f;
        dodgeChance += Mathf.Clamp(totalAgility - 85f, 0f, 1000f) * 0.0012f;
        dodgeChance = Mathf.Clamp(dodgeChance, 0f, 0.95f);
        return dodgeChance;
    }

    public StatusModifyEffect dodgeChanceStatusEffect {
        get {
            return entityDodgeChanceStatusEffect;
        }
    }

    public StatusModifyEffect dodgeChanceMultiplier {
        get {
            return entityDodgeChanceMultiplier;
        }
    }

    /// <summary>
    /// Each gear bonus closes part of the remaining gap, chance += (1 − chance) × bonus, so it
    /// cannot pass 1: 0.35 with a 0.1 helmet bonus becomes 0.415. The additive and multiplier apply
    /// last, clamped to 0 through 0.95.
    /// </summary>
    public float DodgeChance() {
        if (isNPC) {
            float totalAgility = ActualAgility();
            float enDodgeChance = GetBaseDodgeChance(totalAgility);
            enDodgeChance += (1f - enDodgeChance) * parent.helmetActualStats.additionalDodgeBonus;
            enDodgeChance += (1f - enDodgeChance) * parent.armorActualStats.additionalDodgeBonus;
            enDodgeChance += (1f - enDodgeChance) * parent.toolActualStats.additionalDodgeBonus;
            enDodgeChance += (1f - enDodgeChance) * (parent.weapon != null ? parent.weapon.actualStats.additionalDodgeBonus : 0f);
            enDodgeChance += (1f - enDodgeChance) * (parent.secondaryWeapon != null ? parent.secondaryWeapon.actualStats.additionalDodgeBonus : 0f);
            float enFinalDodgeChance = Mathf.Clamp((float)entityDodgeChanceMultiplier * (enDodgeChance + dodgeChanceStatusEffect.value), 0f, 0.95f);
            return enFinalDodgeChance;
        }
        else {

            float totalAgility = ActualAgility();
            float dodgeChance = GetBaseDodgeChance(totalAgility);
            dodgeChance += (1f - dodgeChance) * crewMember.helmet.additionalDodgeBonus;
            dodgeChance += (1f - dodgeChance) * crewMember.armor.additionalDodgeBonus;
            dodgeChance += (1f - dodgeChance) * crewMember.tool.additionalDodgeBonus;
            dodgeChance += (1f - dodgeChance) * (crewMember.weapon != null ? crewMember.weapon.additionalDodgeBonus : 0f);
            dodgeChance += (1f - dodgeChance) * (crewMember.secondaryWeapon != null ? crewMember.secondaryWeapon.additionalDodgeBonus : 0f);
            float finalDodgeChance = Mathf.Clamp((float)entityDodgeChanceMultiplier * (dodgeChance + dodgeChanceStatusEffect.value), 0f, 0.95f);
            return finalDodgeChance;
        }
    }

    public StatusModifyEffect totalBlockChance {
        get {
            return entityTotalBlockChance;
        }
    }

    public StatusModifyEffect totalBlockChanceMultiplier {
        get {
            return entityTotalBlockChanceMultiplier;
        }
    }

    //This function returns the chance to block an incoming attack. To do so it take the total speed stat which should be a direct indicator
    //of the frames stability and strength. It will first convert any speed bonus above 50% into a value above block tank class block amounts
    //for the 200 speed level.
    public float TotalBlockChance() {
        // NPCs block everything while shielded and nothing otherwise. Players block only with an
        // assault frame or personal shield; speed bands give 2% per point to 10, 1% to 50, 0.2% to
        // 100 and 0.05% beyond, with a step of 0.1 at 50 and at 100. Example: speed 75 gives 0.05
        // + 0.7 = 0.75.
        float blockChance = 0f;
        if (isNPC) {
            if (HasDebuffOfType(StatusEffectType.shield)) {
                return 1f;
            }
            return blockChance;
        }

        else if (crewMember.tool != null && crewMember.tool.usageContainer != null) {
            if (crewMember.tool.usageContainer.type == ToolUsage.assault_frame || crewMember.tool.usageContainer.type == ToolUsage.personal_shield) {
                float totalSpeed = ActualSpeed();
                if (totalSpeed < 10) {
                    blockChance = totalSpeed * 0.02f;
                }
                else if (totalSpeed < 50) {
                    blockChance = ((totalSpeed - 10) * 0.01f) + 0.2f;
                }
                else if (totalSpeed < 100) {
                    blockChance = ((totalSpeed - 50) * 0.002f) + 0.5f + 0.2f;
                }
                else {
                    blockChance = ((totalSpeed - 100) * 0.0005f) + 0.2f + 0.5f + 0.2f;
                }
                // Assault frames add 0.25 with vanguard_XI; the gear bonus follows, and the sum
                // with the additive is capped at 0.95 after the multiplier.
                blockChance += crewMember.tool != null && crewMember.tool.usageContainer != null && crewMember.tool.usageContainer.type == ToolUsage.assault_frame ? techTree.vanguard_XI.achieved ? 0.25f : 0f : 0f;

                blockChance += TotalBlockChanceBonus();

                return Mathf.Min((float)entityTotalBlockChanceMultiplier * (blockChance + totalBlockChance.value), 0.95f);
            }
            return blockChance;
        }
        else {
            return (float)entityTotalBlockChanceMultiplier * blockChance;
        }
    }

    public StatusModifyEffect totalBlockAmount {
        get {
            return entityTotalBlockAmount;
        }
    }

    public StatusModifyEffect totalBlockAmountMultiplier {
        get {
            return entityTotalBlockAmountMultiplier;
        }
    }

    //This function is to calculate how much damage is blocked. Based on the block instant on the personal shield to be buffed directly
    //by stamina
    public float TotalBlockAmount() {
        // NPCs with a shield or boss shield return int.MaxValue, converted to float. Players with
        // an assault frame or personal shield block the tool's blockAmount plus 50 per stamina,
        // halved for the frame, plus gear, times 1.2 for vanguards with vanguard_II. Example: 100
        // + 10 × 50 = 600, halved to 300, becomes 360.
        float blockAmount = 0f;
        if (isNPC) {
            if (HasDebuffOfType(StatusEffectType.bossShield) || HasDebuffOfType(StatusEffectType.shield)) {
                return int.MaxValue;
            }
            return blockAmount;
        }
        float valorMulti = crewMember.stats.characterClass == CharacterClass.vanguard && techTree.vanguard_II.achieved ? 1.2f : 1f;
        if (crewMember.tool != null && crewMember.tool.usageContainer != null) {
            if (crewMember.tool.usageContainer.type == ToolUsage.assault_frame || crewMember.tool.usageContainer.type == ToolUsage.personal_shield) {
                float dmgReductionAmount = ((PersonalShield)crewMember.tool.usageContainer).blockAmount;

                float totalDmgReduction = dmgReductionAmount + (ActualStamina() * 50);

                totalDmgReduction *= crewMember.tool.usageContainer.type == ToolUsage.assault_frame ? 0.5f : 1f;

                totalDmgReduction += TotalBlockAmountBonus();

                return valorMulti * totalDmgReduction;
            }
            return blockAmount;
        }
        else {
            return valorMulti * (float)entityTotalBlockAmountMultiplier * blockAmount;
        }
    }

    public StatusModifyEffect totalMaxHealthStatusEffect {
        get {
            return entityTotalMaxHealthStatusEffect;
        }
    }

    public StatusModifyEffect totalMaxHealthMultiplier {
        get {
            return entityTotalMaxHealthMultiplier;
        }
    }

    /// <summary>
    /// Builds max health and, unless ignoreHealthLink is true, also caps or raises entityHealth and
    /// updates previousMaxHealth; the flag is set for the linked entity's share so that call
    /// changes nothing. Every caller, including the health setter and relativeHealth, can therefore
    /// move health.
    /// </summary>
    public float TotalMaxHealth(bool ignoreHealthLink = false) {

        bool isCritter = baseStats.critter || (parent != null && parent.isCritter);


        //front factors
        float bareBaseHealth = baseStats.baseHP + baseStats.level * ActualStamina() * (isCritter ? 1 : 7) + (isCritter ? 0 : baseStats.level * 50);
        // Base part: baseHP + level × stamina × 7 + 50 per level, or level × stamina for critters
        // with no per-level 50. Example: base 100, level 3, stamina 10 gives 100 + 210 + 150 =
        // 460, and an active hardiness effect makes it 552.
        if (typeSortedStatusEffects[(int)StatusEffectType.adaptiveMindBodyHardiness].Count > 0) {
            bareBaseHealth *= 1.2f;
        }
        if (typeSortedStatusEffects[(int)StatusEffectType.secondWind].Count > 0) {
            // The first second-wind effect's healthBonus multiplies base health.
            bareBaseHealth *= ((SE_SecondWind)typeSortedStatusEffects[(int)StatusEffectType.secondWind][0]).healthBonus;
        }

        if (crewMember != null && crewMember.stats.characterClass == CharacterClass.vanguard && techTree.vanguard_III.achieved) {
            // Vanguards with vanguard_III get 25%; item health is added after these multipliers.
            bareBaseHealth *= 1.25f;
        }

        if (!isNPC && crewMember != null) {
            bareBaseHealth += crewMember.actualStats.TotalHealthItemBonus();
        }

        //back factors
        float finalMaxHealth = bareBaseHealth < 0f ? 0f : (float)entityTotalMaxHealthMultiplier * bareBaseHealth;

        //Healthlink and Ass scaling
        if (isNPC) {

            //Enemytype helps with compatibilities with drones and turret that will use the modifyer added drectly to the base enemy.
            bool enemyType = (parent.IsType(GameEntityType.decoy) || parent.IsType(GameEntityType.drone) || parent.IsType(GameEntityType.turret));
            // An owner counts as empty when missing or an NPC. The scaling block applies to every
            // NPC except drones, turrets and decoys with a player owner; owned drones and turrets
            // add the owner's gear health bonus instead.
            bool playerOwnerTypeEmpty = (parent.owner == null || parent.owner.isNPC);

            if ((parent is Enemy)) {
                if (((Enemy)parent).modifiers.Count > 0) {
                    // Enemies with modifiers get 50% more; elites are rescaled by party size, and
                    // 6 crew keep the value unchanged.
                    finalMaxHealth *= 1.5f;
                }
                if(((Enemy)parent).enemyQuality == EnemyQuality.elite) {
                    if (MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount >= 12) { finalMaxHealth *= 1.1f; }
                    else if (MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount == 1) { finalMaxHealth *= 0.6f; }
                    else if (MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount == 2) { finalMaxHealth *= 0.65f; }
                    else if (MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount == 3) { finalMaxHealth *= 0.7f; }
                    else if (MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount == 4) { finalMaxHealth *= 0.75f; }
                    else if (MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount == 5) { finalMaxHealth *= 0.8f; }
                    else if (MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount == 7) { finalMaxHealth *= 0.85f; }
                    else if (MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount == 8) { finalMaxHealth *= 0.9f; }
                    else if (MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount == 9) { finalMaxHealth *= 0.95f; }
                    else if (MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount == 10) { finalMaxHealth *= 1.0f; }
                    else if (MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount == 11) { finalMaxHealth *= 1.05f; }
                }
            }
            //Money Health Scaling
            if(enemyType && playerOwnerTypeEmpty || !enemyType) {
                // Party scaling starts at 1.033 per crew member away from 5, e.g. about 0.968 for
                // 4 crew, then 1.5 and the table factor.
                finalMaxHealth *= Mathf.Pow(1.033f, MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount - 5);
                
                finalMaxHealth *= 1.5f;
                // The table runs from 0.3 for one crew member to 1.5 at 12 or more; 9 crew keep 1.
                if (MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount >= 12) { finalMaxHealth *= 1.5f; }
                else if (MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount == 1) { finalMaxHealth *= 0.3f; }
                else if (MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount == 2) { finalMaxHealth *= 0.4f; }
                else if (MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount == 3) { finalMaxHealth *= 0.47f; }
                else if (MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount == 4) { finalMaxHealth *= 0.52f; }
                else if (MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount == 5) { finalMaxHealth *= 0.58f; }
                else if (MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount == 6) { finalMaxHealth *= 0.71f; }
                else if (MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount == 7) { finalMaxHealth *= 0.84f; }
                else if (MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount == 8) { finalMaxHealth *= 0.98f; }
                else if (MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount == 9) { finalMaxHealth *= 1.0f; }
                else if (MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount == 10) { finalMaxHealth *= 1.15f; }
                else if (MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount == 11) { finalMaxHealth *= 1.3f; }

                // Levels below 10 are reduced by a table; level 10 and above are untouched here.
                if (baseStats.level < 10) {
                    if (baseStats.level == 1) { finalMaxHealth *= 0.4875f; }
                    else if (baseStats.level == 2) { finalMaxHealth *= 0.5125f; }
                    else if (baseStats.level == 3) { finalMaxHealth *= 0.55f; }
                    else if (baseStats.level == 4) { finalMaxHealth *= 0.6f; }
                    else if (baseStats.level == 5) { finalMaxHealth *= 0.68f; }
                    else if (baseStats.level == 6) { finalMaxHealth *= 0.7f; }
                    else if (baseStats.level == 7) { finalMaxHealth *= 0.84f; }
                    else if (baseStats.level == 8) { finalMaxHealth *= 0.9f; }
                    else if (baseStats.level == 9) { finalMaxHealth *= 0.96f; }
                }

                //Increased Base Health modifyer
                finalMaxHealth *= 1.1f;

                //New Dynamic Level Health Scaling
                if (baseStats.level > 10) {
                    // Above level 10 health grows linearly up to 4.1 times at level 90: level 50
                    // gives 1 + 3.1 × 0.5 = 2.55.
                    int clampedLevel = Mathf.Clamp(baseStats.level, 10, 90);
                    finalMaxHealth *= 1 + 3.1f * ((clampedLevel - 10) / 80f);
                }

                // actualASSLevel above 3 adds 10% × steps^1.25, with the step count clamped to 5
                // and cast to int; two steps add about 24%.
                finalMaxHealth *= 1f + (0.1f * Mathf.Pow((int)Mathf.Clamp((((int)Singleton<SettingsManager>.instance.actualASSLevel) - 3), 0f, 5f), 1.25f));

                if (MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer && MonoSingleton<ProgressManager>.instance.IsEventCompleted(StoryLineEvent.bossColossus)) {
                    // Multiplayer after the bossColossus event adds 4% × players^1.5, e.g. 32%
                    // with 4 players.
                    finalMaxHealth *= 1f + 0.04f * Mathf.Pow(MonoSingletonMultiScene<NetworkManager>.instance.peer.playerCount, 1.5f);
                }
            }
            //Adding of Health modifyers to drones and turrets etc
            else if (!playerOwnerTypeEmpty && enemyType) {
                if (parent.IsType(GameEntityType.drone)) {
                    // Player-owned drones and turrets add their owner's gear health bonus flat.
                    finalMaxHealth += parent.owner.actualStatics.TotalDroneHealth();
                }
                if(parent.IsType(GameEntityType.turret)) {
                    finalMaxHealth += parent.owner.actualStatics.TotalTurretHealth();
                }
            }

            //increasing all monster health if it is for some reason not a ship event
            if (!MonoSingletonMultiScene<GameManager>.instance.shipEventSet) {
                // Outside ship events the yourMamaJokes level adds another 10%.
                if (Singleton<SettingsManager>.instance.actualASSLevel == ASSLevel.yourMamaJokes) {
                    finalMaxHealth *= 1.1f;
                }
            }

            if (parent.IsType(GameEntityType.decoy)) {
                if (parent.owner != null && !parent.owner.isNPC && parent.owner.techs.scout_VII.achieved) {
                    // Decoys whose player owner has scout_VII get double health.
                    finalMaxHealth *= 2f;
                }
            }
        }

        //Copied Stats, but will be cut off by Healthlink if necessary
        if (parent != null && parent.healthLink != null && ignoreHealthLink == false) {
            // The linked entity's max is computed with ignoreHealthLink so its own health is not
            // touched, and this entity's health is capped to the combined max.
            finalMaxHealth += parent.healthLink.actualStatics.TotalMaxHealth(true);

            //making sure the entity's health is capped with the new max
            if (entityHealth > finalMaxHealth) {
                entityHealth = finalMaxHealth;
            }
        }
        //capping health to max if it has no link for example and is too big
        else if (parent == null || parent.healthLink == null) {
            if (ignoreHealthLink == false && entityHealth > finalMaxHealth) {
                entityHealth = finalMaxHealth;
            }
        }

        //If player gains a buff to their HP they get that as well
        if (ignoreHealthLink == false && previousMaxHealth < finalMaxHealth && parent != null && !parent.incapacitated) {
            // A rising max lifts current health by the same amount: max 400 to 460 takes 300 to
            // 360. A falling max is only capped, and a null parent or incapacitated entity gets no
            // lift.
            entityHealth += finalMaxHealth - previousMaxHealth;
            if (entityHealth > finalMaxHealth) {
                entityHealth = finalMaxHealth;
            }
        }

        if (ignoreHealthLink == false) {
            // Stored only on full calls, so a call with ignoreHealthLink leaves the baseline
            // alone.
            previousMaxHealth = finalMaxHealth;
        }

        return finalMaxHealth;
    }

    /// <summary>
    /// armor / (armor + 0.75 × log base 100 of (level + 1) × 101 × level), 10% more for marines
    /// with chemEnhNumbSong, plus the gear reduction bonus, capped at 0.95. Example: at enemy level
    /// 99 the level term is 7499.25, so that much armor mitigates half.
    /// </summary>
    public float ArmorDamageMitigation(int enemyLvl) {

        float totalArmor = TotalArmor();

        float finalMitigation = (totalArmor / (totalArmor + (0.75f * Mathf.Log((float)enemyLvl + 1f, 100f) * 101 * enemyLvl)))
                               * (techTree.chemEnhNumbSong.achieved && baseStats.characterClass == CharacterClass.marine ? 1.1f : 1f) + TotalDamageReductionBonus();

        return Mathf.Min(0.95f, finalMitigation);
    }

    /// <summary>
    /// resistance / (resistance + 2.5 × level): 25 resistance against level 10 mitigates half; the
    /// corrosion and radiation versions below use the same formula.
    /// </summary>
    public float FireResistanceDamageMitigation(int enemyLvl) {

        float totalFireResistance = TotalFireResistance();

        return totalFireResistance / (totalFireResistance + (2.5f * enemyLvl));
    }

    public float CorrosionResistanceDamageMitigation(int enemyLvl) {

        float totalCorrosionResistance = TotalCorrosionResistance();

        return totalCorrosionResistance / (totalCorrosionResistance + (2.5f * enemyLvl));
    }

    public float RadiationResistanceDamageMitigation(int enemyLvl) {

        float totalRadiationResistance = TotalRadiationResistance();

        return totalRadiationResistance / (totalRadiationResistance + (2.5f * enemyLvl));
    }

    /// <summary>
    /// chance = rating / (rating + 10 × enemy level), times multipliers: dual-wielding marines
    /// 0.75, or 0.85 with ambidextro, and 1.2 against an airborne target with antiAirRadar. Players
    /// add 0.05 with hitRatingBonus. Example: rating 200 against level 20 gives 0.5, or 0.55 with
    /// the bonus. The result is not capped.
    /// </summary>
    public float ChanceToHit(int enemyLvl, InventoryWeaponItem weapon) {

        float hitRating = ActualHitRating(weapon);

        // In combat, a highlighted target adds its bonus hit rating, scaled by this entity's aura
        // effect bonus.
        if (MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.combatMode && ((GameEntity)parent.target) != null && ((GameEntity)parent.target).actualStatics.HasDebuffOfType(StatusEffectType.targetHighlight)) {
            hitRating += ((SE_TargetHighlight)((GameEntity)parent.target).actualStatics.typeSortedStatusEffects[(int) StatusEffectType.targetHighlight][0]).bonusHitRating * (1 + TotalAuraEffectMultiplier());
        }

        float m_MultiplierBeforeChanceToHit = 1f;
        if (baseStats.characterClass == CharacterClass.marine && parent != null && parent.dualWielding && techTree.ambidextro.achieved) {
            m_MultiplierBeforeChanceToHit *= 0.85f;
        }
        else if (baseStats.characterClass == CharacterClass.marine && parent != null && parent.dualWielding) {
            m_MultiplierBeforeChanceToHit *= 0.75f;
        }

        if (parent != null && HasDebuffOfType(StatusEffectType.antiAirRadar) && parent.target != null && parent.target.inAir) {
            m_MultiplierBeforeChanceToHit *= 1.2f;
        }

        if (isNPC == false && crewMember != null) {

            // In the meta game the 0.05 bonus skips the parent check used in other scenes.
            if (MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.metaGame) {
                return m_MultiplierBeforeChanceToHit * (hitRating / (hitRating + 10f * enemyLvl) + (crewMember.hitRatingBonus ? 0.05f : 0f));
            }
            else {
                return m_MultiplierBeforeChanceToHit * (hitRating / (hitRating + 10f * enemyLvl) + (!parent.isNPC && crewMember.hitRatingBonus ? 0.05f : 0f));
            }
        }
        else {
            // NPCs multiply their rating by (int)actualASSLevel − 4, at least 1.
            hitRating *= Mathf.Max(1, (int)Singleton<SettingsManager>.instance.actualASSLevel - 4);

            float finalHit = m_MultiplierBeforeChanceToHit * (hitRating / (hitRating + 10f * (enemyLvl)));
            return finalHit;
        }
    }

    public StatusModifyEffect meleeMinDmgStatusEffect {
        get {
            return entityMeleeMinDmgStatusEffect;
        }
    }

    public StatusModifyEffect meleeMinDmgMultiplier {
        get {
            return entityMeleeMinDmgMultiplier;
        }
    }

    /// <summary>
    /// Strength term: 18.6 × strength × level / ((log base 20 of level + 1) × 17); strength 20 at
    /// level 20 gives 18.6 × 400 / 34 ≈ 218.8. It is added to TotalMinDmg and the additive, then
    /// multiplied; NPCs also take party scaling.
    /// </summary>
    public float MeleeMinDmg(InventoryWeaponItem weapon) {
        if (isNPC) {

            float finalMultiAss = CharacterCountMultiplier();
            return (float)entityMeleeMinDmgMultiplier * ((18.6f * parent.stats.strength * parent.stats.level / ((Mathf.Log(parent.stats.level, 20) + 1) * 17)) + TotalMinDmg(weapon)
                                                    + meleeMinDmgStatusEffect.value) * finalMultiAss;
                                                    
        }

        //marine dmg gain bonus
        float marineDmgGain = techTree.marine_VIII.achieved && baseStats.characterClass == CharacterClass.marine ? 1.15f : 1f;

        // Player factor: 1 plus melee gear bonuses, 0.25 less for dual-wielding marines, minus the
        // medic penalty, floored at 0.001, then 15% more for marines with marine_VIII.
        float finalBuff = 1 + crewMember.helmet.actualMeleeDmgBonus + crewMember.armor.actualMeleeDmgBonus + crewMember.tool.actualMeleeDmgBonus + weapon.actualMeleeDmgBonus;
        if (crewMember.stats.characterClass == CharacterClass.marine && crewMember.dualWielding) {
            finalBuff -= 0.25f;
        }
        finalBuff -= GetMedicToolDamageReductionMult();
        if (finalBuff < 0.001f) {
            finalBuff = 0.001f;
        }

        return (marineDmgGain * finalBuff) * ((float)entityMeleeMinDmgMultiplier * ((18.6f * ActualStrength() * crewMember.stats.level / ((Mathf.Log(crewMember.stats.level, 20) + 1) * 17)) + TotalMinDmg(weapon)
                                                    + meleeMinDmgStatusEffect.value));
    }

    public StatusModifyEffect meleeMaxDmgStatusEffect {
        get {
            return entityMeleeMaxDmgStatusEffect;
        }
    }

    public StatusModifyEffect meleeMaxDmgMultiplier {
        get {
            return entityMeleeMaxDmgMultiplier;
        }
    }

    /// <summary>
    /// Mirrors MeleeMinDmg with TotalMaxDmg and the maximum-damage containers.
    /// </summary>
    public float MeleeMaxDmg(InventoryWeaponItem weapon) {

        if (isNPC) {
            float finalMultiAss = CharacterCountMultiplier();
            return (float)entityMeleeMaxDmgMultiplier * ((18.6f * parent.stats.strength * parent.stats.level / ((Mathf.Log(parent.stats.level, 20) + 1) * 17)) + TotalMaxDmg(weapon)
                                                    + meleeMaxDmgStatusEffect.value) * finalMultiAss;
                                                    
        }

        float marineDmgGain = techTree.marine_VIII.achieved && baseStats.characterClass == CharacterClass.marine ? 1.15f : 1f;

        float finalBuff = 1 + crewMember.helmet.actualMeleeDmgBonus + crewMember.armor.actualMeleeDmgBonus + crewMember.tool.actualMeleeDmgBonus + weapon.actualMeleeDmgBonus;
        if (crewMember.stats.characterClass == CharacterClass.marine && crewMember.dualWielding) {
            finalBuff -= 0.25f;
        }
        finalBuff -= GetMedicToolDamageReductionMult();
        if (finalBuff < 0.001f) {
            finalBuff = 0.001f;
        }

        return (marineDmgGain * finalBuff) * ((float)entityMeleeMaxDmgMultiplier * ((18.6f * ActualStrength() * crewMember.stats.level / ((Mathf.Log(crewMember.stats.level, 20) + 1) * 17)) + TotalMaxDmg(weapon)
                                                    + meleeMaxDmgStatusEffect.value));
    }

    /// <summary>
    /// Carried weight across all gear. Vanguards with roboskele carry half their armor weight free;
    /// engineers with mechanoArm from TechTree.local carry 30% of a special or projectile weapon
    /// free. The second rule replaces the first only when its own condition holds, and the two
    /// classes differ, so at most one discount applies.
    /// </summary>
    public float CarryAmount() {
        if (isNPC) {
            return parent.armorActualStats.actualWeight +
                    parent.helmetActualStats.actualWeight +
                    parent.toolActualStats.actualWeight +
                    parent.weapon.actualStats.actualWeight;
        }
        float vanguardMono = crewMember.stats.characterClass == CharacterClass.vanguard && techTree.roboskele.achieved ? 0.5f * crewMember.armor.actualWeight : 0f;
        vanguardMono = (crewMember.stats.characterClass == CharacterClass.engineer) && (crewMember.weapon.type == InventoryItem.Type.weapon) && (crewMember.weapon.baseStats.weaponType == WeaponItem.Type.special || crewMember.weapon.baseStats.weaponType == WeaponItem.Type.projectile) && TechTree.local.mechanoArm.achieved ? 0.3f * crewMember.weapon.actualWeight : vanguardMono;

        return crewMember.armor.actualWeight +
            crewMember.helmet.actualWeight +
            crewMember.tool.actualWeight +
            crewMember.weapon.actualWeight +
            crewMember.secondaryWeapon.actualWeight - vanguardMono;
    }

    /// <summary>
    /// Ricochet chance from armor, helmet, tool and the given weapon; 0 for NPCs.
    /// </summary>
    public float BulletRicochetChance(InventoryWeaponItem wep) {

        if (isNPC) {
            return 0;
        }

        return crewMember.armor.actualBulletRicochetChance +
                           crewMember.helmet.actualBulletRicochetChance +
                           crewMember.tool.actualBulletRicochetChance + wep.actualBulletRicochetChance;

    }

    /// <summary>
    /// Uses both equipped weapons instead of a passed weapon; 0 for NPCs.
    /// </summary>
    public float EnergyRicochetChance() {

        if (isNPC) {
            return 0;
        }

        return crewMember.armor.actualEnergyRicochetChance +
                           crewMember.helmet.actualEnergyRicochetChance +
                           crewMember.tool.actualEnergyRicochetChance +
                           crewMember.weapon.actualEnergyRicochetChance +
                           crewMember.secondaryWeapon.actualEnergyRicochetChance;

    }

    /// <summary>
    /// 0.75 carry capacity per strength point.
    /// </summary>
    public float CarryAmountForStrValue(float str) {
        return 0.75f * str;
    }

    /// <summary>
    /// 25 + 0.75 × strength + gear capacity: strength 20 with 5 gear capacity gives 45. NPCs get 0,
    /// and in the meta game the NPC flag is also reported as an error.
    /// </summary>
    public float MaxCarryAmount() {
        if (isNPC) {
            if (MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.metaGame) {
                MonoSingleton<DebugDisplay>.instance.AddErrorMessage(baseStats.entityName + " is flagged as NPC!", Color.red);
            }
            return 0f;
        }
        float modifiedGearCountTest = CarryWeightGearBonus();

        return 25 + CarryAmountForStrValue(ActualStrength()) + modifiedGearCountTest;
    }

    public float CarryWeightGearBonus() {
        return crewMember.armor.actualCarryCapacity + crewMember.helmet.actualCarryCapacity + crewMember.tool.actualCarryCapacity + crewMember.weapon.actualCarryCapacity + crewMember.secondaryWeapon.actualCarryCapacity;
    }

    /// <summary>
    /// Negative when the crew member carries more than allowed.
    /// </summary>
    public float RemainingWeight() {
        return MaxCarryAmount() - CarryAmount();
    }
}
