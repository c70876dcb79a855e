/*
 * Smoke bombs block line of sight inside a small circle and may blind entities that enter it. The
 * blocker is a room bulkhead added in Start and removed before the base teardown.
 */
using UnityEngine;

public class TrapSmokeBomb : Trap
{  
    public const float smokeRange = 0.3f;

    RoomBulkhead smokeScreen;

	protected override bool TriggerCondition(GameEntity entity)
	{
        // Blinding needs a non-NPC owner with the engineer_I tech; without it, the smoke only
        // blocks sight.
        if (ownerEntity == null || ownerEntity.isNPC || (!ownerEntity.techs.engineer_I.achieved && !ownerEntity.techs.engineer_I.achieved))
        {
            return false;
        }

        return (!entity.actualStatics.HasDebuffOfType(StatusEffectType.smokeScreen) && base.TriggerCondition(entity));
	}
    
    protected override void Start()
    {
        base.Start();

        smokeScreen = new RoomBulkhead(myTransform.position, smokeRange, true, false);
        smokeScreen.losTester = BlocksLineOfSight;
        // losTester lets the bulkhead decide per entity whether it blocks.
        room.AddBulkhead(smokeScreen);

        AudioHandler.instance.AttachSoundToGameObject(CombatSound.ability_smokeBomb, gameObject);
    }

    public override void DestroySelf(bool isSynced = false)
    {
        bool shipBuilder = GameManager.instance.shipBuilder;
        // Prevent clients from destroying Save! traps
        if (NetworkManager.instance.isClient && !isSynced && !shipBuilder)
        {
            return;
        }

        if (smokeScreen != null)
        {
            // Removed here because base DestroySelf knows nothing of the bulkhead; the client
            // check is repeated so an unsynced client call leaves it in place.
            room.RemoveBulkhead(smokeScreen);
            smokeScreen = null;
        }

        base.DestroySelf(isSynced);
    }

	public override void Trigger(GameEntity entity, bool isSynced = false)
	{
        if(NetworkManager.instance.isClient && !isSynced)
        {
            return;
        }

        GameEntity attacker = ownerEntity ?? entity;

        // Example: an attacker of level 6 gives a blind chance of 30.
        float totalBlindChance = 5f * attacker.stats.level;
        entity.actualStatics.AddNewStatusEffect(new SE_SmokeScreen(entity, attacker, totalBlindChance, this));
    }

    private bool BlocksLineOfSight(Entity entity)
    {
        // Smoke from a player's bomb does not block player-side entities once any player has the
        // thermal goggles tech.
        if(ownerEntity != null && !ownerEntity.isNPC && ((GameEntity)entity).IsPlayerOrOwnedByPlayer() &&
            TechTree.AnyPlayerAchieved(TechTree.local.thermalGoggles))
        {
            return false;
        }
        return true;
    }
}
