using System.Collections.Generic;
using System.Linq;
using System.Timers;
using UnityEngine;

/// <summary>
/// Host-side registry of trades. Each trade is kept once in trades and keyed under both players in
/// activeTrades. Every removal path must drop all three entries, or a player stays marked as
/// trading.
/// </summary>
public class TradeManager : Singleton<TradeManager>
{
    public const int MaxItems = 6;
    public const float TradeCountdown = 5.0f;

    Dictionary<NetPlayer, Trade> activeTrades;
    List<Trade> trades;

	public TradeManager()
	{
        activeTrades = new Dictionary<NetPlayer, Trade>();
        trades = new List<Trade>();

        MonoSingletonMultiScene<NetworkManager>.instance.OnPlayerDisconnect += OnPlayerDisconnect;
	}

    ~TradeManager()
    {
        MonoSingletonMultiScene<NetworkManager>.instance.OnPlayerDisconnect -= OnPlayerDisconnect;
    }

    /// <summary>
    /// At most one trade is sent for validation per call: the first finished countdown that is not
    /// already waiting. Any other finished trades are picked up on later calls.
    /// </summary>
    public void Process()
    {
        Trade trade = null;
        foreach (Trade t in trades)
        {
            // if the countdown is complete, we have a winner!
            if (t.countdownInProgress && t.countdownComplete && !t.waitingForValidation)
            {
                trade = t;
                break;
            }
        }

        if (trade != null)
        {
            ValidateTrade(trade);
        }
    }

    /// <summary>
    /// Called when a trade request arrives from someone
    /// </summary>
    /// <param name="requester"></param>
    /// <param name="player"></param>
    public void HandleTradeRequest(NetPlayer requester, NetPlayer player)
    {
        // dont try to trade with yourself
        if (requester == player)
        {
            return;
        }

        // The order of these checks decides which result the requester sees: its own trade first,
        // then the target's, then the ship builder.
        if (IsTrading(requester))
        {
            HostSend.GameState.EndTrade(requester, TradeResult.alreadyTrading);
            return;
        }

        if (IsTrading(player))
        {
            HostSend.GameState.EndTrade(requester, TradeResult.targetAlreadyTrading);
            return;
        }

        // Only the target is checked here. BeginTrade checks both players again, because either
        // one can change state before the trade begins.
        if (player.HasReachedState(NetPlayer.State.inShipBuildMode))
        {
            HostSend.GameState.EndTrade(requester, TradeResult.shipBuilder);
            return;
        }

        HostSend.GameState.RequestTrade(requester, player);
    }

    /// <summary>
    /// Begin trading between two players
    /// </summary>
    /// <param name="requester"></param>
    /// <param name="player"></param>
    public void BeginTrade(NetPlayer requester, NetPlayer player)
    {
        // A self-trade or a player in the ship builder returns without any message to the
        // requester.
        if (requester == player)
            return;

        if (requester.HasReachedState(NetPlayer.State.inShipBuildMode) ||
            player.HasReachedState(NetPlayer.State.inShipBuildMode))
        {
            return;
        }

        if (IsTrading(requester))
        {
            HostSend.GameState.EndTrade(requester, TradeResult.alreadyTrading);
            return;
        }

        if (IsTrading(player))
        {
            HostSend.GameState.EndTrade(requester, TradeResult.targetAlreadyTrading);
            return;
        }

        // The IsTrading checks above keep Dictionary.Add from throwing on a duplicate player key.
        Trade trade = new Trade(requester, player);
        activeTrades.Add(requester, trade);
        activeTrades.Add(player, trade);
        trades.Add(trade);
        HostSend.GameState.BeginTrade(trade);
    }

    /// <summary>
    /// Verify with other clients if both are ready to commit the trade
    /// </summary>
    /// <param name="trade"></param>
    public void ValidateTrade(Trade trade)
    {
        // This is set before sending, so Process will not pick the same trade again while the
        // answer is pending.
        trade.waitingForValidation = true;

        HostSend.GameState.CanCompleteTrade(trade);
    }

    /// <summary>
    /// Force-end the player's trade due to some unexpected reason
    /// </summary>
    /// <param name="player"></param>
    public void EndTrade(NetPlayer player, TradeResult reason)
    {
        if (!activeTrades.ContainsKey(player))
            return;

        EndTrade(activeTrades[player], reason);
    }

    void EndTrade(Trade trade, TradeResult reason)
    {
        activeTrades.Remove(trade.player1);
        activeTrades.Remove(trade.player2);
        trades.Remove(trade);

        HostSend.GameState.EndTrade(trade, reason);
    }

    public bool IsTrading(NetPlayer player)
    {
        return activeTrades.ContainsKey(player);
    }

