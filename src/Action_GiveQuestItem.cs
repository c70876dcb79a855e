/*
 * On trigger, adds an item of legendary quality, built from a template name at the event level, to
 * the player's unidentified items. Two named parts are guarded so that neither is given again when
 * the player already has that part or the combined item.
 */
using UnityEngine;

public class Action_GiveQuestItem : EventAction {

    private string itemTemplateName;

    public Action_GiveQuestItem(string itemName) {
        itemTemplateName = itemName;
    }

    public override void Trigger() {

        // Both the base part and the combined item are checked, so owning the finished item also
        // blocks a new base.
        if (itemTemplateName == "Quantum Dissonance Transmutor Base") {

            // don't give twice, just in case somehow
            if (InventoryManager.instance.GetAnyItemsByBaseName("Quantum Dissonance Transmutor Base").Count > 0 ||
                InventoryManager.instance.GetAnyItemsByBaseName("Quantum Dissonance Transmutor").Count > 0) {

                return;
            }
        }

        // The same guard applies to the top part: the top part itself or the combined item blocks
        // it.
        if (itemTemplateName == "Quantum Dissonance Transmutor Top") {

            // don't give twice, just in case somehow
            if (InventoryManager.instance.GetAnyItemsByBaseName("Quantum Dissonance Transmutor Top").Count > 0 ||
                InventoryManager.instance.GetAnyItemsByBaseName("Quantum Dissonance Transmutor").Count > 0) {

                return;
            }
        }
        
        // Quality is fixed at legendary whatever the template, and the event level is passed as
        // the item level.
        InventoryItem newItem = InventoryManager.instance.CreateRandomFromModel(itemTemplateName, randomEvent.eventLevel, new QualityTable(ItemQuality.legendary));
        InventoryManager.instance.AddToUnidentifiedItems(newItem);
    }

    public override EventAction Clone(RandomEvent myEvent) {
        Action_GiveQuestItem eventAction = new Action_GiveQuestItem(itemTemplateName);
        eventAction.CloneFrom(this, myEvent);
        return eventAction;
    }
}
