/*
 * Lets a cocoon hatch a devourer enemy after a visible 15 second cast, and then the cocoon dies.
 * Use ends the ability and plays special action 1 everywhere, but only non-client instances start
 * the hatch coroutine on the caster. The coroutine keeps the cocoon invincible through its two
 * waits. SpawnSubEntity places the enemy in the room's random event and threat list and broadcasts
 * it when hosting. Finally the cocoon is killed and deactivated.
 */
using UnityEngine;
using System.Collections;

public class EnemyAbility_CocoonHatch : EnemyAbilityHandler
{
    public EnemyAbility_CocoonHatch(GameEntity parent)
        : base(parent)
    {
        hasTarget = false;
        isStaticTool = true;
        cooldownTime = 15f;

        executionTime = 15f;
        stationaryTime = 5.0f;
        castBarVisible = true;
        isInterrutable = false;

        usageType = ToolUsage.enemy_cocoon_hatch;
        aiTaskIDs = new int[] {EnemyAITask.cocoonHatch};
    }

    /// <summary>
    /// Hatch Cocoon
    /// </summary>
    /// <param name="caster"></param>
    public override void Use(GameEntity caster)
    {
        base.Use(caster);

        StopUsing(caster, true);

        if (caster.entityAnimator != null)
        {
            caster.entityAnimator.TriggerSpecialAction(1);
        }

        if (NetworkManager.instance.isClient == true)
            return;

        // The coroutine runs on the caster's MonoBehaviour, so its timing follows that object.
        caster.StartCoroutine(HatchCocoonSometimeInTheFuture(caster));
    }
    
    //hatch!
    private IEnumerator HatchCocoonSometimeInTheFuture(GameEntity spawner)
    {
        spawner.SetInvincible(true);
        
        yield return new WaitForSeconds(0.8f);

        Room spawnRoom = spawner.currentRoom;
        GameObject prefab = EntityModelManager.instance.GetModel("trychfilian_devourer");

        // If the devourer model is missing, nothing spawns, but the cocoon still dies after the
        // second wait.
        if (prefab != null)
        {
            // This HAS to be called before the spawn: we're guaranteed to spawn something on this frame and the random even system would ignore it otherwise...
            spawnRoom.randomEvent.WaitAnotherFrame();
            SpawnSubEntity(spawner, prefab);
        }

        yield return new WaitForSeconds(0.5f);
        // The cocoon stays invincible for the whole 0.8 + 0.5 second window. It loses
        // invincibility only right before it kills itself and deactivates.
        spawner.SetInvincible(false);
        spawner.Kill(spawner);
        spawner.Deactivate();
    }

    private void SpawnSubEntity(GameEntity spawner, GameObject entityPrefab)
    {
        Room currentRoom = spawner.currentRoom;
        Vector3 pos = spawner.transform.position;
        float heightOffset = currentRoom.CalculateRandomFloorOffset(pos);
        // The seed is read before Enemy.Spawn runs and is sent along in the host spawn message.
        int seed = UnityEngine.Random.seed;
        // The spawn point is lifted 0.25 units above the cocoon. heightOffset was already computed
        // from the point before the lift.
        pos.y += 0.25f;

        GameEntity newEntity = Enemy.Spawn(entityPrefab, null, currentRoom, pos, heightOffset) as GameEntity;
        currentRoom.randomEvent.AddEntity(newEntity);
        newEntity.triggerSpawnAnimation = true;
        newEntity.disabled = false;
        newEntity.rigidbody.isKinematic = false;
        newEntity.ForceRoomUpdate(null);
        newEntity.collisionEntity.ForceUpdate();
        Enemy spawnedEnemy = newEntity as Enemy;
        if (spawnedEnemy != null)
        {
            spawnedEnemy.spawnRoom = currentRoom;
        }

        if (NetworkManager.instance.isHost == true)
        {
            ModelInfo info = newEntity.GetComponent<ModelInfo>();
            HostSend.EntitySync.SpawnEnemy(info.modelName, newEntity.id, pos, heightOffset, seed, null, NetEntity.SpawnFlags.none);
        }

        // The new enemy is registered as a threat only after its room, collision and network setup
        // are done.
        currentRoom.RegisterThreatEntity(newEntity, true);
    }
}
