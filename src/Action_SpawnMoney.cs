/*
 * At generation this scatters between minCount and maxCount credit pickups inside the event room,
 * both bounds inclusive. Each pickup is rolled at the event level, registered with the loot
 * handler, flagged as generated by the event and recorded on the room.
 */
using System;
using UnityEngine;

public class Action_SpawnMoney : EventAction
{
	private int minCount;

	private int maxCount;

	public Action_SpawnMoney(int min, int max)
	{
		minCount = min;
		maxCount = max;
		ignoreWhenCompleted = true;
	}

	public override void Generate()
	{
		if (!WillHappen())
		{
			return;
		}
		// The +1 makes maxCount reachable, because Random.Range with ints excludes its upper
		// bound.
		int pickupCount = UnityEngine.Random.Range(minCount, maxCount + 1);
		Room eventRoom = randomEvent.eventRoom;
		for (int i = 0; i < pickupCount; i++)
		{
			// X runs from one wall thickness inside the left boundary to two thicknesses short of
			// the right; a room at x 0, width 10 and thickness 1 gives 1 to 8.
			float x = UnityEngine.Random.Range(eventRoom.boundaries.x + eventRoom.thicknessOfWalls, eventRoom.boundaries.x + eventRoom.boundaries.width - 2f * eventRoom.thicknessOfWalls);
			// Y stays 0.05 inside the floor's top and bottom edges.
			float y = UnityEngine.Random.Range(eventRoom.floorBoundaries.y + 0.05f, eventRoom.floorBoundaries.y + eventRoom.floorBoundaries.height - 0.05f);
			Vector3 position = new Vector3(x, y, -1f);
			Quaternion identity = Quaternion.identity;
			GameObject lootObject = (GameObject)UnityEngine.Object.Instantiate(WeaponModelManager.instance.weaponLootPrefab, position, identity);
			LootItem lootItem = lootObject.GetComponent<LootItem>();
			lootItem.CreateItem("credits", randomEvent.eventLevel, QualityTable.defaultTable);
			MonoSingletonMultiScene<LootHandler>.instance.lootableItems.Add(lootItem);
			lootItem.SetGeneratedByEvent();
			eventRoom.RegisterMoney(lootItem);
		}
	}

	public override EventAction Clone(RandomEvent myEvent)
	{
		Action_SpawnMoney action_SpawnMoney = new Action_SpawnMoney(minCount, maxCount);
		action_SpawnMoney.CloneFrom(this, myEvent);
		return action_SpawnMoney;
	}
}
