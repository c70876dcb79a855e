/*
 * Defines psychological, stat-lowering, heat and bleeding debuffs as StatusEffect subclasses. Each
 * constructor sets the effect's type, icon, group flags and translated text, and the effect then
 * runs through Activate, per-frame Process and Destroy. Several behaviour debuffs make the carrier
 * treat its friends as threats: Activate seeds its threat table with friendly entities in the
 * room, and Destroy removes those entries in both directions. The Process overrides here mostly
 * end an effect by setting toBeRemoved once time passes duration. Periodic damage and randomly
 * added debuffs are applied only when the NetworkManager is not a client, and each static
 * Deserialize reads back, in the same order, the values its Serialize wrote after base.Serialize.
 */
using System.Collections.Generic;
using UnityEngine;

#region status effects
/// <summary>
/// Holds the carrier in the incapacitated state for as long as it lasts. The state is set when the
/// effect activates and again on every Process call, and it is cleared on Destroy. No duration is
/// set in this constructor.
/// </summary>
public class SE_Catatonic : StatusEffect
{
	GameObject particleEffect;
	public SE_Catatonic(GameEntity parent, GameEntity caster)
    : base(parent, caster)
	{
		effectType = StatusEffectType.catatonic;
		effectGlobalStacking = false;
		stackAmount = 1;
		statusEffectIconName = "SEIcon_Catatonic";
        statusEffectDescription = Language.GetTranslationByOriginal("Target is unresponsive.");
		AddStatusEffectGroupsToDescription();
		statusEffectGroup = new StatusEffectGroupContainer(false, false, false, true, false, false, true, false, false, false, true, false, false, false, false, false);
		statusEffectName = Language.GetTranslationByOriginal("Catatonic");
		effectPrefab = EffectContainer.instance.stunPrefab;
		indicatorPrefab = EffectContainer.instance.ccWhirlPrefab;
	}

    /// <summary>
    /// Sets incapacitated again on every frame, before the base processing, so the carrier stays
    /// incapacitated while the effect is live. Once toBeRemoved is set this stops, and Destroy
    /// clears the state.
    /// </summary>
    public override void Process()
    {
        if (toBeRemoved)
            return;

        parentEntity.SetState(Entity.State.incapacitated, true);

        base.Process();
    }

    public override void Activate()
    {
        base.Activate();

        parentEntity.SetState(Entity.State.incapacitated, true);
    }

    /// <summary>
    /// Clears incapacitated before base teardown. This clears the state outright and does not check
    /// whether another effect also set it.
    /// </summary>
    public override void Destroy()
    {
        parentEntity.SetState(Entity.State.incapacitated, false);

        base.Destroy();
    }

    /// <summary>
    /// Nothing beyond the base data is serialized for this effect, so the packet is not read here.
    /// </summary>
    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        return new SE_Catatonic(parent, caster);
    }
}

/// <summary>
/// Turns the carrier against its own side through the threat table. It ends when its time exceeds
/// duration or when a non-null caster dies, and Destroy undoes the threat links it made.
/// </summary>
public class SE_Altruistic : StatusEffect //extremely altruistic behaviour
{
    public SE_Altruistic(GameEntity parent, GameEntity caster)
    : base(parent, caster)
    {
        timeSinceStartup = 0;
        effectType = StatusEffectType.altruistic;
        effectGlobalStacking = false;
        stackAmount = 1;
        statusEffectIconName = "SEIcon_Altruism";
        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, true, false, true, true, false, false, false, false, false, false, false, false, false);
        statusEffectName = Language.GetTranslationByOriginal("Altruistic");
        statusEffectDescription = Language.GetTranslationByOriginal("Target throws himself in front of line of fire to take hits instead of the original friendly target.");
        AddStatusEffectGroupsToDescription();
        effectPrefab = EffectContainer.instance.fearPrefab;
    }

    public override void Activate()
    {
        base.Activate();
        // Every entity in the carrier's current room that counts as friendly is added to the
        // carrier's threat list.
        foreach (Entity e in parentEntity.currentRoom.entities)
            if (e.IsFriendly(parentEntity))
            {
                parentEntity.threat.AddEntity(e);
                // The seeded threat copies the friend's own threat toward its current target, or 1
                // when it has none. For example, a friend holding 300 threat on its target enters
                // the carrier's table at 300.
                parentEntity.threat.IncreaseThreat(e, e.target != null ? e.threat.GetThreat(e.target) : 1);
            }
    }

    public override void Process()
    {
        if (toBeRemoved)
            return;

        base.Process();

        // The comparison is strict, so with an 8 s duration the effect is flagged on the first
        // frame after timeSinceStartup passes 8.
        if (timeSinceStartup > duration)
            toBeRemoved = true;

        // A null caster skips this check, so debuffs created without a caster, such as those from
        // Shell-Shock, end only by time.
        if (caster != null && caster.dead)
            toBeRemoved = true;
    }

    public override void Destroy()
    {
        // The filter uses IsSupposedToBeFriendly rather than IsFriendly, so entries for entities
        // the carrier would normally be allied with are selected even while the debuff changes
        // friendliness.
        List<Entity> entitiesToRemove = parentEntity.threat.GetEntities(e => parentEntity.IsSupposedToBeFriendly(e));

        foreach (Entity f in entitiesToRemove)
        {
            parentEntity.threat.RemoveEntity(f);
            // Removes the carrier from each former friend's threat table as well, so neither side
            // keeps targeting the other once the effect ends.
            f.threat.RemoveEntity(parentEntity);
        }

        base.Destroy();
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        return new SE_Altruistic(parent, caster);
    }
}

