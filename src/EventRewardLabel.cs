/*
 * Builds one selectable reward row in an NGUI list from a prefab and an EventReward. It fills the
 * title, and a description whose %map% and %entity=id% tokens are replaced with game names. In a
 * purchase menu, a reward named after a valid item gets a freshly rolled item, and the combined
 * price is appended; a price above the ship's credits greys the row and disables its collider.
 * Clicking the row passes the stored reward to EventRewardWindow.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EventRewardLabel : MonoBehaviour
{
    public UIWidget containingWidget;

    public UILabel titleLabel;
    public UILabel descriptionLabel;

    private EventReward reward;

    public static EventRewardLabel Create(GameObject prefab, GameObject parent, EventReward reward, bool isPurchaseMenu)
    {
        GameObject go = NGUITools.AddChild(parent, prefab);
        EventRewardLabel rewardLabel = go.GetComponent<EventRewardLabel>();
        rewardLabel.reward = reward;

        InventoryItem item = null;
        if (isPurchaseMenu && LootHandler.instance.IsValidItemName(reward.name))
        {
            item = InventoryManager.instance.CreateRandomFromModel(reward.name, reward.randomEvent.eventLevel);
            reward.SetItem(item);
        }

        rewardLabel.titleLabel.text = reward.name.ToUpper();

        string s = reward.description;
        if (s.Contains("%"))
        {
            if (s.Contains("%map%"))
            {
                s = s.Replace("%map%", MapManager.instance.map.targetName);
            }
            // Only the first entity token is handled. For "Defeat %entity=boss1% now", ind is 7.
            // Removing the 8-character prefix puts "boss1" at 7 and the closing % at 12, so id is
            // "boss1". The id and the % are removed and the entity name is inserted at 7. If no
            // entity matches, the token is dropped.
            int ind = s.IndexOf("%entity=");
            if (ind != -1)
            {
                s = s.Remove(ind, 8);
                int ind2 = s.IndexOf("%", ind);
                if (ind2 != -1)
                {
                    string id = s.Substring(ind, ind2 - ind);
                    s = s.Remove(ind, ind2 - ind + 1);
                    Entity entity = reward.randomEvent.GetEntityByEventID(id);
                    if (entity != null)
                    {
                        s = s.Insert(ind, entity.stats.entityName);
                    }
                }
            }
        }

        if (item != null || reward.cost > 0)
        {
            // Cost is the reward's own cost plus the rolled item's price, e.g. 50 + 200 = 250. An
            // unaffordable total is shown after an NGUI red colour tag.
            float cost = reward.cost + (item != null ? item.ActualPrice() : 0);
            bool canAfford = cost <= GameManager.instance.ship.credits;
            s += (canAfford ? " " : " [ff0000]") + "($" + cost.ToString("N0") + ")";
            if (!canAfford)
            {
                rewardLabel.containingWidget.collider.enabled = false;
                rewardLabel.titleLabel.color = Color.grey;
                rewardLabel.descriptionLabel.color = Color.gray;
            }
        }

        rewardLabel.descriptionLabel.text = s;
        // Refreshes the widget's anchors right away; AddReward reads containingWidget.height as
        // soon as Create returns.
        rewardLabel.containingWidget.UpdateAnchors(true);
        return rewardLabel;
    }

    public void OnSelectReward()
    {
        EventRewardWindow.instance.OnSelectReward(reward);
    }
}
