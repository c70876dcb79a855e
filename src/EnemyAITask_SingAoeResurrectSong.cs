/*
 * Resurrect song aimed at the nearest other entity in the room that CanUseToolOn accepts, with
 * distance measured only along x. It returns null when the entity has no room or there is no
 * candidate.
 */
using UnityEngine;

public class EnemyAITask_SingAoeResurrectSong : GameEntityAITask_UseToolOnTarget<EnemyAbility_SongAoeResurrect>
{
	public EnemyAITask_SingAoeResurrectSong (EntityAI ai) : base (ai) 
	{ 
		taskType = EnemyAITask.singAoeResurrectSong;
	}

	public override string GetDescription ()
	{
		return "Singing";
	}

	protected override GameEntity GetTarget ()
	{
		if(entity.currentRoom == null)
			return null;

		GameEntity closest = null;
		float closestDistance = float.MaxValue;
		Vector3 entityPosition = entity.transform.position;

		entity.currentRoom.ForEachEntity (e => {
			GameEntity ge = (GameEntity)e;

			// Skips the singer itself.
			if(ge == entity)
				return;
			
			if(CanUseToolOn (ge))
			{
				// Only horizontal distance counts; e.g. x positions 2 and 5 are 3 apart whatever
				// their heights.
				float distance = Mathf.Abs (entityPosition.x - ge.transform.position.x);
				if(distance < closestDistance)
				{
					closestDistance = distance;
					closest = ge;
				}
			}
		});

		return closest;
	}
}