    /// <summary>
    /// Client is asking if any of these people are doing a trade -- we need to know so we can confirm
    /// and thus avoid desync bugs
    /// </summary>
    public Trade GetBlockingTrade()
    {
        // Returns the trade of the first trading player in the host's player list, or null when
        // nobody is trading.
        if (activeTrades.Count > 0)
        {
            foreach (NetPlayer p in MonoSingletonMultiScene<NetworkManager>.instance.host.playerList)
            {
                if (IsTrading(p))
                {
                    return activeTrades[p];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// A client has added some money to the deal
    /// </summary>
    /// <param name="player"></param>
    /// <param name="credits"></param>
    public void ModifyTradeCredits(NetPlayer player, int credits)
    {
        if (!IsTrading(player))
            return;

        // A negative amount is dropped without telling either player. Zero is accepted.
        if (credits < 0)
        {
            // this shouldn't happen
            return;
        }

        Trade trade = activeTrades[player];
        trade.SetCredits(player, credits);

        // Only the other player is sent the new value.
        HostSend.GameState.ModifyTradeCredits(trade.GetOtherPlayer(player), credits);
    }

    /// <summary>
    /// A client has added some matter to the deal
    /// </summary>
    /// <param name="player"></param>
    /// <param name="matter"></param>
    public void ModifyTradeMatter(NetPlayer player, int matter)
    {
        if (!IsTrading(player))
            return;

        if (matter < 0)
        {
            // this shouldn't happen
            return;
        }

        Trade trade = activeTrades[player];
        trade.SetMatter(player, matter);

        HostSend.GameState.ModifyTradeMatter(trade.GetOtherPlayer(player), matter);
    }

    /// <summary>
    /// A client has added some fuel to the deal
    /// </summary>
    /// <param name="player"></param>
    /// <param name="fuel"></param>
    public void ModifyTradeFuel(NetPlayer player, int fuel)
    {
        if (!IsTrading(player))
            return;

        if (fuel < 0)
        {
            // this shouldn't happen
            return;
        }

        Trade trade = activeTrades[player];
        trade.SetFuel(player, fuel);

        HostSend.GameState.ModifyTradeFuel(trade.GetOtherPlayer(player), fuel);
    }

    /// <summary>
    /// A client has added an item to the deal
    /// </summary>
    /// <param name="player"></param>
    /// <param name="item"></param>
    public void AddTradeItem(NetPlayer player, InventoryItem item, byte slot)
    {
        // Item and slot values are passed on as given. Nothing here checks them against MaxItems.
        if (!IsTrading(player))
            return;

        Trade trade = activeTrades[player];
        trade.AddItem(player, item, slot);

        HostSend.GameState.AddTradeItem(trade.GetOtherPlayer(player), item, slot);
    }

    /// <summary>
    /// A client has moved items around in the deal
    /// </summary>
    /// <param name="player"></param>
    /// <param name="oldSlot"></param>
    /// <param name="newSlot"></param>
    public void MoveTradeItem(NetPlayer player, byte oldSlot, byte newSlot)
    {
        if (!IsTrading(player))
            return;

        Trade trade = activeTrades[player];
        trade.MoveItem(player, oldSlot, newSlot);

        HostSend.GameState.MoveTradeItem(trade.GetOtherPlayer(player), oldSlot, newSlot);
    }
    
    /// <summary>
    /// A client has removed an item from the deal
    /// </summary>
    /// <param name="player"></param>
    /// <param name="slot"></param>
    public void RemoveTradeItem(NetPlayer player, byte slot)
    {
        if (!IsTrading(player))
            return;

        Trade trade = activeTrades[player];
        trade.RemoveItem(player, slot);

        HostSend.GameState.RemoveTradeItem(trade.GetOtherPlayer(player), slot);
    }

    /// <summary>
    /// A player has flipped their ready toggle
    /// </summary>
    /// <param name="player"></param>
    /// <param name="ready"></param>
    public void SetPlayerReady(NetPlayer player, bool ready)
    {
        if (IsTrading(player))
        {
            Trade trade = activeTrades[player];
            trade.SetReady(player, ready);

            HostSend.GameState.ReadyForTrade(trade.GetOtherPlayer(player), ready);
        }
    }

    void OnPlayerDisconnect(NetPlayer player)
    {
        if (IsTrading(player))
        {
            EndTrade(player, TradeResult.playerDisconnected);
        }
    }

    public void OnPlayerEnterShipBuilder(NetPlayer player)
    {
        if (!IsTrading(player))
        {
            return;
        }

        // player has entered the ship builder! they can't do a trade anymore
        Trade trade = activeTrades[player];
        EndTrade(trade, TradeResult.shipBuilder);
    }

    /// <summary>
    /// The result is sent first, then the same three entries are removed as in EndTrade.
    /// </summary>
    public void CompleteTrade(Trade trade)
    {
        // send the result to the players
        // assume all the validation has completed, the trade is more or less complete 
        HostSend.GameState.CompleteTrade(trade);

        // remove the actual trade data since we're done
        activeTrades.Remove(trade.player1);
        activeTrades.Remove(trade.player2);
        trades.Remove(trade);
    }

    public void OnPlayerReportInventoryState(NetPlayer player, bool enoughSpace)
    {
        if (IsTrading(player))
        {
            Trade trade = activeTrades[player];
            // One player reporting no space ends the trade for both. If there is space, it is
            // recorded for that player only.
            if (!enoughSpace)
            {
                EndTrade(trade, TradeResult.inventoryFull);
            }
            else
            {
                trade.SetHasInventorySpace(player, enoughSpace);
            }
        }
    }

    /// <summary>
    /// Drops all trades without sending any end message to the players.
    /// </summary>
    public void CleanupAllTrades()
    {
        activeTrades.Clear();
        trades.Clear();
    }
}
