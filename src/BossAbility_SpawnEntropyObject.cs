/*
 * An abstract base for boss abilities that summon a single helper object near the boss during one
 * named boss stage. Subclasses set activeStageName and call SpawnObject from Use.
 * OnBossStageChange enables the ability for that stage only. spawnedObject holds the one live
 * object and is cleared when the object dies, when the stage changes or when the boss dies.
 * OnObjectSpawn and OnObjectDeath are hooks that subclasses override to track their own data.
 */
using System.Collections;
using UnityEngine;

public abstract class BossAbility_SpawnEntropyObject : BossAbilityHandler
{

    /// <summary>
    /// The stage during which the ability may be used, compared with BossStage.name.
    /// </summary>
    protected string activeStageName;
    protected bool isAbilityActive;
    /// <summary>
    /// The single live summoned object, or null when there is none; subclasses check it in
    /// CanBeUsed.
    /// </summary>
    protected GameEntity spawnedObject;

    public BossAbility_SpawnEntropyObject(GameEntity parent) : base(parent)
    {
        bossAbility = BossAbility.spawnFearObject;
        hasTarget = false;
        castBarVisible = false;
        isInterrutable = false;
        cooldownTime = 7.5f;
        executionTime = 1.85f;
        stationaryTime = 3.0f;

        parent.OnEntityDeath += OnBossDeath;
        aiTaskID = 700; 
    }

    public override void OnBossStageChange(Boss boss, BossStage stage)
    {
        if (stage.name == activeStageName) {
            isAbilityActive = true;
        }
        else {
            // Leaving the active stage fades out any summoned object, so it does not remain once
            // its stage ends.
            isAbilityActive = false;

            // Remove the spawned object after a stage change.
            if (spawnedObject != null) {
                spawnedObject.DeactivateAndFadeOut();
                spawnedObject = null;
            }
        }
    }

    public override bool CanBeUsed(Boss user)
    { 
        return isAbilityActive && !IsInCooldown();
    }

    public override void StartUsing(GameEntity user)
    {
        base.StartUsing(user);

        if (user.entityAnimator != null) {
            user.entityAnimator.TriggerSpecialAction(4);
        }
    }

    protected void SpawnObject(GameEntity boss, GameObject model)
    {
        if (model == null) { return;  }

        Room subEntityRoom = boss.currentRoom;
        Vector3 position = boss.transform.position;
        // The object appears 0.75 to 1.5 units to the left or right of the boss, with the side
        // chosen by a coin flip.
        position.x += (Utils.FlipCoin(0.5f) ? -1.0f : 1.0f) * Random.Range(0.75f, 1.5f);

        float offset = subEntityRoom.CalculateRandomFloorOffset(position);
        // Its height is the floor height at that x, plus the room's random floor offset, plus
        // 1.25.
        position.y = subEntityRoom.FloorHeight(position.x, position.y) + offset + 1.25f;

        spawnedObject = SubEntity.SpawnSubEntity(model, 
                        subEntityRoom, position, boss, true, false, true) as GameEntity;

        spawnedObject.SetSpawnLootOnDeath(false);
        spawnedObject.SetRewardsXpOnDeath(false);
        // The summoned object gives no loot or XP and cannot drop aggro.
        spawnedObject.threat.SetAllowedToDropAggro(false);

        // OnObjectDeath clears spawnedObject when this object dies, which lets subclasses spawn a
        // new one.
        spawnedObject.OnEntityDeath += OnObjectDeath;
        spawnedObject.StartCoroutine(MovePanicBarDownSometimeInTheFuture(spawnedObject));
        OnObjectSpawn(spawnedObject);
    }

    protected virtual void OnObjectSpawn(GameEntity obj)
    {

    }

    protected virtual void OnObjectDeath(Entity obj, Entity killer)
    {
        if (obj == spawnedObject) {
            spawnedObject = null;
        }
    }

    private void OnBossDeath(Entity obj, Entity killer)
    {
        isAbilityActive = false;

        // Remove the spawned object when boss dies.
        if (spawnedObject != null) {
            spawnedObject.DeactivateAndFadeOut();
            spawnedObject = null;
        }
    }

    IEnumerator MovePanicBarDownSometimeInTheFuture(GameEntity entity)
    {
        // Waits one frame at a time until the health bar and its panic bar exist, then moves the
        // panic bar down by 0.5.
        while (entity.HealthBar == null || entity.HealthBar.panicBar == null) {
            yield return null;
        }
        entity.HealthBar.panicBar.offset = new Vector3(0.0f, -0.5f, -5f);
    }

}
