/*
 * Keeps an enemy fixed in the hatch it occupied when the task was built. With no hatch, or a
 * destroyed one, the task flags itself for deletion. The first Process call clears stayBehindHatch
 * tasks. Later calls re-apply hold, static and depth override until the hatch's destroyable
 * breaks. The enemy then leaves the hatch, gets a random floor offset and the task completes.
 * Destroy always releases these flags.
 */
using UnityEngine;

public class EnemyAITask_SnipeFromTower : EntityAITask {

	GameEntity entity;
	RoomHatch tower;

	DestroyableObject towerDestroyable;

	bool initialized;

	public EnemyAITask_SnipeFromTower(EntityAI ai):base(ai) {
		taskType = EnemyAITask.snipeFromTower;
		entity = (GameEntity)ai.entity;
		tower = entity.occupiedHatch;
		if(tower == null || tower.destroyed) {
			flaggedForDeletion = true;
			return;
		}
		towerDestroyable = tower.GetComponent<DestroyableObject>();
		if(towerDestroyable != null && towerDestroyable.destroyed) {
			entity.SetState(Entity.State.holdPosition, true);
			entity.isStatic = true;
		}
	}

	public override string GetDescription() { return "Sniping"; }

	public override bool Process() {
		if(!initialized) {
			initialized = true;
			// The first Process call only clears stayBehindHatch tasks and returns, so sniping starts
			// on the next tick.
			ai.RemoveAllTasks(GameEntityAITask.stayBehindHatch);
			return false;
		}

		if(towerDestroyable != null && towerDestroyable.destroyed) {
			// Exit tower, tower destroyed
			entity.SetState(Entity.State.holdPosition, false);
			entity.isStatic = false;
			entity.overrideDepth = false;
			entity.floorOffset = entity.currentRoom.CalculateRandomFloorOffset(entity.transform.position);
			if(entity.occupiedHatch != null) entity.occupiedHatch.RemoveOccupant(entity);
			Complete();
			return false;
		}
		
		// These flags are set again on every tick, so a change made elsewhere lasts only until the
		// next Process.
		entity.SetState(Entity.State.holdPosition, true);
		entity.isStatic = true;
		entity.overrideDepth = true;

		return false;
	}

	public override void Destroy() {
		entity.SetState(Entity.State.holdPosition, false);
		entity.isStatic = false;
		entity.overrideDepth = false;
		// Only a dead enemy whose hatch has a destroyable is dropped to the floor, removed from
		// the hatch and handed back to physics.
		if(entity.dead && towerDestroyable != null) {
			entity.floorOffset = entity.currentRoom.CalculateRandomFloorOffset(entity.transform.position);
			if(entity.occupiedHatch != null) entity.occupiedHatch.RemoveOccupant(entity);
			entity.rigidbody.isKinematic = false;
		}
		base.Destroy();
	}
}
