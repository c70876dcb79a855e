/*
 * Flies the drone out of the toilet it occupies as a permanent task. It picks a point 0.25–0.5 to
 * the side of the toilet's spawn point: toward the right when the drone is right of the party
 * leader, and toward the left otherwise, including when there is no leader. Process ends the task
 * once the parent AI leaves state 0, clearing permanentTask so that Complete takes effect.
 */
using UnityEngine;

public class DroneAITask_HoverOutOfToilet : DroneAITask_HoverTo
{
	private RoomEventToilet toilet;

	public DroneAITask_HoverOutOfToilet(EntityAI ai)
		: base(ai, Vector3.zero)
	{
		taskType = DroneAITask.hoverOutOfToilet;
		permanentTask = true;
		// Finds the toilet that lists this drone among its occupying entities, as registered by
		// the clean-toilet task.
		foreach (RoomEventElement element in hoverEntity.currentRoom.elementList)
		{
			if (element.GetType() == typeof(RoomEventToilet))
			{
				RoomEventToilet roomEventToilet = (RoomEventToilet)element;
				if (roomEventToilet.occupyingEntities.Contains(hoverEntity))
				{
					toilet = roomEventToilet;
					break;
				}
			}
		}
		Room currentRoom = hoverEntity.currentRoom;
		Vector3 position = toilet.enemySpawnPoint.transform.position;
		Character leader = MonoSingleton<LandingPartyHandler>.instance.leader;
		position.x += ((leader != null && hoverEntity.transform.position.x > leader.transform.position.x) ? UnityEngine.Random.Range(0.25f, 0.5f) : UnityEngine.Random.Range(-0.5f, -0.25f));
		// Random depth within the floor band, kept 0.1 away from each edge.
		hoverEntity.floorOffset = UnityEngine.Random.Range(0.1f, currentRoom.floorBoundaries.height - 0.1f);
		hoverEntity.overrideDepth = false;
		maxDistance = 0.5f;
		thruster.SetTargetPosition(position);
		thruster.SetAltitude(0.5f);
	}

	public override string GetDescription()
	{
		return "Hovering";
	}

	public override bool Process()
	{
		if (parentAI.state != 0)
		{
			permanentTask = false;
			Complete();
			return false;
		}
		return base.Process();
	}
}
