/*
 * An NPC that counts interactions and, at a random threshold, speaks a line and spawns a credits
 * loot item. The item is registered with the loot handler and with the room's money tracking.
 */
using UnityEngine;

public class Crab : NPC {

    //interact if interact limit is reached
    int timesInteracted = 0;
    int interactLimit;

	protected override void Start () {
        base.Start();

        // Random.Range with int arguments excludes the maximum, so the limit is 10 to 49.
        interactLimit = Random.Range(10, 50);
	}

    public override void Interact(GameEntity entity) {
        base.Interact(entity);
        timesInteracted++;

        // The counter is reset and a new limit drawn, so rewards repeat at varying intervals.
        if(timesInteracted >= interactLimit) {
            timesInteracted = 0;
            interactLimit = Random.Range(10, 50);

            SayLine("crab_talk");

            //random credits
            GameObject lootItem = (GameObject)Instantiate(WeaponModelManager.instance.weaponLootPrefab, transform.position, Quaternion.identity);
            LootItem item = lootItem.GetComponent<LootItem>();
            // The credits are generated at the level of the room's random event.
            item.CreateItem("credits", room.randomEvent.eventLevel, QualityTable.defaultTable);

            MonoSingletonMultiScene<LootHandler>.instance.lootableItems.Add(item);
            item.SetGeneratedByEvent();
            room.RegisterMoney(item); //specific to crabs

        }

    }

    
}
