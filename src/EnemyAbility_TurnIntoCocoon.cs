/*
 * Turns the caster into a falling cocoon enemy that settles once it lands. StartUsing makes the
 * caster invincible and plays special action 1. Use ends the ability and, on non-client instances,
 * spawns the cocoon at the caster's position as an airborne, non-static enemy. It then registers
 * the cocoon with the room, broadcasts it when hosting and deactivates the caster. The cocoon is
 * kept in a field so that the floor-contact handler can make it static once it touches ground.
 */
using UnityEngine;

public class EnemyAbility_TurnIntoCocoon : EnemyAbilityHandler
{
    /// <summary>
    /// Holds the cocoon from the last Use. OnTouchFloorCollider reads it.
    /// </summary>
    private GameEntity spawnedCocoon = null;

    public EnemyAbility_TurnIntoCocoon(GameEntity parent)
        : base(parent)
    {
        range = 0.15f;
        hasTarget = false;
        cooldownTime = 100f;

        executionTime = 1.5f;
        stationaryTime = 1.0f;
        castBarVisible = false;
        isInterrutable = false;

        usageType = ToolUsage.enemy_turn_into_cocoon;
    }

    public override void StartUsing(GameEntity caster)
    {
        base.StartUsing(caster);
        // Invincibility is switched on when the cast begins and is not cleared anywhere in this
        // class.
        caster.SetInvincible(true);

        if (caster.entityAnimator != null)
        {
            caster.entityAnimator.TriggerSpecialAction(1);
        }
    }

    /// <summary>
    /// Spawn Cocoon
    /// </summary>
    /// <param name="caster"></param>
    public override void Use(GameEntity caster)
    {
        base.Use(caster);

        StopUsing(caster, true);

        if (NetworkManager.instance.isClient == true)
            return;

        GameObject cocoon = EntityModelManager.instance.GetModel("trychfilian_cocoon");
        if (cocoon == null)
            return;

        Room currentRoom = caster.currentRoom;
        Vector3 pos = caster.transform.position;
        float heightOffset = currentRoom.CalculateRandomFloorOffset(pos);
        // The seed is read before Enemy.Spawn and is sent with the host spawn message.
        int seed = UnityEngine.Random.seed;

        GameEntity newEntity = Enemy.Spawn(cocoon, null, currentRoom, pos, heightOffset) as GameEntity;
        spawnedCocoon = newEntity;

        currentRoom.randomEvent.AddEntity(newEntity);
        newEntity.triggerSpawnAnimation = true;
        newEntity.disabled = false;
        newEntity.isStatic = false;
        // The cocoon starts non-static and in the air. OnTouchFloorCollider makes it static once
        // floor contact is reported.
        newEntity.spawnedInAir = true;

        // The handler is subscribed before the collision update, so a landing detected by that
        // update can already reach it.
        newEntity.collisionEntity.OnTouchFloorCollider += OnTouchFloorCollider;
        newEntity.SetInvincible(false);
        newEntity.collisionEntity.ForceUpdate();
        newEntity.ForceRoomUpdate(null);
        Enemy spawnedEnemy = newEntity as Enemy;
        if (spawnedEnemy != null)
        {
            spawnedEnemy.spawnRoom = currentRoom;
            // The cocoon drops no loot when it dies.
            spawnedEnemy.SetSpawnLootOnDeath(false);
        }

        if (NetworkManager.instance.isHost == true)
        {
            ModelInfo info = newEntity.GetComponent<ModelInfo>();
            HostSend.EntitySync.SpawnEnemy(info.modelName, newEntity.id, pos, heightOffset, seed, null, NetEntity.SpawnFlags.none);
        }

        currentRoom.RegisterThreatEntity(newEntity, true);
        
        // Deactivation comes last, after the cocoon has been spawned and registered. If the cocoon
        // model is missing, the caster stays active.
        caster.Deactivate();
    }
    
    private void OnTouchFloorCollider(bool contact)
    {
        // Only a true contact counts. Losing contact leaves the cocoon as it is.
        if (contact == false)
            return;

        spawnedCocoon.isStatic = true;
        spawnedCocoon.SetInvincible(false);
    }
}
