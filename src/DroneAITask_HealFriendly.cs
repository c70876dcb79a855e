/*
 * Chooses a crew member to heal with the drone heal ability. The base flying tool-use task handles
 * movement and use.
 */
using UnityEngine;

public class DroneAITask_HealFriendly : GameEntityAITask_UseToolWhileFlying<EnemyAbility_DroneHeal>
{
	public DroneAITask_HealFriendly(EntityAI ai)
		: base(ai)
	{
		taskType = DroneAITask.healFriendly;
	}

	public override string GetDescription()
	{
		return "Healing";
	}

	protected override GameEntity GetTarget()
	{
		Character result = null;
		// The search starts at a 0.99 threshold, so only crew below that relative health can be
		// chosen, and the lowest wins. If none qualify, the result is null.
		float lowestHealth = 0.99f;
		Vector3 position = hoverEntity.transform.position;
		Room currentRoom = hoverEntity.currentRoom;
		foreach (Character crew in MonoSingleton<LandingPartyHandler>.instance.crew)
		{
			if (!tool.CanBeUsedOn(toolUser, crew))
			{
				continue;
			}
			float relativeHealth = crew.actualStatics.relativeHealth;
			if (!(relativeHealth >= lowestHealth))
			{
				Room crewRoom = crew.currentRoom;
				// Accepts crew in the drone's room, in a room its doors open to, or within 4
				// units.
				if (!(currentRoom != crewRoom) || !(currentRoom.DoorsOpenToRoom(crewRoom) != crewRoom) || !(Vector2.Distance(position, crew.transform.position) > 4f))
				{
					lowestHealth = relativeHealth;
					result = crew;
				}
			}
		}
		return result;
	}
}
