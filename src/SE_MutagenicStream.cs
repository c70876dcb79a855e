/// <summary>
/// Slows healing and counts the healing an entity receives; each time the running total reaches
/// half the entity's maximum health, it spawns an aggressive tumor owned by the caster. Only a
/// non-client subscribes OnHeal in the constructor and unsubscribes it in Destroy, so tumors spawn
/// only there and the two checks must stay matched. The effect lasts 60 seconds, flagged in Process
/// once timeSinceStartup exceeds duration.
/// </summary>
public class SE_MutagenicStream : StatusEffect
{
    private float tumorSpawnThreshold;

    private float healAmount;

    public SE_MutagenicStream(GameEntity parent, GameEntity caster) : base(parent, caster)
    {
        duration = 60f;
        timeSinceStartup = 0f;
        effectType = StatusEffectType.mutagenicStream;
        effectGlobalStacking = false;
        stackAmount = 1;
        statusEffectIconName = "SEIcon_MutagenicStream";
        statusEffectDescription = Language.GetTranslationByOriginal("Healing is 80% less effective. If the entity receives enough healing, a tumor will spawn from the entity.");
        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, false, false, true, false, false, false, false, false, false, false, false, false);
        statusEffectName = Language.GetTranslationByOriginal("Mutagenic Stream");
        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            parentEntity.OnEntityHeal += OnHeal;
        }
        // The threshold is fixed at construction; for example, 200 max health gives 100, and later
        // changes to max health do not move it.
        tumorSpawnThreshold = 0.5f * parent.actualStatics.TotalMaxHealth(false);
        effectCastPrefab = MonoSingleton<EffectContainer>.instance.mutagenicStreamHitPrefab;
        indicatorPrefab = MonoSingleton<EffectContainer>.instance.generalDebuffPrefab;
    }

    public override void Destroy()
    {
        base.Destroy();
        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            parentEntity.OnEntityHeal -= OnHeal;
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

    private void OnHeal(Entity healedEntity, Entity healer, float amount)
    {
        healAmount += amount;
        // Heals of 60 and then 50 reach 110, which is at least 100, so one tumor spawns. The reset
        // below drops the extra 10 instead of carrying it over, so even a very large heal spawns
        // at most one tumor.
        if (healAmount >= tumorSpawnThreshold)
        {
            // Create a friendly tumor which will target enemies.
            UnityEngine.GameObject model = EntityModelManager.instance.GetModel("friendly_tumor");
            if (model != null)
            {
                // The spawn point is shifted along x by a random amount between -0.5 and 0.5.
                GameEntity gameEntity = SubEntity.SpawnSubEntity(model, parentEntity.currentRoom, parentEntity.transform.position + new UnityEngine.Vector3(UnityEngine.Random.Range(-0.5f, 0.5f), 0f, 0f), null, true, false, true) as GameEntity;
                gameEntity.owner = casterEntity;
                gameEntity.ai.SetProfile(MonoSingleton<EntityAIProfileManager>.instance.GetProfile("pet_aggressive", null));
            }
            // The reset also runs when no model is found, so that healing is used up without a
            // spawn.
            healAmount = 0f;
        }
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        return new SE_MutagenicStream(parent, caster);
    }
}
