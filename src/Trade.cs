/*
 * Holds the two sides of a trade between players. Each side has offered credits, matter, fuel and
 * a fixed array of item slots, plus a readiness handshake. When both sides are ready a five-second
 * countdown starts, and either side turning unready cancels it. Once both sides report enough
 * inventory space, the trade hands itself to TradeManager to complete.
 */
using System.Collections.Generic;

public class Trade
{
	private class TradePlayer
	{
		public NetPlayer player;

		public int credits;

		public int matter;

		public int fuel;

		public InventoryItem[] items;

		public bool readyForTrade;

		public bool hasEnoughInventorySpace;

		public TradePlayer(NetPlayer plr)
		{
			player = plr;
			credits = 0;
			matter = 0;
			fuel = 0;
			items = new InventoryItem[TradeManager.MaxItems];
		}
	}

	private TradePlayer party1;

	private TradePlayer party2;

	/// <summary>
	/// NetTime at which the countdown ends, or 0 when none is running.
	/// </summary>
	private float countdownEnds;

	public bool waitingForValidation;

	public NetPlayer player1 => party1.player;

	public NetPlayer player2 => party2.player;

	public bool countdownInProgress => countdownEnds != 0f;

	/// <summary>
	/// Also true when no countdown runs, since countdownEnds is then 0, so check
	/// countdownInProgress first.
	/// </summary>
	public bool countdownComplete => NetTime.fixedTime >= countdownEnds;

	public Trade(NetPlayer requester, NetPlayer target)
	{
		party1 = new TradePlayer(requester);
		party2 = new TradePlayer(target);
	}

	public bool IsPartOfTrade(NetPlayer player)
	{
		if (player != party1.player)
		{
			return player == party2.player;
		}
		return true;
	}

	/// <summary>
	/// Returns null for a player outside the trade. The setters and getters below use the result
	/// directly, so they must only be called with one of the two parties.
	/// </summary>
	private TradePlayer GetTradeParty(NetPlayer player)
	{
		if (player == party1.player)
		{
			return party1;
		}
		if (player == party2.player)
		{
			return party2;
		}
		return null;
	}

	public void SetCredits(NetPlayer player, int credits)
	{
		GetTradeParty(player).credits = credits;
	}

	public void SetMatter(NetPlayer player, int matter)
	{
		GetTradeParty(player).matter = matter;
	}

	public void SetFuel(NetPlayer player, int fuel)
	{
		GetTradeParty(player).fuel = fuel;
	}

	/// <summary>
	/// Slots outside 0 to MaxItems-1 are ignored, and an item already in the slot is replaced.
	/// </summary>
	public void AddItem(NetPlayer player, InventoryItem item, byte slot)
	{
		if (slot < TradeManager.MaxItems)
		{
			GetTradeParty(player).items[slot] = item;
		}
	}

	public void MoveItem(NetPlayer player, byte oldSlot, byte newSlot)
	{
		if (oldSlot < TradeManager.MaxItems && newSlot < TradeManager.MaxItems)
		{
			TradePlayer tradeParty = GetTradeParty(player);
			tradeParty.items[newSlot] = tradeParty.items[oldSlot];
			tradeParty.items[oldSlot] = null;
		}
	}

	public void RemoveItem(NetPlayer player, byte slot)
	{
		if (slot < TradeManager.MaxItems)
		{
			GetTradeParty(player).items[slot] = null;
		}
	}

	public List<InventoryItem> GetItems(NetPlayer player)
	{
		List<InventoryItem> items = new List<InventoryItem>();
		TradePlayer tradeParty = GetTradeParty(player);
		for (int i = 0; i < TradeManager.MaxItems; i++)
		{
			if (tradeParty.items[i] != null)
			{
				items.Add(tradeParty.items[i]);
			}
		}
		return items;
	}

	public int GetCredits(NetPlayer player)
	{
		return GetTradeParty(player).credits;
	}

	public int GetMatter(NetPlayer player)
	{
		return GetTradeParty(player).matter;
	}

	public int GetFuel(NetPlayer player)
	{
		return GetTradeParty(player).fuel;
	}

	/// <summary>
	/// Any player who is not party1, including one outside the trade, gets party1.
	/// </summary>
	public NetPlayer GetOtherPlayer(NetPlayer player)
	{
		if (player != party1.player)
		{
			return party1.player;
		}
		return party2.player;
	}

	public void SetReady(NetPlayer player, bool ready)
	{
		GetTradeParty(player).readyForTrade = ready;
		// Calling this again while both sides are ready restarts the five seconds.
		if (party1.readyForTrade && party2.readyForTrade)
		{
			countdownEnds = NetTime.fixedTime + 5f;
		}
		else if (countdownInProgress)
		{
			countdownEnds = 0f;
		}
	}

	public void SetHasInventorySpace(NetPlayer player, bool enoughForTrade)
	{
		GetTradeParty(player).hasEnoughInventorySpace = enoughForTrade;
		if (party1.hasEnoughInventorySpace && party2.hasEnoughInventorySpace)
		{
			Singleton<TradeManager>.instance.CompleteTrade(this);
		}
	}

	public bool IsValid
	{
		get
		{
			int receivedCount = 0;
			int offeredCount = 0;
			for (int i = 0; i < TradeManager.MaxItems; i++)
			{
				InventoryItem inventoryItem = party2.items[i];
				if (inventoryItem != null)
				{
					receivedCount++;
				}
				inventoryItem = party1.items[i];
				if (inventoryItem != null)
				{
					offeredCount++;
				}
			}
			// Counts from party1's side: party2's offered items minus party1's must fit in the
			// local empty ship storage. With 3 items incoming and 1 outgoing, 2 free slots are
			// needed.
			if (receivedCount - offeredCount > Singleton<InventoryManager>.instance.EmptyShipStorageSpace)
			{
				MonoSingletonMultiScene<SystemMessageDisplay>.instance.ShowMessage(null, SystemMessageDisplay.Message.NotEnoughInventorySpaceForTrade);
				return false;
			}
			return true;
		}
	}
}
