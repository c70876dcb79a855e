/// <summary>
/// Status effect that turns its parent against every other friendly entity in its room until its
/// duration passes or its caster dies. Activate adds each such friend to the parent's threat table,
/// weighted by the threat that friend holds against its own target, or 1 if it has none. Process
/// flags removal on expiry or caster death. Destroy removes every entity the parent is supposed to
/// be friendly with from the parent's threat table, and removes the parent from each of theirs.
/// </summary>
public class SE_Depression : StatusEffect
{
    public SE_Depression(GameEntity parent, GameEntity caster)
        : base(parent, caster)
    {
        timeSinceStartup = 0f;
        effectType = StatusEffectType.depression;
        effectGlobalStacking = false;
        stackAmount = 1;
        statusEffectIconName = "SEIcon_Depression";
        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, true, false, false, true, false, false, false, false, false, false, false, false, false);
        statusEffectName = Language.GetTranslationByOriginal("Depression");
        statusEffectDescription = Language.GetTranslationByOriginal("Target idles for random durations of time.");
        AddStatusEffectGroupsToDescription();
        effectPrefab = MonoSingleton<EffectContainer>.instance.fearPrefab;
        indicatorPrefab = MonoSingleton<EffectContainer>.instance.mcPrefab;
    }

    public override void Activate()
    {
        base.Activate();
        foreach (Entity entity in parentEntity.currentRoom.entities)
        {
            // The parent itself is skipped, so it never gains threat against itself.
            if (entity != parentEntity && entity.IsFriendly(parentEntity))
            {
                parentEntity.threat.AddEntity(entity);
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
        // Checked every frame after the timer check, so the effect ends in the frame the caster is
        // seen dead, even partway through its duration.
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
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        return new SE_Depression(parent, caster);
    }
}