/// <summary>
/// Same threat-table pattern as Altruistic, plus a stat multiplier of 1.15 on hitRatingMultiplier
/// (15% more hit rating). Zero is passed to the base as the duration argument.
/// </summary>
public class SE_AbnormallyFocused : StatMultiplyEffect //increased hit rating due to mania
{
    public SE_AbnormallyFocused(GameEntity parent, GameEntity caster)
    : base(parent, caster, 0,
    new float[] { 1.15f },
    new StatusModifyEffect[] { parent.actualStatics.hitRatingMultiplier })
    {
        timeSinceStartup = 0;
        effectType = StatusEffectType.abnormallyFocused;
        effectGlobalStacking = false;
        stackAmount = 1;
        statusEffectIconName = "SEIcon_AbnormallyFocused";
        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, true, false, false, true, false, false, false, false, false, false, false, false, true);
        statusEffectName = Language.GetTranslationByOriginal("Mania");
        statusEffectDescription = Language.GetTranslationByOriginal("Target doesn't obey commands. Hit rating increased by 15%.");
        AddStatusEffectGroupsToDescription();
        effectPrefab = EffectContainer.instance.fearPrefab;
        indicatorPrefab = EffectContainer.instance.mcPrefab;
    }

    public override void Activate()
    {
        base.Activate();
        foreach (Entity e in parentEntity.currentRoom.entities)
            if (e.IsFriendly(parentEntity))
            {
                parentEntity.threat.AddEntity(e);
                parentEntity.threat.IncreaseThreat(e, e.target != null ? e.threat.GetThreat(e.target) : 1);
            }
    }

    public override void Process()
    {
        if (toBeRemoved)
            return;

        base.Process();

        if (timeSinceStartup > duration)
            toBeRemoved = true;

        if (caster != null && caster.dead)
            toBeRemoved = true;
    }

    /// <summary>
    /// Clears the two-way threat entries first, then runs base teardown, then calls RemoveEffect.
    /// This is the only behaviour debuff here with that extra call after base.Destroy.
    /// </summary>
    public override void Destroy()
    {
        List<Entity> entitiesToRemove = parentEntity.threat.GetEntities(e => parentEntity.IsSupposedToBeFriendly(e));

        foreach (Entity f in entitiesToRemove)
        {
            parentEntity.threat.RemoveEntity(f);
            f.threat.RemoveEntity(parentEntity);
        }

        base.Destroy();
        RemoveEffect();
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        return new SE_AbnormallyFocused(parent, caster);
    }
}

/// <summary>
/// Uses the same threat-table seeding, timed ending and teardown as Altruistic. The body of this
/// class adds no damage-taken modifier or taunt logic of its own.
/// </summary>
public class SE_Masochistic : StatusEffect //increased damage taken and taunt enemies
{
    public SE_Masochistic(GameEntity parent, GameEntity caster)
    : base(parent, caster)
    {
        timeSinceStartup = 0;
        effectType = StatusEffectType.masochistic;
        effectGlobalStacking = false;
        stackAmount = 1;
        statusEffectIconName = "SEIcon_Masochistic";
        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, true, false, false, true, false, false, false, false, false, false, false, false, false);
        statusEffectName = Language.GetTranslationByOriginal("Masochistic");
        statusEffectDescription = Language.GetTranslationByOriginal("Target takes 20% more all damage and taunts random enemies.");
        AddStatusEffectGroupsToDescription();
        effectPrefab = EffectContainer.instance.fearPrefab;
        indicatorPrefab = EffectContainer.instance.armorDebuffPrefab;
    }

    /// <summary>
    /// Friendly entities in the room are added to the carrier's threat list with their current
    /// target threat, or 1 when they have no target.
    /// </summary>
    public override void Activate()
    {
        base.Activate();
        foreach (Entity e in parentEntity.currentRoom.entities)
            if (e.IsFriendly(parentEntity))
            {
                parentEntity.threat.AddEntity(e);
                parentEntity.threat.IncreaseThreat(e, e.target != null ? e.threat.GetThreat(e.target) : 1);
            }
    }

    public override void Process()
    {
        if (toBeRemoved)
            return;

        base.Process();

        if (timeSinceStartup > duration)
            toBeRemoved = true;

        if (caster != null && caster.dead)
            toBeRemoved = true;
    }

    public override void Destroy()
    {
        List<Entity> entitiesToRemove = parentEntity.threat.GetEntities(e => parentEntity.IsSupposedToBeFriendly(e));

        foreach (Entity f in entitiesToRemove)
        {
            parentEntity.threat.RemoveEntity(f);
            f.threat.RemoveEntity(parentEntity);
        }

        base.Destroy();
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        return new SE_Masochistic(parent, caster);
    }
}

