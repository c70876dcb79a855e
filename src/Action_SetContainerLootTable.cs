/*
 * After generation, and only if the action happened, fills a loot container in the event room from
 * the named loot table.
 */
using UnityEngine;

public class Action_SetContainerLootTable : EventAction
{
    private string entity;
    private string lootTableName;

    public Action_SetContainerLootTable(string entityID, string lootTableName)
    {
        entity = entityID;
        this.lootTableName = lootTableName;
    }

    public override void PostGenerate()
    {
        if (!happened) { return; }

        // The entity string is used as an event-object ID within the room, not as an entity
        // lookup.
        GameObject containerObject = randomEvent.eventRoom.FindEventObjectByID(entity);
        if (containerObject != null)
        {
            // A missing object, or one without a RoomLootContainer, is skipped without any effect.
            RoomLootContainer container = containerObject.gameObject.GetComponent<RoomLootContainer>();
            if (container != null)
            {
                container.GenerateLoot(lootTableName);
            }
        }
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        Action_SetContainerLootTable clone = new Action_SetContainerLootTable(entity, lootTableName);
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
