/// <summary>
/// Status effect whose duration is not set here, so the base value applies. It adds the room's
/// friendly entities to its parent's threat table on activation and clears them on removal. Process
/// flags removal when the duration passes or the caster dies. Destroy removes each entity the
/// parent is supposed to be friendly with from the parent's threat table, and removes the parent
/// from each of theirs.
/// </summary>
public class SE_Pacified : StatusEffect
{
    public SE_Pacified(GameEntity parent, GameEntity caster)
        : base(parent, caster)
    {
        timeSinceStartup = 0f;
        effectType = StatusEffectType.pacified;
        effectGlobalStacking = false;
        stackAmount = 1;
        statusEffectIconName = "SEIcon_Pacified";
        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, true, false, false, true, false, false, false, false, false, false, false, false, false);
        statusEffectName = Language.GetTranslationByOriginal("Pacified");
        statusEffectDescription = Language.GetTranslationByOriginal("Target doesn't want to shoot anyone (is still able to use tools though).");
        AddStatusEffectGroupsToDescription();
        indicatorPrefab = MonoSingleton<EffectContainer>.instance.ccWhirlPrefab;
    }

    public override void Activate()
    {
        base.Activate();
        foreach (Entity entity in parentEntity.currentRoom.entities)
        {
            if (entity.IsFriendly(parentEntity))
            {
                parentEntity.threat.AddEntity(entity);
                // A friend with a target adds the threat it holds against that target, and one
                // without a target adds 1.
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
        // Caster death ends the effect before the duration runs out, and Destroy then undoes the
        // threat entries.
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
        return new SE_Pacified(parent, caster);
    }
}
