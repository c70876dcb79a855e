/// <summary>
/// Status effect that turns its parent against every friendly entity in its room for a given
/// duration, making each of them a top threat and forcing the first one found as its target.
/// Process ends the effect on expiry or caster death. Destroy removes friendly entries from both
/// sides' threat tables and refreshes the parent's threat target. The duration is serialized so
/// remote copies match.
/// </summary>
public class SE_MindControl : StatusEffect
{
    public SE_MindControl(GameEntity parent, GameEntity caster, float effectDuration)
        : base(parent, caster)
    {
        timeSinceStartup = 0f;
        duration = effectDuration;
        effectType = StatusEffectType.mindControl;
        effectGlobalStacking = false;
        stackAmount = 1;
        statusEffectIconName = "SEIcon_MindControl";
        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, true, false, true, true, false, false, false, false, false, false, false, false, false);
        statusEffectName = Language.GetTranslationByOriginal("Mind Control");
        statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Target is controlled by the enemy for {0}s."), duration.ToString("N0"));
        AddStatusEffectGroupsToDescription();
        indicatorPrefab = MonoSingleton<EffectContainer>.instance.mcPrefab;
    }

    public override void Activate()
    {
        base.Activate();
        // The baseline is the current highest threat plus 10, and each friend gains 1.1 times
        // that. For example, a highest value of 50 gives 60, so each friend gains 66, which alone
        // exceeds the old top value of 50.
        float highestThreat = parentEntity.threat.GetHighestThreatValue() + 10f;
        Entity overrideTarget = null;
        parentEntity.currentRoom.ForEachEntity(delegate (Entity entity)
        {
            if (entity.IsFriendly(parentEntity))
            {
                parentEntity.threat.AddEntity(entity);
                parentEntity.threat.IncreaseThreat(entity, 1.1f * highestThreat);
                // Only the first friend the room iteration reaches becomes the forced target, so
                // the choice depends on the room's entity order.
                overrideTarget = overrideTarget ?? entity; // Set first found room entity to overridetarget
            }
        });

        if (overrideTarget != null)
        {
            parentEntity.SetOverrideTargetEntity(overrideTarget);
        }
        parentEntity.threat.UpdateThreatEntity();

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
        parentEntity.threat.UpdateThreatEntity();
        base.Destroy();
    }

    public override void Serialize(NetPacket p)
    {
        base.Serialize(p);
        p.Write(duration);
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        float duration = p.ReadFloat();
        return new SE_MindControl(parent, caster, duration);
    }
}