/// <summary>
/// Periodically rolls for a random psychological or neurological debuff on the carrier and later
/// flags that debuff for removal, with both intervals chosen at random. It overrides no duration
/// logic or Destroy, so this class never sets its own toBeRemoved.
/// </summary>
public class SE_ShellShock : StatusEffect //random debuffs every so often
{
    /// <summary>
    /// Seconds since the last roll. It starts at 0 and is the single clock that both the removal
    /// and the next roll are measured against.
    /// </summary>
    float timeSinceLastDebuff;
    /// <summary>
    /// Seconds after the last roll at which the next roll happens, from 30 to 200.
    /// </summary>
    float nextDebuffSpawn;
    /// <summary>
    /// Seconds after the last roll at which the current debuff is flagged for removal. It starts at
    /// 0, but nothing is removed before the first roll because debuff is still null.
    /// </summary>
    float nextDebuffRemove;
    StatusEffect debuff;
    /// <summary>
    /// Ensures the current debuff is flagged for removal only once per roll cycle.
    /// </summary>
    bool debuffRemoved;
    public SE_ShellShock(GameEntity parent, GameEntity caster)
    : base(parent, caster)
    {
        // The first roll comes 30 to 200 seconds after the effect starts.
        nextDebuffSpawn = Random.Range(30.0f, 200.0f);
        effectType = StatusEffectType.shellshock;
        effectGlobalStacking = false;
        stackAmount = 1;
        statusEffectIconName = "SEIcon_ShellShock";
        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, true, false, false, true, false, false, false, false, false, false, false, false, false);
        statusEffectName = Language.GetTranslationByOriginal("Shell-Shock");
        statusEffectDescription = Language.GetTranslationByOriginal("Undispellable! Target is randomly afflicted by other psychological or neurological debuffs.");
        AddStatusEffectGroupsToDescription();
        effectPrefab = EffectContainer.instance.fearPrefab;
        indicatorPrefab = EffectContainer.instance.generalDebuffPrefab;

    }

    public override void Process()
    {
        if (toBeRemoved)
            return;

        base.Process();

        // Advances the shared clock by the frame time. The removal check runs before the spawn
        // check, so a debuff whose removal time equals the spawn time is still flagged before the
        // new roll replaces it.
        timeSinceLastDebuff += Time.deltaTime;

        // For example, with nextDebuffRemove = 45, the debuff added by the last roll is flagged
        // once 45 s have passed. It then lingers until the effect system removes it, and no second
        // flag is set before the next roll.
        if (debuff != null && !debuffRemoved && timeSinceLastDebuff >= nextDebuffRemove)
        {
            debuff.toBeRemoved = true;
            debuffRemoved = true;
        }

        if (timeSinceLastDebuff >= nextDebuffSpawn)
        {
            // Only values 0 to 13 of this range pick a debuff, so roughly 14 rolls in 1010 produce
            // one. Every other roll leaves the debuff reference empty.
            debuff = null;
            int n = Random.Range(0, 1010);

            switch (n)
            {
                case 0:
                    // This debuff gets 5% of the carrier's total max health as its extra argument.
                    // A carrier with 2000 max health passes 100.
                    debuff = new SE_LethalSpinalSpasms(parentEntity, null, parentEntity.actualStatics.TotalMaxHealth(false)*0.05f);
                    break;

                case 1:
                    debuff = new SE_PersistentTremors(parentEntity, null);
                    break;

                case 2:
                    debuff = new SE_Agnosia(parentEntity, null);
                    break;

                case 3:
                    debuff = new SE_IntenseTinnitus(parentEntity, null);
                    break;

                case 4:
                    debuff = new SE_Depression(parentEntity, null);
                    break;

                case 5:
                    debuff = new SE_Fear(parentEntity, null, 10);
                    break;

                case 6:
                    debuff = new SE_Pacified(parentEntity, null);
                    break;

                case 7:
                    debuff = new SE_Mania(parentEntity, null);
                    break;

                case 8:
                    debuff = new SE_SelfHarming(parentEntity, null);
                    break;

                case 9:
                    debuff = new SE_Catatonic(parentEntity, null);
                    break;

                case 10:
                    debuff = new SE_Altruistic(parentEntity, null);
                    break;

                case 11:
                    debuff = new SE_AbnormallyFocused(parentEntity, null);
                    break;

                case 12:
                    debuff = new SE_Masochistic(parentEntity, null);
                    break;

                case 13:
                    debuff = new SE_Paranoid(parentEntity, null);
                    break;


                default: break;
            }

            // Only the host adds the debuff, because clients receive status effects over the
            // network. When the roll misses, debuff is null and nothing is added here.
            if (debuff != null && !MonoSingletonMultiScene<NetworkManager>.instance.isClient)
                parentEntity.actualStatics.AddNewStatusEffect(debuff, false);

            // Rolls both intervals for the next cycle, measured from the reset clock below. The
            // float Random.Range includes both ends.
            nextDebuffSpawn = Random.Range(30.0f, 200.0f);
            // The removal time falls between 10 s and the next spawn time. For example, a spawn
            // time of 120 gives removal somewhere in 10–120, so each debuff is flagged no later
            // than the roll that follows it.
            nextDebuffRemove = Random.Range(10.0f, nextDebuffSpawn);
            // Resetting the clock and the removed flag here starts a new cycle even when the roll
            // missed and no debuff was added.
            timeSinceLastDebuff = 0;
            debuffRemoved = false;
        }
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        return new SE_ShellShock(parent, caster);
    }
}


