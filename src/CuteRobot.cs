/*
 * Makes this NPC drop a credits loot item after a random number of interactions between 10 and 49,
 * then draws a new limit. The drop is levelled to the room's random event, registered with the
 * loot handler and counted by the room.
 */
using UnityEngine;

public class CuteRobot : NPC 
{
	int timesInteracted;
	int interactLimit;

	protected override void Start ()
	{
		base.Start ();
		interactLimit = Random.Range(10,50);
	}

	public override void Interact (GameEntity entity)
	{
		base.Interact (entity);
		timesInteracted++;

		if(timesInteracted < interactLimit)
			return;

		timesInteracted = 0;
		interactLimit = Random.Range(10,50);
		SayLine("crab_talk");
		GameObject LT = Instantiate(WeaponModelManager.instance.weaponLootPrefab, transform.position, Quaternion.identity);

		LootItem item = LT.GetComponent<LootItem>();
		item.CreateItem("credits",room.randomEvent.eventLevel,QualityTable.defaultTable);

		MonoSingletonMultiScene<LootHandler>.instance.lootableItems.Add(item);
		item.SetGeneratedByEvent();
		room.RegisterMoney(item);
	}
}
