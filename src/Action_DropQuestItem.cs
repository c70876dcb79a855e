/*
 * Spawns a quest item into the world on trigger. A new item is created from a template name at the
 * event's level and placed at the inherited target entity's position, or else at an event object's
 * position. When both IDs are set, the entity is used.
 */
using UnityEngine;

public class Action_DropQuestItem : Action_BuyRewardItem {

    private string itemTemplateName;
    private string objectID;

    public Action_DropQuestItem(string itemName, string dropEntity, string dropObject) : base(dropEntity) {
        itemTemplateName = itemName;
        objectID = dropObject;
    }

    public override void Trigger() {
        // Without a template name, nothing is created or dropped.
        if (itemTemplateName == null)
            return;

        InventoryItem newItem = InventoryManager.instance.CreateRandomFromModel(itemTemplateName, randomEvent.eventLevel);

        if (newItem != null) {

            if (entityID != null) {
                InstantiateRewardItem(newItem, GetTargetPosition());
            } else if (objectID != null) {

                // An object ID that matches no event object drops nothing.
                GameObject eventObject = randomEvent.eventRoom.FindEventObjectByID(objectID);

                if (eventObject != null) {
                    InstantiateRewardItem(newItem, eventObject.transform.position);
                }
            }
        }
    }

    public override EventAction Clone(RandomEvent myEvent) {
        Action_DropQuestItem eventAction = new Action_DropQuestItem(itemTemplateName, entityID, objectID);
        eventAction.CloneFrom(this, myEvent);
        return eventAction;
    }
}