/// <summary>
/// Uses the threat-table pattern of the other behaviour debuffs with a fixed 8-second duration set
/// in the constructor. It ends early if a non-null caster dies.
/// </summary>
public class SE_Paranoid : StatusEffect
{
    public SE_Paranoid(GameEntity parent, GameEntity caster)
    : base(parent, caster)
    {
        timeSinceStartup = 0;
        // This value overrides any duration set by the base constructor, so every Paranoid
        // instance lasts 8 s of timeSinceStartup.
        duration = 8f;
        effectType = StatusEffectType.paranoid;
        effectGlobalStacking = false;
        stackAmount = 1;
        statusEffectIconName = "SEIcon_Paranoid";
        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, true, false, false, true, false, false, false, false, false, false, false, false, false);
        statusEffectName = Language.GetTranslationByOriginal("Paranoid");
        statusEffectDescription = Language.GetTranslationByOriginal("Target sometimes shoots allies or runs away from them.");
        AddStatusEffectGroupsToDescription();
        effectPrefab = EffectContainer.instance.fearPrefab;
        indicatorPrefab = EffectContainer.instance.mcPrefab;
    }

    /// <summary>
    /// Friendly entities in the room enter the carrier's threat table, each with that entity's
    /// threat on its own target, or 1 when it has none.
    /// </summary>
    public override void Activate()
    {
        base.Activate();
        foreach (Entity e in parentEntity.currentRoom.entities)
            if (e.IsFriendly(parentEntity))
            {
                parentEntity.threat.AddEntity(e);
                parentEntity.threat.IncreaseThreat(e, e.target != null ? e.threat.GetThreat(e.target) : 1);
            }
    }

    public override void Process()
    {
        if (toBeRemoved)
            return;

        base.Process();

        if (timeSinceStartup > duration)
            toBeRemoved = true;

        if (caster != null && caster.dead)
            toBeRemoved = true;
    }

    /// <summary>
    /// Removes the threat links with supposed friends in both directions before base teardown, so
    /// allies stop being targets once the effect ends.
    /// </summary>
    public override void Destroy()
    {
        List<Entity> entitiesToRemove = parentEntity.threat.GetEntities(e => parentEntity.IsSupposedToBeFriendly(e));

        foreach (Entity f in entitiesToRemove)
        {
            parentEntity.threat.RemoveEntity(f);
            f.threat.RemoveEntity(parentEntity);
        }

        base.Destroy();
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        return new SE_Paranoid(parent, caster);
    }
}

/// <summary>
/// Lowers speed through speedStatusEffect by a flat amount. The base receives the negated value, so
/// amount 25 becomes a -25 modifier.
/// </summary>
public class SE_Lethargy : StatModifyEffect
{
    /// <summary>
    /// Keeps the positive amount so that counters, spreading clones and the network packet can
    /// rebuild the effect with the same strength.
    /// </summary>
    float modAmount;

    public SE_Lethargy(GameEntity parent, GameEntity caster, float effectDuration, float amount)
    : base(parent, caster, effectDuration, new float[] { -amount },
           new StatusModifyEffect[] { parent.actualStatics.speedStatusEffect })
    {
        effectType = StatusEffectType.lethargy;
        stackAmount = 1;
        effectGlobalStacking = false;
        statusEffectIconName = "SEIcon_Lethargy";
        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, true, true, true, false, true, false, false, false, false, false, false, true);
        statusEffectName = Language.GetTranslationByOriginal("Lethargy");
        statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Decreases speed by {0}."), red + amount.ToString("N0") + white);
        AddStatusEffectGroupsToDescription();
        modAmount = amount;
        indicatorPrefab = EffectContainer.instance.snarePrefab;
    }

    /// <summary>
    /// Builds the same debuff with parent and caster swapped, so the counter lands on the original
    /// caster with equal duration and amount.
    /// </summary>
    protected override StatusEffect CounterConstructor()
    {
        return new SE_Lethargy(caster, parentEntity, duration, modAmount);
    }

    /// <summary>
    /// Copies this debuff onto another entity with the same duration and amount. Humiliated and
    /// Brain Freeze do not override this method.
    /// </summary>
    public override StatusEffect SpreadingClone(GameEntity randomEntity, GameEntity caster)
    {
        return new SE_Lethargy(randomEntity, caster, duration, modAmount);
    }

    /// <summary>
    /// Writes duration and then amount after the base data, and Deserialize must read them in that
    /// same order.
    /// </summary>
    public override void Serialize(NetPacket p)
    {
        base.Serialize(p);
        p.Write(duration);
        p.Write(modAmount);
    }

    /// <summary>
    /// Reads the two floats back in the order Serialize wrote them. Swapping the reads would turn
    /// the duration into the stat penalty.
    /// </summary>
    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        float duration = p.ReadFloat();
        float amount = p.ReadFloat();
        return new SE_Lethargy(parent, caster, duration, amount);
    }
}

