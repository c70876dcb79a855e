/// <summary>
/// The entropy_stage2 summon. The first use spawns final_boss_fear_object near the boss and makes
/// the boss say a line; later uses queue EnemyAITask_UseAoeFear at priority 10 on the existing
/// object. CanBeUsed allows a use when no object exists, or when the object's EnemyAbility_AoeFear
/// can be used. That ability is looked up on spawn and cleared when the object dies. Spawning and
/// the fear task happen only on the server side.
/// </summary>
public class BossAbility_SpawnFearObject : BossAbility_SpawnEntropyObject
{
    EnemyAbility_AoeFear fearAbility;

    public BossAbility_SpawnFearObject(GameEntity parent) : base(parent)
    {
        bossAbility = BossAbility.spawnFearObject;
        actionDescription = "Fearing";
        activeStageName = "entropy_stage2";
    }

    public override bool CanBeUsed(Boss user)
    { 
        return base.CanBeUsed(user) && (spawnedObject == null || (fearAbility != null && fearAbility.CanBeUsed()));
    }

    public override void Use(GameEntity user)
    {
        base.Use(user);
        StopUsing(user, true);

        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient) { return; }

        if (spawnedObject == null) {
            SpawnObject(user, EntityModelManager.instance.GetModel("final_boss_fear_object"));
        }
        else {
            // Let the existing fear object use its fear again
            spawnedObject.ai.AddTask(new EnemyAITask_UseAoeFear(spawnedObject.ai), 10, true);
        }
    }

    protected override void OnObjectSpawn(GameEntity obj)
    {
        fearAbility = obj.GetToolUsage<EnemyAbility_AoeFear>();
        if (fearAbility == null) {
            UnityEngine.Debug.LogError("Could not find fear ability!");
        }

        // Say some line
        parentEntity.SayLine("final_boss_summon_fear");
    }

    protected override void OnObjectDeath(Entity obj, Entity killer)
    {
        if (obj == spawnedObject) {
            fearAbility = null;
        }

        base.OnObjectDeath(obj, killer);
    }
}
