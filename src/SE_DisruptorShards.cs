/// <summary>
/// Applies a 15 second debuff. When it is built on a non-client, it strips any castShield,
/// auraShield or highEnergyShield effects the target already has. Process returns once the effect
/// is flagged and flags it when timeSinceStartup exceeds duration. Deserialize passes no extra
/// data, so the constructor runs again and checks isClient again on the receiving side.
/// </summary>
public class SE_DisruptorShards : StatusEffect
{
    public SE_DisruptorShards(GameEntity parent, GameEntity caster) : base(parent, caster)
    {
        duration = 15f;
        timeSinceStartup = 0f;
        effectType = StatusEffectType.disruptorShards;
        effectGlobalStacking = false;
        stackAmount = 1;
        statusEffectIconName = "SEIcon_DisruptorShards";
        statusEffectDescription = Language.GetTranslationByOriginal("Target is immune to absorbs shields for 15s.");
        statusEffectGroup = new StatusEffectGroupContainer(false, false, true, false, false, false, true, false, false, false, false, false, false, false, false, false);
        statusEffectName = Language.GetTranslationByOriginal("Disruptor Shards");
        // This is called after the group container and the name are assigned.
        AddStatusEffectGroupsToDescription();
        indicatorPrefab = MonoSingleton<EffectContainer>.instance.radiationDebuff2Prefab;
        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            // Each removal is guarded by a HasDebuffOfType check, so shield types the target lacks
            // are skipped. Shields gained after construction are not touched here.
            if (parent.actualStatics.HasDebuffOfType(StatusEffectType.castShield))
            {
                parent.actualStatics.RemoveStatusEffectsOfType(StatusEffectType.castShield);
            }
            if (parent.actualStatics.HasDebuffOfType(StatusEffectType.auraShield))
            {
                parent.actualStatics.RemoveStatusEffectsOfType(StatusEffectType.auraShield);
            }
            if (parent.actualStatics.HasDebuffOfType(StatusEffectType.highEnergyShield))
            {
                parent.actualStatics.RemoveStatusEffectsOfType(StatusEffectType.highEnergyShield);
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

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        return new SE_DisruptorShards(parent, caster);
    }
}
