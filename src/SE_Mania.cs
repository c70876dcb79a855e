/// <summary>
/// Stat-multiplying effect that turns its parent against the friendly entities in its room while
/// changing its speed and hit-rating multipliers. Activate adds each friend to the parent's threat
/// table. Process ends the effect on expiry or when the caster dies. Destroy clears friendly
/// entries from both sides' threat tables, runs the base teardown, then calls RemoveEffect.
/// </summary>
public class SE_Mania : StatMultiplyEffect
{
    /// <summary>
    /// The two arrays pair by index: 1.4 goes with the speed multiplier and 0.9 with the hit-rating
    /// multiplier. Reordering one array without the other swaps which stat gets which factor.
    /// </summary>
    public SE_Mania(GameEntity parent, GameEntity caster)
        : base(parent, caster, 0f, new[] { 1.4f, .9f }, new[] { parent.actualStatics.speedMultiplier, parent.actualStatics.hitRatingMultiplier })
    {
        timeSinceStartup = 0f;
        effectType = StatusEffectType.depression;
        effectGlobalStacking = false;
        stackAmount = 1;
        statusEffectIconName = "SEIcon_Mania";
        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, true, false, false, true, false, false, false, false, false, false, false, false, true);
        statusEffectName = Language.GetTranslationByOriginal("Mania");
        statusEffectDescription = Language.GetTranslationByOriginal("Target doesn't obey commands. Speed increased by 40%, hit rating decreased by 10%.");
        AddStatusEffectGroupsToDescription();
        effectPrefab = MonoSingleton<EffectContainer>.instance.fearPrefab;
        indicatorPrefab = MonoSingleton<EffectContainer>.instance.mcPrefab;
    }

    public override void Activate()
    {
        base.Activate();
        foreach (Entity entity in parentEntity.currentRoom.entities)
        {
            if (entity.IsFriendly(parentEntity))
            {
                parentEntity.threat.AddEntity(entity);
                // For example, a friend holding 30 threat against its own target adds 30, and a
                // friend with no target adds 1.
                parentEntity.threat.IncreaseThreat(entity, (entity.target != null) ? entity.threat.GetThreat(entity.target) : 1f);
            }
        }
    }

    public override void Process()
    {
        if (toBeRemoved)
        {
            return;
        }
        base.Process();
        if (timeSinceStartup > duration)
        {
            toBeRemoved = true;
        }
        if (caster.dead)
        {
            toBeRemoved = true;
        }
    }

    public override void Destroy()
    {
        var wasFriendly = parentEntity.threat.GetEntities(e => parentEntity.IsSupposedToBeFriendly(e));
        foreach (var ent in wasFriendly)
        {
            parentEntity.threat.RemoveEntity(ent);
            ent.threat.RemoveEntity(parentEntity);
        }
        base.Destroy();
        RemoveEffect();
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        return new SE_Mania(parent, caster);
    }
}