/// <summary>
/// Lowers willpower through willpowerStatusEffect by the given amount. It has the same counter and
/// serialization shape as Lethargy but no spreading-clone override.
/// </summary>
public class SE_Humiliated : StatModifyEffect
{
    float modAmount;

    public SE_Humiliated(GameEntity parent, GameEntity caster, float effectDuration, float amount)
    : base(parent, caster, effectDuration, new float[] { -amount },
           new StatusModifyEffect[] { parent.actualStatics.willpowerStatusEffect })
    {
        effectType = StatusEffectType.humiliated;
        stackAmount = 1;
        effectGlobalStacking = false;
        statusEffectIconName = "SEIcon_Humiliated";
        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, true, false, false, true, false, true, false, false, false, false, false, false, true);
        statusEffectName = Language.GetTranslationByOriginal("Humiliated");
        statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Decreases willpower by {0}."), red + amount.ToString("N0") + white);
        AddStatusEffectGroupsToDescription();
        modAmount = amount;
        indicatorPrefab = EffectContainer.instance.generalDebuffPrefab;
    }

    /// <summary>
    /// Aims the same willpower penalty back at the caster by swapping parent and caster.
    /// </summary>
    protected override StatusEffect CounterConstructor()
    {
        return new SE_Humiliated(caster, parentEntity, duration, modAmount);
    }

    public override void Serialize(NetPacket p)
    {
        base.Serialize(p);
        p.Write(duration);
        p.Write(modAmount);
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        float duration = p.ReadFloat();
        float amount = p.ReadFloat();
        return new SE_Humiliated(parent, caster, duration, amount);
    }
}

/// <summary>
/// Lowers intelligence by the given amount via intelligenceStatusEffect. Like Humiliated, it
/// overrides no spreading clone.
/// </summary>
public class SE_BrainFreeze : StatModifyEffect
{
    float modAmount;

    public SE_BrainFreeze(GameEntity parent, GameEntity caster, float effectDuration, float amount)
    : base(parent, caster, effectDuration, new float[] { -amount },
           new StatusModifyEffect[] { parent.actualStatics.intelligenceStatusEffect })
    {
        effectType = StatusEffectType.brainFreeze;
        stackAmount = 1;
        effectGlobalStacking = false;
        statusEffectIconName = "SEIcon_BrainFreeze";
        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, true, false, true, true, false, true, false, false, false, false, false, false, true);
        statusEffectName = Language.GetTranslationByOriginal("Brain Freeze");
        statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Decreases intelligence by {0}."), red + amount.ToString("N0") + white);
        AddStatusEffectGroupsToDescription();
        modAmount = amount;
        indicatorPrefab = EffectContainer.instance.generalDebuffPrefab;
    }

    /// <summary>
    /// The counter version puts the same intelligence penalty on the original caster.
    /// </summary>
    protected override StatusEffect CounterConstructor()
    {
        return new SE_BrainFreeze(caster, parentEntity, duration, modAmount);
    }

    public override void Serialize(NetPacket p)
    {
        base.Serialize(p);
        p.Write(duration);
        p.Write(modAmount);
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        float duration = p.ReadFloat();
        float amount = p.ReadFloat();
        return new SE_BrainFreeze(parent, caster, duration, amount);
    }
}

/// <summary>
/// Lowers agility by the given amount through agilityStatusEffect, with counter, spreading clone
/// and two-float serialization matching Lethargy.
/// </summary>
public class SE_MuscleTears : StatModifyEffect
{
    float modAmount;

    public SE_MuscleTears(GameEntity parent, GameEntity caster, float effectDuration, float amount)
    : base(parent, caster, effectDuration, new float[] { -amount },
           new StatusModifyEffect[] { parent.actualStatics.agilityStatusEffect })
    {
        effectType = StatusEffectType.muscleTears;
        stackAmount = 1;
        effectGlobalStacking = false;
        statusEffectIconName = "SEIcon_MuscleTears";
        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, true, false, true, false, true, false, false, false, false, false, false, true);
        statusEffectName = Language.GetTranslationByOriginal("Muscle Tears");
        statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Decreases agility by {0}."), red + amount.ToString("N0") + white);
        AddStatusEffectGroupsToDescription();
        modAmount = amount;
        indicatorPrefab = EffectContainer.instance.generalDebuffPrefab;
    }

    protected override StatusEffect CounterConstructor()
    {
        return new SE_MuscleTears(caster, parentEntity, duration, modAmount);
    }

    /// <summary>
    /// A spreading copy on another entity keeps the original duration and amount.
    /// </summary>
    public override StatusEffect SpreadingClone(GameEntity randomEntity, GameEntity caster)
    {
        return new SE_MuscleTears(randomEntity, caster, duration, modAmount);
    }

    public override void Serialize(NetPacket p)
    {
        base.Serialize(p);
        p.Write(duration);
        p.Write(modAmount);
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        float duration = p.ReadFloat();
        float amount = p.ReadFloat();
        return new SE_MuscleTears(parent, caster, duration, amount);
    }
}

