/*
 * Shows a window of reward rows for a random event and tracks, for multiplayer, whether the local
 * player or any peer is still choosing. Display activates the window, clears old rows and marks a
 * choice as pending, and AddReward then stacks rows downward and resizes the container. Selecting
 * a row applies the reward, charges credits in purchase mode, hides the window and reports the
 * local choice to host or clients. SetPlayerChosenRewards records players reported as done, and
 * IsSomeoneChoosingRewards clears the pending state once nobody is left.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EventRewardWindow : MonoSingleton<EventRewardWindow>
{
    public GameObject rewardLabelPrefab;
    public UIWidget container;
    public UILabel messageLabel;
    public int padding;

    private List<EventRewardLabel> labels;

    // Multiplayer
    private List<NetPlayer> rewardedPlayers;
    private bool isLocalPlayerChoosingRewards;
    private bool rewardsAreBeingChosen;

    private bool isPurchaseMenu;

    /// <summary>
    /// The window starts hidden; the lists are created here so that Display and AddReward can use
    /// them afterwards.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        labels = new List<EventRewardLabel>();
        rewardedPlayers = new List<NetPlayer>();
        NGUITools.SetActive(gameObject, false);
    }

    public void Display(string message = null, bool purchase = false)
    {
        if(!gameObject.activeInHierarchy)
        {
            NGUITools.SetActive(gameObject, true);
        }
        isPurchaseMenu = purchase;
        messageLabel.text = message ?? "Choose your reward:";
        // Runs on every Display, so rows from an earlier event are destroyed before AddReward adds
        // new ones.
        Cleanup();
        SetRewardsAreBeingChosen();
    }

    /// <summary>
    /// Rows are placed top-down at negative y. With padding 10 and two existing rows of height 60,
    /// currentHeight is 10 + 70 + 70 = 150 and minOverlap is 30. The new row goes to y = -180, and
    /// the container grows to 150 + 70 = 220.
    /// </summary>
    public void AddReward(EventReward reward)
    {
        int currentHeight = padding;
        int minOverlap = 0;
        foreach(EventRewardLabel l in labels)
        {
            currentHeight += l.containingWidget.height + padding;
            if(minOverlap == 0)
            {
                minOverlap = l.containingWidget.height / 2;
            }
        }

        EventRewardLabel label = EventRewardLabel.Create(rewardLabelPrefab, container.gameObject, reward, isPurchaseMenu);
        if(minOverlap == 0)
        {
            minOverlap = label.containingWidget.height / 2;
        }
        label.transform.localPosition = new Vector3(0, -currentHeight - minOverlap, 0);
        currentHeight += label.containingWidget.height + padding;
        container.height = currentHeight;
        labels.Add(label);

        // Moves the container up by half its new height, e.g. 110 for a height of 220.
        container.transform.localPosition = new Vector3(0, container.height / 2, 0);
    }

    public void OnSelectReward(EventReward reward)
    {
        if(reward.item != null)
        {
            reward.randomEvent.SetRewardItem(reward.item);
        }
        reward.randomEvent.ApplyRewards(reward);
        // Credits are deducted only in purchase mode, with reward.cost cast to int.
        if(isPurchaseMenu && reward.cost > 0)
        {
            GameManager.instance.ship.RemoveCredits((int)reward.cost);
        }
        gameObject.SetActive(false);
        LocalPlayerHasChosenRewards();
    }

    private void Cleanup()
    {
        foreach(EventRewardLabel label in labels)
        {
            NGUITools.Destroy(label.gameObject);
        }
        labels.Clear();
    }

    private void SetRewardsAreBeingChosen()
    {
        rewardsAreBeingChosen = true;
        isLocalPlayerChoosingRewards = true;
        rewardedPlayers.Clear();
    }

    #region Multiplayer

    /// <summary>
    /// Host and client send different messages; outside either role, only the local flag changes.
    /// </summary>
    private void LocalPlayerHasChosenRewards()
    {
        isLocalPlayerChoosingRewards = false;
        if(NetworkManager.instance.isHost)
        {
            HostSend.GameState.EventRewardsChosen(NetworkManager.instance.host.localPlayer);
        }
        else if(NetworkManager.instance.isClient)
        {
            ClientSend.GameState.EventRewardsChosen();
        }
    }

    public void SetPlayerChosenRewards(NetPlayer player)
    {
        // Duplicate reports are ignored, so each player is recorded once.
        if (!rewardedPlayers.Contains(player))
        {
            rewardedPlayers.Add(player);
        }
    }

    /// <summary>
    /// Returns true while the local player is choosing, leaving player null. In multiplayer it
    /// otherwise reports the first peer in the player list that is not yet recorded. When nobody is
    /// pending it clears rewardsAreBeingChosen, so later calls return false until Display runs
    /// again.
    /// </summary>
    public bool IsSomeoneChoosingRewards(out NetPlayer player)
    {
        player = null;
        if (!rewardsAreBeingChosen)
        {
            return false;
        }
        // If we're strill waiting on ourselves, no need to check for other players
        if (isLocalPlayerChoosingRewards)
        {
            return true;
        }
        if(NetworkManager.instance.isInMultiplayer)
        {
            foreach (NetPlayer p in NetworkManager.instance.peer.playerList)
            {
                if (!rewardedPlayers.Contains(p))
                {
                    player = p;
                    return true;
                }
            }
        }
        rewardsAreBeingChosen = false;
        return false;
    }

    #endregion
}
