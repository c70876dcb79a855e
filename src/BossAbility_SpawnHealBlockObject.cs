/// <summary>
/// The entropy_stage3 summon: on the server side it spawns final_boss_heal_block_object near the
/// boss and makes the boss say a line. Unlike the fear object, it is usable only while no summoned
/// object exists, so the current object must die or be removed before another can appear.
/// </summary>
public class BossAbility_SpawnHealBlockObject : BossAbility_SpawnEntropyObject
{
    public BossAbility_SpawnHealBlockObject(GameEntity parent) : base(parent)
    {
        bossAbility = BossAbility.spawnHealBlockObject;
        actionDescription = "Blocking heals";
        activeStageName = "entropy_stage3";
    }

    public override bool CanBeUsed(Boss user)
    { 
        return base.CanBeUsed(user) && spawnedObject == null;
    }

    public override void Use(GameEntity user)
    {
        base.Use(user);
        StopUsing(user, true);

        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient) { return; }

        if (spawnedObject == null) {
            SpawnObject(user, EntityModelManager.instance.GetModel("final_boss_heal_block_object"));
        }
    }

    protected override void OnObjectSpawn(GameEntity obj)
    {
        parentEntity.SayLine("final_boss_summon_heal_block");
    }
}
