/// <summary>
/// Status effect that makes its parent treat every friendly entity in its current room as a threat
/// for 15 seconds, then undoes that when it ends. Activate adds each friend to the parent's threat
/// table. Process flags the effect for removal once the elapsed time passes the duration. Destroy
/// removes every listed entity the parent is supposed to be friendly with from the parent's threat
/// table, and removes the parent from each of theirs, before the base teardown runs.
/// </summary>
public class SE_Agnosia : StatusEffect
{
    public SE_Agnosia(GameEntity parent, GameEntity caster)
        : base(parent, caster)
    {
        timeSinceStartup = 0f;
        duration = 15f;
        effectType = StatusEffectType.agnosia;
        effectGlobalStacking = false;
        stackAmount = 1;
        statusEffectIconName = "SEIcon_Agnosia";
        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, false, true, true, false, false, false, false, false, false, false, false, false);
        statusEffectName = Language.GetTranslationByOriginal("Agnosia");
        statusEffectDescription = Language.GetTranslationByOriginal("Can't tell a friend from a foe for 60s.");
        AddStatusEffectGroupsToDescription();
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
                // A friend that has a target adds threat equal to what it holds against its own
                // target. For example, a friend holding 40 against its target adds 40, and a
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
        return new SE_Agnosia(parent, caster);
    }
}
