/*
 * After generation this places NPCs behind free hatches of one type. RoomMeetsRequirements asks
 * for at least one unoccupied hatch, unless the room is not yet instantiated. PostGenerate rolls
 * how many NPCs to spawn, places each one behind a randomly chosen hatch with a stay-behind-hatch
 * task, and adds it to the event. Each hatch still in the list then gets a random prop. Unlike the
 * enemy hatch action, this does not change the room's danger level.
 */
using System;
using System.Collections.Generic;
using Extensions;
using UnityEngine;

public class Action_SpawnPrisonersIntoHatches : EventAction
{
	private string enemyType;

	private string aiProfile;

	private RoomHatch.Type hatchType;

	private string idGroup;

	public Action_SpawnPrisonersIntoHatches(string type, RoomHatch.Type typeOfHatch, string AIProfile, string idGroup)
	{
		enemyType = type;
		hatchType = typeOfHatch;
		aiProfile = AIProfile;
		this.idGroup = idGroup;
		ignoreWhenCompleted = true;
	}

	public override bool RoomMeetsRequirements(Room room)
	{
		if (!room.instantiated)
		{
			return true;
		}
		if (1 > room.hatches.GetUnoccupiedHatchCount(hatchType))
		{
			return false;
		}
		return true;
	}

	public override void PostGenerate()
	{
		if (!happened)
		{
			return;
		}
		Room eventRoom = randomEvent.eventRoom;
		List<RoomHatch> hatches = eventRoom.hatches.GetHatches(hatchType, (RoomHatch x) => !x.IsOccupied() && !x.destroyed);
		// The count runs from one up to the number of free hatches; for example, 3 hatches gives
		// 1, 2 or 3. No free hatches gives 0.
		int prisonerCount = (hatches.Count == 0) ? 0 : UnityEngine.Random.Range(1, hatches.Count + 1);
		GameObject model = null;
		if (enemyType == "crewmember")
		{
			model = EntityModelManager.instance.npcCharacterPrefab;
		}
		else
		{
			model = EntityModelManager.instance.GetModel(enemyType);
		}
		// A missing model skips both the spawning and the prop pass below.
		if (model == null)
		{
			return;
		}
		for (int i = 0; i < prisonerCount; i++)
		{
			// A hatch is chosen at random, not by index as in the enemy hatch action.
			RoomHatch hatch = hatches.GetRandom(true);
			EntityAIProfile profile = MonoSingleton<EntityAIProfileManager>.instance.GetProfile(aiProfile);
			Vector3 position = hatch.enemySpawnPoint.position;
			GameEntity gameEntity = GameEntity.SpawnNPC(model, profile, eventRoom);
			if (gameEntity != null)
			{
				gameEntity.SetPosition(position, true);
				hatch.AddOccupant(gameEntity);
				gameEntity.ai.RefreshState();
				// The stay-behind-hatch task is added with priority 10.
				gameEntity.ai.AddTask(new GameEntityAITask_StayBehindHatch(gameEntity.ai), 10, false);
				if (!string.IsNullOrEmpty(idGroup))
				{
					gameEntity.AddEventIDGroup(idGroup);
				}
				randomEvent.AddEntity(gameEntity);
			}
		}
		foreach (RoomHatch hatch in hatches)
		{
			hatch.SpawnRandomProp();
		}
	}

	public override EventAction Clone(RandomEvent myEvent)
	{
		Action_SpawnPrisonersIntoHatches action_SpawnPrisonersIntoHatches = new Action_SpawnPrisonersIntoHatches(enemyType, hatchType, aiProfile, idGroup);
		action_SpawnPrisonersIntoHatches.CloneFrom(this, myEvent);
		return action_SpawnPrisonersIntoHatches;
	}
}