/// <summary>
/// Lowers stamina by the given amount via staminaStatusEffect, with counter, spreading clone and
/// two-float serialization matching Lethargy.
/// </summary>
public class SE_Exhausted : StatModifyEffect
{
    float modAmount;

    public SE_Exhausted(GameEntity parent, GameEntity caster, float effectDuration, float amount)
    : base(parent, caster, effectDuration, new float[] { -amount },
           new StatusModifyEffect[] { parent.actualStatics.staminaStatusEffect })
    {
        effectType = StatusEffectType.exhausted;
        stackAmount = 1;
        effectGlobalStacking = false;
        statusEffectIconName = "SEIcon_Exhausted";
        statusEffectGroup = new StatusEffectGroupContainer(true, false, false, false, true, true, true, false, true, false, false, false, false, false, false, true);
        statusEffectName = Language.GetTranslationByOriginal("Exhausted");
        statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Decreases stamina by {0}."), red + amount.ToString("N0") + white);
        AddStatusEffectGroupsToDescription();
        modAmount = amount;
        indicatorPrefab = EffectContainer.instance.armorDebuffPrefab;
    }

    /// <summary>
    /// Swaps parent and caster so that the countered stamina loss hits whoever applied it.
    /// </summary>
    protected override StatusEffect CounterConstructor()
    {
        return new SE_Exhausted(caster, parentEntity, duration, modAmount);
    }

    public override StatusEffect SpreadingClone(GameEntity randomEntity, GameEntity caster)
    {
        return new SE_Exhausted(randomEntity, caster, duration, modAmount);
    }

    public override void Serialize(NetPacket p)
    {
        base.Serialize(p);
        p.Write(duration);
        p.Write(modAmount);
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        float duration = p.ReadFloat();
        float amount = p.ReadFloat();
        return new SE_Exhausted(parent, caster, duration, amount);
    }
}

/// <summary>
/// Combines a 10-second 0.7 movement speed multiplier (30% slower) with fire damage once per
/// second, using its own timers instead of base.Process.
/// </summary>
public class SE_StickyLava : StatMultiplyEffect
{
    float ticksPerSecond;
    float timeSinceLastTick;
    float tick;
    /// <summary>
    /// Only tickAmount is taken from outside. The 10 s duration, the multiplier and the one tick
    /// per second are fixed here, which is why Serialize writes only the tick.
    /// </summary>
    public SE_StickyLava(GameEntity parent, GameEntity caster, float tickAmount) :
        base(parent, caster, 10f, new float[] { 0.7f }, new StatusModifyEffect[] { parent.actualStatics.movementSpeedMultiplier })
    {
        stackAmount = 1;
        effectGlobalStacking = false;
        statusEffectIconName = "SEIcon_StickyLava";
        effectType = StatusEffectType.stickyLava;
        statusEffectGroup = new StatusEffectGroupContainer(true, false, false, false, false, false, true, false, true, false, true, false, false, false, true, true);
        statusEffectName = Language.GetTranslationByOriginal("Sticky Lava");
        ticksPerSecond = 1f;
        tick = tickAmount;
        // The displayed total assumes one tick per second for the whole duration. A tick of 12
        // over 10 s shows 120.
        statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Does {0} fire damage in {1} s. Movement speed is decreased by 30%"), red + (tick * duration).ToString("N0") + white, blue + duration + white);
        AddStatusEffectGroupsToDescription();
        indicatorPrefab = EffectContainer.instance.burnPrefab;
    }

    /// <summary>
    /// Replaces the base processing with its own clock, so timeSinceStartup is advanced here rather
    /// than by the base.
    /// </summary>
    public override void Process()
    {
        if (!toBeRemoved)
        {
            timeSinceStartup += Time.deltaTime;
            timeSinceLastTick += Time.deltaTime;
            // The interval is 1 / ticksPerSecond, so 1 s here. Resetting to 0 instead of
            // subtracting drops the frame overshoot, so ticks drift slightly later than whole
            // seconds.
            if (timeSinceLastTick > 1 / ticksPerSecond)
            {
                timeSinceLastTick = 0;
                // Damage is dealt only by a non-client peer and only while the carrier is alive.
                // The interval timer still resets when either condition fails.
                if (!parentEntity.dead && !MonoSingletonMultiScene<NetworkManager>.instance.isClient)
                {
                    parentEntity.OnDamage(casterEntity, null, tick, DamageType.fire, false, true);
                }
            }

            if (timeSinceStartup > duration)
            {
                toBeRemoved = true;
                return;
            }
        }
    }

    /// <summary>
    /// After the base data, only the per-tick damage is written, because every other parameter is
    /// fixed in the constructor.
    /// </summary>
    public override void Serialize(NetPacket p)
    {
        base.Serialize(p);
        p.Write(tick);
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        float tickAmount = p.ReadFloat();

        return new SE_StickyLava(parent, caster, tickAmount);
    }
}

