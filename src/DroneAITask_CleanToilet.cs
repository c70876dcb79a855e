/*
 * Parks the drone at a toilet in its room and makes it unattackable while it is there. On its
 * first frame in a room, Process claims the first toilet element it finds. It adds the drone to
 * that toilet's occupying entities, moves the drone to the spawn point, and returns false for that
 * frame. Later frames run the base hover. Halt and Destroy make the drone attackable again.
 */
using UnityEngine;

public class DroneAITask_CleanToilet : DroneAITask_Hover
{
	private RoomEventToilet toilet;

	public DroneAITask_CleanToilet(EntityAI ai)
		: base(ai, Vector3.zero, 0.75f)
	{
		taskType = DroneAITask.cleanToilet;
		((GameEntity)ai.entity).canbeAttacked = false;
		thrusterAltitude = 0.1f;
	}

	public override string GetDescription()
	{
		return "Cleaning toilet";
	}

	public override bool Process()
	{
		if (toilet == null && drone.currentRoom != null)
		{
			FindUnoccupiedToilet(drone.currentRoom);
			return false;
		}
		return base.Process();
	}

	private void FindUnoccupiedToilet(Room room)
	{
		foreach (RoomEventElement element in room.elementList)
		{
			// An exact type match, so subclasses of the toilet element are not picked. The first
			// match is taken whether or not it is already occupied.
			if (element.GetType() == typeof(RoomEventToilet))
			{
				toilet = element as RoomEventToilet;
				break;
			}
		}
		if (!(toilet == null))
		{
			// Registering in occupyingEntities is how HoverOutOfToilet later finds this toilet.
			toilet.occupyingEntities.Add(drone);
			Vector3 position = toilet.enemySpawnPoint.transform.position;
			drone.SetPosition(position);
			Drone typedDrone = drone as Drone;
			if (typedDrone != null)
			{
				typedDrone.rotating = true;
			}
			// Jitters the hover point by up to ±0.1 in x and up to 0.3 upward from the spawn
			// point.
			position.x += UnityEngine.Random.Range(-0.1f, 0.1f);
			position.y += UnityEngine.Random.Range(0f, 0.3f);
			thruster.SetTargetPosition(position);
			thruster.SetAltitude(0.1f);
		}
	}

	public override void DoHaltCleanup()
	{
		drone.overrideDepth = false;
		((GameEntity)parentAI.entity).canbeAttacked = true;
	}

	public override void Destroy()
	{
		((GameEntity)parentAI.entity).canbeAttacked = true;
	}
}
