/*
 * Bite task that picks the nearest entity in the current room that CanUseToolOn accepts, but only
 * within 0.4 units.
 */
using UnityEngine;

public class EnemyAITask_BiteFace : GameEntityAITask_UseToolOnTarget<EnemyAbility_BiteFace>
{
	public EnemyAITask_BiteFace (EntityAI ai) : base (ai)
	{
		taskType = EnemyAITask.biteFace;
	}

	public override string GetDescription ()
	{
		return "Biting";
	}

	protected override GameEntity GetTarget ()
	{
		GameEntity closest = null;
		// Acts as the search bound: each closer match lowers it, so the nearest valid entity wins
		// and none beyond 0.4 qualifies.
		float distance = 0.4f;
		Vector3 entityPosition = entity.transform.position;

		entity.currentRoom.ForEachEntity (e => {
			GameEntity ge = (GameEntity)e;
			if(!CanUseToolOn (ge))
				return;
			
			// The Vector2 conversion drops z, so depth does not count toward distance.
			float length = Vector2.Distance (e.transform.position, entityPosition);
			if(length < distance) {
				closest = ge;
				distance = length;
			}
		});

		return closest;
	}
}
