/// <summary>
/// Status effect that, for 40 seconds, turns its parent against the friendly entities in its room.
/// Activate adds each friend to the parent's threat table. Process flags removal only once the
/// duration passes, with no check on the caster. Destroy removes every entity the parent is
/// supposed to be friendly with from its threat table, and removes the parent from theirs, before
/// the base teardown.
/// </summary>
public class SE_NeuralReprogramming : StatusEffect
{

    public SE_NeuralReprogramming(GameEntity parent, GameEntity caster)
        : base(parent, caster)
    {
        timeSinceStartup = 0f;
        duration = 40f;
        effectType = StatusEffectType.neuralReprogramming;
        effectGlobalStacking = false;
        stackAmount = 1;
        statusEffectIconName = "SEIcon_NeuralReprogramming";
        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, false, true, true, false, false, false, false, false, false, false, false, false);
        statusEffectName = Language.GetTranslationByOriginal("Neural Reprogramming");
        statusEffectDescription = Language.GetTranslationByOriginal("Attacks nearby allies for 40s.");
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
                // The lookup uses the friend's own target, not the parent. For example, a friend
                // holding 25 threat against its target adds 25, and a friend with no target adds
                // 1.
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
        var wasFriendly = parentEntity.threat.GetEntities(e => parentEntity.IsSupposedToBeFriendly(e) );
        foreach (var ent in wasFriendly)
        {
            parentEntity.threat.RemoveEntity(ent);
            ent.threat.RemoveEntity(parentEntity);
        }
        base.Destroy();
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        return new SE_NeuralReprogramming(parent, caster);
    }
}