/// <summary>
/// Counts down and then detonates an explosion at the carrier's position, dealt by the caster. This
/// effect has no persistent stat change.
/// </summary>
public class SE_ThermalBuildup : StatusEffect
{
    public SE_ThermalBuildup(GameEntity parent, GameEntity caster) : base(parent, caster)
    {
        stackAmount = 1;
        effectGlobalStacking = false;
        statusEffectIconName = "SEIcon_ThermalBuildup";
        effectType = StatusEffectType.thermalBuildup;
        statusEffectGroup = new StatusEffectGroupContainer(true, false, false, false, false, false, true, false, false, false, false, false, false, false, true, false);
        statusEffectName = Language.GetTranslationByOriginal("Thermal Buildup");
        statusEffectDescription = Language.GetTranslationByOriginal("Target explodes after 10s causing damage to nearby units.");
        AddStatusEffectGroupsToDescription();
        indicatorPrefab = EffectContainer.instance.bombPrefab;
    }

    /// <summary>
    /// Advances timeSinceStartup itself instead of calling base.Process. Nothing happens before
    /// duration is passed.
    /// </summary>
    public override void Process()
    {
        if (!toBeRemoved)
        {
            timeSinceStartup += Time.deltaTime;
            if (timeSinceStartup > duration)
            {
                // The explosion damage scales with the caster's level at 35 per level, so a level
                // 8 caster deals 280. This reads the caster's stats, so the effect needs a
                // non-null caster when it fires.
                ExplosionHandler.instance.CreateExplosion(caster, parentEntity.transform.position,
                ExplosionDamageSpot.feet, ExplosionType.explosion4, caster.actualStatics.baseStats.level * 35, 0.9f, DamageType.fire, 1.5f, 0.075f);
                // Flagging removal straight after the explosion and returning ensures the
                // explosion fires only once, even if Process runs again before the effect is torn
                // down.
                toBeRemoved = true;
                return;
            }
        }
    }
    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        return new SE_ThermalBuildup(parent, caster);
    }
}

/// <summary>
/// Disarms the carrier for the given duration and hides its weapon renderers, restoring both on
/// Destroy.
/// </summary>
public class SE_WeaponOverheat : StatusEffect
{
    public SE_WeaponOverheat(GameEntity parent, GameEntity caster, float effectDuration)
    : base(parent, caster)
    {
        effectType = StatusEffectType.weaponOverheat;
        stackAmount = 1;
        effectGlobalStacking = false;
        duration = effectDuration;
        statusEffectIconName = "SEIcon_WeaponOverheat";
        statusEffectDescription = Language.GetTranslationByOriginal("Cannot use weapons.");
        statusEffectGroup = new StatusEffectGroupContainer(true, false, false, false, false, false, true, false, false, false, false, true, false, false, false, false);
        statusEffectName = Language.GetTranslationByOriginal("Weapon Overheat");
        indicatorPrefab = EffectContainer.instance.ccWhirlPrefab;
    }

    public override void Process()
    {
        if (toBeRemoved)
            return;

        base.Process();

        if (timeSinceStartup > duration)
            toBeRemoved = true;
    }

    /// <summary>
    /// Sets disarmed and turns off each weapon renderer. The null checks skip the visual part for
    /// entities without a weapon or renderer list.
    /// </summary>
    public override void Activate()
    {
        base.Activate();
        parentEntity.SetState(Entity.State.disarmed, true);
        if (parentEntity.weapon != null && parentEntity.weapon.weaponRenderers != null)
        {
            foreach (Renderer r in parentEntity.weapon.weaponRenderers)
            {
                r.enabled = false;
            }
        }
    }

    /// <summary>
    /// Reverses Activate before base teardown by clearing disarmed and re-enabling every weapon
    /// renderer under the same null checks.
    /// </summary>
    public override void Destroy()
    {
        parentEntity.SetState(Entity.State.disarmed, false);
        if (parentEntity.weapon != null && parentEntity.weapon.weaponRenderers != null)
        {
            foreach (Renderer r in parentEntity.weapon.weaponRenderers)
            {
                r.enabled = true;
            }
        }
        base.Destroy();
    }

    /// <summary>
    /// Duration is the only extra value, because the constructor takes it as a parameter.
    /// </summary>
    public override void Serialize(NetPacket p)
    {
        base.Serialize(p);
        p.Write(duration);
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        float duration = p.ReadFloat();
        return new SE_WeaponOverheat(parent, caster, duration);
    }
}

/// <summary>
/// A 10-second debuff whose stackAmount is 3 where the others here use 1. At the 10% per
/// application in its description, three applications reach the stated 30% ceiling.
/// </summary>
public class SE_MoltenArmor : StatusEffect
{
    public SE_MoltenArmor(GameEntity parent, GameEntity caster) : base(parent, caster)
    {
        duration = 10f;
        timeSinceStartup = 0;
        effectType = StatusEffectType.polyoxidizing_jackets;
        effectGlobalStacking = false;
        // Three matches the description's ceiling, 3 × 10% = 30%.
        stackAmount = 3;
        statusEffectIconName = "SEIcon_MeltArmor";
        // The percentage is passed in already colour-tagged, unlike the other descriptions here,
        // which build tags from the red and white fields.
        statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Decreases armor by {0} per application (maximum 30%)."), "[C2565B]10%[FFFFFF]");
        statusEffectGroup = new StatusEffectGroupContainer(true, false, false, false, false, false, true, false, true, false, false, false, false, false, false, false);
        statusEffectName = Language.GetTranslationByOriginal("Molten Armor");
        indicatorPrefab = EffectContainer.instance.armorDebuffPrefab;
    }

    public override void Process()
    {
        if (toBeRemoved)
            return;

        base.Process();

        if (timeSinceStartup > duration)
        {
            toBeRemoved = true;
            return;
        }
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        return new SE_MoltenArmor(parent, caster);
    }
}

/// <summary>
/// Holds the carrier incapacitated like Catatonic, with the state set on Activate and on each
/// Process and cleared on Destroy. No duration is set in its constructor.
/// </summary>
public class SE_Hyperthermia : StatusEffect
{
    GameObject particleEffect;
    public SE_Hyperthermia(GameEntity parent, GameEntity caster) : base(parent, caster)
    {
        effectType = StatusEffectType.hyperthermia;
        effectGlobalStacking = false;
        stackAmount = 1;
        statusEffectIconName = "SEIcon_Hyperthermia";
        statusEffectDescription = Language.GetTranslationByOriginal("Target has lost consciousness.");
        AddStatusEffectGroupsToDescription();
        statusEffectGroup = new StatusEffectGroupContainer(true, false, false, false, false, false, true, false, false, false, true, false, false, false, false, false);
        statusEffectName = Language.GetTranslationByOriginal("Hyperthermia");
        effectPrefab = EffectContainer.instance.stunPrefab;
        indicatorPrefab = EffectContainer.instance.ccWhirlPrefab;
    }

    /// <summary>
    /// Reasserts incapacitated every frame before base processing while the effect is not flagged
    /// for removal.
    /// </summary>
    public override void Process()
    {
        if (toBeRemoved)
            return;

        parentEntity.SetState(Entity.State.incapacitated, true);

        base.Process();
    }

    public override void Activate()
    {
        base.Activate();

        parentEntity.SetState(Entity.State.incapacitated, true);
    }

    /// <summary>
    /// Clears incapacitated outright, then tears down the base effect.
    /// </summary>
    public override void Destroy()
    {
        parentEntity.SetState(Entity.State.incapacitated, false);

        base.Destroy();
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        return new SE_Hyperthermia(parent, caster);
    }
}

/// <summary>
/// A physical damage-over-time effect built on SE_HealthOverTime. Unlike the other effects here, it
/// is marked for global stacking.
/// </summary>
public class SE_Bleeding : SE_HealthOverTime
{
    public SE_Bleeding(GameEntity parent, GameEntity caster, float tick, float effectDuration)
    : base(parent, caster, tick, effectDuration, 1, DamageType.physical)
    {
        stackAmount = 1;
        effectGlobalStacking = true;
        statusEffectIconName = "SEIcon_BloodTransfusion";
        effectType = StatusEffectType.bleed;
        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, true, false, true, false, false, false, false, false, false, false, true, false);
        statusEffectName = Language.GetTranslationByOriginal("Bleeding");
        // The shown total is tick times duration, so 5 per tick over 8 s reads as 40.
        statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Does {0} physical damage in {1} s."), red + (tick * effectDuration).ToString("N0") + white, blue + effectDuration + white);
        AddStatusEffectGroupsToDescription();
        indicatorPrefab = EffectContainer.instance.bleedPrefab;
        effectCastPrefab = EffectContainer.instance.bleedProcPrefab;
    }

    /// <summary>
    /// Handles its own ticking instead of the base Process, using the bkb field as the interval
    /// accumulator and ticksPerSecond from the base class.
    /// </summary>
    public override void Process()
    {
        if (!toBeRemoved)
        {
            timeSinceStartup += Time.deltaTime;
            // The interval check is strict and the reset drops overshoot, so each tick comes
            // slightly after 1 / ticksPerSecond seconds.
            bkb += Time.deltaTime;
            if (bkb > 1 / ticksPerSecond)
            {
                bkb = 0;
                // Damage is applied only by a non-client peer and only while the carrier is alive,
                // using the tickAmount and damageType stored by the base constructor.
                if (!parentEntity.dead && !MonoSingletonMultiScene<NetworkManager>.instance.isClient)
                {
                    parentEntity.OnDamage(casterEntity, null, tickAmount, damageType, false, true);
                }
            }

            if (timeSinceStartup > duration)
            {
                toBeRemoved = true;
                return;
            }
        }
    }

    /// <summary>
    /// Writes tickAmount before duration, which is the reverse of the constructor's parameter names
    /// but matches the order Deserialize reads.
    /// </summary>
    public override void Serialize(NetPacket p)
    {
        base.Serialize(p);
        p.Write(tickAmount);
        p.Write(duration);
    }

    /// <summary>
    /// Reads tickAmount and then duration, matching Serialize, and passes them in the constructor's
    /// order (tick, duration).
    /// </summary>
    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        float tickAmount = p.ReadFloat();
        float duration = p.ReadFloat();

        return new SE_Bleeding(parent, caster, tickAmount, duration);
    }
}
#endregion
