/*
 * Builds outgoing client messages and hands them to the network client. Each method creates a
 * NetPacket tagged with a group, a packet type and a reliability mode, writes its fields in a
 * fixed order, and passes it to NetworkManager.instance.client.SendPacket. Whoever reads these
 * packets must read the fields in the same order and with the same widths, so changing a write
 * order or a cast here changes the wire layout. Ping and Pong use unreliableImmediate; every other
 * packet is created as reliable. Most values come from shared singletons such as NetworkManager,
 * SettingsManager, CrewManager and GameDataManager. HaveEnoughInventorySpace sends only on a
 * client and otherwise reports straight to TradeManager.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ClientSend
{
	/// <summary>
	/// Senders for the core group: connection checks, the join handshake and log forwarding.
	/// </summary>
	public static class Core
	{
		/// <summary>
		/// Ping and Pong share one layout, a single byte index, so an index read from one can be
		/// written back in the other; being one byte, it spans 0 to 255.
		/// </summary>
		public static void Ping(byte index)
		{
			NetPacket output = NetPacket.Create(PacketGroup.core, CorePacket.ping, NetPacket.Reliability.unreliableImmediate);
			output.Write(index);
			NetworkManager.instance.client.SendPacket(output);
		}
		
		public static void Pong(byte index)
		{
			NetPacket output = NetPacket.Create(PacketGroup.core, CorePacket.pong, NetPacket.Reliability.unreliableImmediate);
			output.Write(index);
			NetworkManager.instance.client.SendPacket(output);
		}
		
		/// <summary>
		/// Layout in order: build hash, a uint constant, the crew save name, the team color, a
		/// password flag, the password only when that flag is true, a one-byte handler count, then
		/// one checksum per handler. A reader has to check the flag before reading a password, and
		/// has to read the count before reading the checksums.
		/// </summary>
		public static void ClientData()
		{
			NetPacket output = NetPacket.Create(PacketGroup.core, CorePacket.clientData, NetPacket.Reliability.reliable);
			output.Write(PixelPrivateers.BuildHash);
			output.Write(90u);
			output.Write(JoinGamePanelHandler.instance.crew.saveFile.header.saveName);
			output.Write(Singleton<SettingsManager>.instance.teamColor);
			
			output.Write(NetworkManager.instance.client.lobby.hasPassword);
			
			if (NetworkManager.instance.client.lobby.hasPassword)
			{
				output.Write(NetworkManager.instance.client.lobby.password);
			}
			
			// The count is written before the loop so the reader knows how many checksums follow;
			// with three handlers this writes 3 and then three checksums in handlers order.
			output.Write((byte)GameDataManager.instance.handlers.Length);
			
			foreach (IDataHandler handler in GameDataManager.instance.handlers)
			{
				output.Write(handler.checksum);
			}
			
			NetworkManager.instance.client.SendPacket(output);
		}
		
		public static void LogMessage(string message)
		{
			NetPacket output = NetPacket.Create(PacketGroup.core, CorePacket.logMessage, NetPacket.Reliability.reliable);
			output.Write(message);
			NetworkManager.instance.client.SendPacket(output);
		}
		
		/// <summary>
		/// The log type goes first as a single byte, ahead of the two strings, so the reader can
		/// learn the severity before it reads any text.
		/// </summary>
		public static void LogErrorMessage(string message, string stackTrace, LogType type)
		{
			NetPacket output = NetPacket.Create(PacketGroup.core, CorePacket.logErrorMessage, NetPacket.Reliability.reliable);
			output.Write((byte)type);
			output.Write(message);
			output.Write(stackTrace);
			NetworkManager.instance.client.SendPacket(output);
		}
	}
	
	/// <summary>
	/// Senders for chat and other miscellaneous player actions.
	/// </summary>
	public static class Misc
	{
		public static void Chat(string message)
		{
			NetPacket output = NetPacket.Create(PacketGroup.misc, MiscPacket.chat, NetPacket.Reliability.reliable);
			output.Write(message);
			NetworkManager.instance.client.SendPacket(output);
		}
		
		/// <summary>
		/// The item's fields are laid out by NetUtils.WriteInventoryItemToPacket, so this packet's
		/// layout changes whenever that helper's layout does.
		/// </summary>
		public static void ChatInventoryItem(InventoryItem item)
		{
			NetPacket output = NetPacket.Create(PacketGroup.misc, MiscPacket.chatInventoryItem, NetPacket.Reliability.reliable);
			NetUtils.WriteInventoryItemToPacket(output, item);
			NetworkManager.instance.client.SendPacket(output);
		}
		
		public static void ChatAction(string action)
		{
			NetPacket output = NetPacket.Create(PacketGroup.misc, MiscPacket.chatAction, NetPacket.Reliability.reliable);
			output.Write(action);
			NetworkManager.instance.client.SendPacket(output);
		}
		
		public static void ChatCharacterSay(Character character, string message)
		{
			NetPacket output = NetPacket.Create(PacketGroup.misc, MiscPacket.chatCharacterSay, NetPacket.Reliability.reliable);
			output.Write(character);
			output.Write(message);
			NetworkManager.instance.client.SendPacket(output);
		}
		
		/// <summary>
		/// Only a position is sent; the receiver learns which player signalled from the connection
		/// the packet came from, not from any field.
		/// </summary>
		public static void Signal(Vector2 position)
		{
			NetPacket output = NetPacket.Create(PacketGroup.misc, MiscPacket.signal, NetPacket.Reliability.reliable);
			output.Write(position);
			NetworkManager.instance.client.SendPacket(output);
		}
		
		/// <summary>
		/// Carries no fields; the packet type alone is the message.
		/// </summary>
		public static void EnterShipBuilder()
		{
			NetPacket output = NetPacket.Create(PacketGroup.misc, MiscPacket.enterShipBuilder, NetPacket.Reliability.reliable);
			NetworkManager.instance.client.SendPacket(output);
		}
	}
	
	/// <summary>
	/// Senders for game flow, markets, the landing party, voting and trading.
	/// </summary>
	public static class GameState
	{
		public static void TeamList()
		{
			NetPacket output = NetPacket.Create(PacketGroup.gameState, GameStatePacket.teamList, NetPacket.Reliability.reliable);
			// The crew count is cast to char rather than byte, so the reader must use the matching
			// char read before it reads that many serialized crew members.
			output.Write((char)CrewManager.instance.crew.Count);
			
			foreach (CrewMember member in CrewManager.instance.crew)
			{
				NetUtils.WriteCrewMemberToPacket(output, member);
			}
			
			NetworkManager.instance.client.SendPacket(output);
		}
		
		/// <summary>
		/// MapLoadReady and MetaGameLoadReady carry no fields; only the packet type differs.
		/// </summary>
		public static void MapLoadReady()
		{
			NetPacket output = NetPacket.Create(PacketGroup.gameState, GameStatePacket.mapLoadReady, NetPacket.Reliability.reliable);
			NetworkManager.instance.client.SendPacket(output);
		}
		
		public static void MetaGameLoadReady()
		{
			NetPacket output = NetPacket.Create(PacketGroup.gameState, GameStatePacket.metaGameLoadReady, NetPacket.Reliability.reliable);
			NetworkManager.instance.client.SendPacket(output);
		}
		
		public static void ReadyToBeTeleported(bool isActuallyReady)
		{
			NetPacket output = NetPacket.Create(PacketGroup.gameState, GameStatePacket.readyToBeTeleported, NetPacket.Reliability.reliable);
			output.Write(isActuallyReady);
			NetworkManager.instance.client.SendPacket(output);
		}
		
		public static void TechnologyTree()
		{
			NetPacket output = NetPacket.Create(PacketGroup.gameState, GameStatePacket.technologyTree, NetPacket.Reliability.reliable);
			// The whole local tech state collection goes out through one Write overload.
			TechTree local = TechTree.local;
			output.Write(local.techStates);
			NetworkManager.instance.client.SendPacket(output);
		}
		
		public static void ReadyForCombatAcknowledged()
		{
			NetPacket output = NetPacket.Create(PacketGroup.gameState, GameStatePacket.readyForCombatAcknowledged, NetPacket.Reliability.reliable);
			
			// Sorting runs before the list is taken, so the ids and orders below go out in
			// whatever order the sort leaves.
			LandingPartyInstantiator.instance.SortLocalTeam();
			List<CrewMember> landingParty = LandingPartyInstantiator.instance.GetLandingPartyList(null);
			// Layout: a one-byte count, then an id and order pair for each member, then the
			// formation as a byte and the tightness for that same formation.
			output.Write((byte)landingParty.Count);
			
			foreach(CrewMember member in landingParty)
			{
				output.Write(member.id);
				output.Write(member.order);
			}
			
			output.Write((byte)Singleton<SettingsManager>.instance.landingPartyFormation);
			output.Write(Singleton<SettingsManager>.instance.GetFormationTightness(Singleton<SettingsManager>.instance.landingPartyFormation));
			
			NetworkManager.instance.client.SendPacket(output);
		}
		
		/// <summary>
		/// The item is named only by its market index plus the black-market flag; none of the
		/// item's fields are serialized.
		/// </summary>
		public static void BuyMarketItem(InventoryItem item, bool blackMarket)
		{
			NetPacket output = NetPacket.Create(PacketGroup.gameState, GameStatePacket.buyMarketItem, NetPacket.Reliability.reliable);
			output.Write(item.marketIndex);
			output.Write(blackMarket);
			NetworkManager.instance.client.SendPacket(output);
		}
		
		public static void HireCharacter(CrewMember member)
		{
			NetPacket output = NetPacket.Create(PacketGroup.gameState, GameStatePacket.hireCharacter, NetPacket.Reliability.reliable);
			output.Write(member.marketIndex);
			NetworkManager.instance.client.SendPacket(output);
		}
		
		public static void BuyShip(ShipData ship)
		{
			NetPacket output = NetPacket.Create(PacketGroup.gameState, GameStatePacket.buyShip, NetPacket.Reliability.reliable);
			output.Write(ship.marketIndex);
			NetworkManager.instance.client.SendPacket(output);
		}
		
		public static void SendFuel(float fuelAmount)
		{
			NetPacket output = NetPacket.Create(PacketGroup.gameState, GameStatePacket.sendFuel, NetPacket.Reliability.reliable);
			output.Write(fuelAmount);
			NetworkManager.instance.client.SendPacket(output);
		}
		
		/// <summary>
		/// RequestAddLandingPartyMember and UpdateLandingPartyMember share one layout: the id
		/// first, then the full crew serialization. The reader can therefore pick out the target
		/// member before it decodes the rest.
		/// </summary>
		public static void RequestAddLandingPartyMember(CrewMember member)
		{
			NetPacket output = NetPacket.Create(PacketGroup.gameState, GameStatePacket.requestAddLandingPartyMember, NetPacket.Reliability.reliable);
			output.Write(member.id);
			NetUtils.WriteCrewMemberToPacket(output, member);
			NetworkManager.instance.client.SendPacket(output);
		}
		
		public static void UpdateLandingPartyMember(CrewMember member)
		{
			NetPacket output = NetPacket.Create(PacketGroup.gameState, GameStatePacket.updateLandingPartyMember, NetPacket.Reliability.reliable);
			output.Write(member.id);
			NetUtils.WriteCrewMemberToPacket(output, member);
			NetworkManager.instance.client.SendPacket(output);
		}
		
		/// <summary>
		/// Only the id is needed to remove a member, so no crew data is written.
		/// </summary>
		public static void RemoveLandingPartyMember(CrewMember member)
		{
			NetPacket output = NetPacket.Create(PacketGroup.gameState, GameStatePacket.removeLandingPartyMember, NetPacket.Reliability.reliable);
			output.Write(member.id);
			NetworkManager.instance.client.SendPacket(output);
		}
		
		public static void RequestTeleport()
		{
			NetPacket output = NetPacket.Create(PacketGroup.gameState, GameStatePacket.requestTeleport, NetPacket.Reliability.reliable);
			NetworkManager.instance.client.SendPacket(output);
		}
		
		public static void TeleportCancel()
		{
			NetPacket output = NetPacket.Create(PacketGroup.gameState, GameStatePacket.teleportCancel, NetPacket.Reliability.reliable);
			NetworkManager.instance.client.SendPacket(output);
		}
		
		public static void VoteDialogueOption(int option)
		{
			NetPacket output = NetPacket.Create(PacketGroup.gameState, GameStatePacket.voteDialogueOption, NetPacket.Reliability.reliable);
			// The option is cast to byte, so only values 0 to 255 keep their meaning on the wire.
			output.Write((byte)option);
			NetworkManager.instance.client.SendPacket(output);
		}
		
		public static void VoteToProceed()
		{
			NetPacket output = NetPacket.Create(PacketGroup.gameState, GameStatePacket.voteToProceed, NetPacket.Reliability.reliable);
			NetworkManager.instance.client.SendPacket(output);
		}
		
		public static void RewardsChosen()
		{
			NetPacket output = NetPacket.Create(PacketGroup.gameState, GameStatePacket.rewardsChosen, NetPacket.Reliability.reliable);
			NetworkManager.instance.client.SendPacket(output);
		}

		public static void EventRewardsChosen()
		{
			NetPacket output = NetPacket.Create(PacketGroup.gameState, GameStatePacket.eventRewardsChosen, NetPacket.Reliability.reliable);
			NetworkManager.instance.client.SendPacket(output);
		}

		public static void RequestTrade(NetPlayer player)
		{
			NetPacket output = NetPacket.Create(PacketGroup.gameState, GameStatePacket.requestTrade, NetPacket.Reliability.reliable);
			output.Write(player.id);
			NetworkManager.instance.client.SendPacket(output);
		}
		
		/// <summary>
		/// The ship layout comes entirely from NetUtils.WriteShipToPacket.
		/// </summary>
		public static void ShipData(ShipData ship)
		{
			NetPacket output = NetPacket.Create(PacketGroup.gameState, GameStatePacket.shipData, NetPacket.Reliability.reliable);
			NetUtils.WriteShipToPacket(output, ship);
			NetworkManager.instance.client.SendPacket(output);
		}
		
		public static void StartQuestionAnswers()
		{
			NetPacket output = NetPacket.Create(PacketGroup.gameState, GameStatePacket.startQuestionAnswers, NetPacket.Reliability.reliable);
			// Sends true only when the third question's answer equals 1; for example, answer 1
			// sends true and answers 0 or 2 send false. The questions list needs at least three
			// entries or the index throws.
			output.Write(StartGameDialogData.instance.questions[2].answer == 1);
			NetworkManager.instance.client.SendPacket(output);
		}
		
		public static void UpdateTeamColor(Color color)
		{
			NetPacket output = NetPacket.Create(PacketGroup.gameState, GameStatePacket.updateTeamColor, NetPacket.Reliability.reliable);
			output.Write(color);
			NetworkManager.instance.client.SendPacket(output);
		}

		public static void GainedRPChange(int rpGained)
		{
			NetPacket output = NetPacket.Create(PacketGroup.gameState, GameStatePacket.gainedRPChange, NetPacket.Reliability.reliable);
			output.Write(rpGained);
			NetworkManager.instance.client.SendPacket(output);
		}

		public static void BeginTrade(NetPlayer player)
		{
			NetPacket output = NetPacket.Create(PacketGroup.gameState, GameStatePacket.beginTrade, NetPacket.Reliability.reliable);
			output.Write(player.id);
			NetworkManager.instance.client.SendPacket(output);
		}

		public static void EndTrade()
		{
			NetPacket output = NetPacket.Create(PacketGroup.gameState, GameStatePacket.endTrade, NetPacket.Reliability.reliable);
			NetworkManager.instance.client.SendPacket(output);
		}

		/// <summary>
		/// ModifyTradeCredits, ModifyTradeMatter and ModifyTradeFuel each send a single int and
		/// differ only in packet type.
		/// </summary>
		public static void ModifyTradeCredits(int credits)
		{
			NetPacket output = NetPacket.Create(PacketGroup.gameState, GameStatePacket.modifyTradeCredits, NetPacket.Reliability.reliable);
			output.Write(credits);
			NetworkManager.instance.client.SendPacket(output);
		}

		public static void ModifyTradeMatter(int matter)
		{
			NetPacket output = NetPacket.Create(PacketGroup.gameState, GameStatePacket.modifyTradeMatter, NetPacket.Reliability.reliable);
			output.Write(matter);
			NetworkManager.instance.client.SendPacket(output);
		}

		public static void ModifyTradeFuel(int fuel)
		{
			NetPacket output = NetPacket.Create(PacketGroup.gameState, GameStatePacket.modifyTradeFuel, NetPacket.Reliability.reliable);
			output.Write(fuel);
			NetworkManager.instance.client.SendPacket(output);
		}

		/// <summary>
		/// The item's serialized fields come first and the slot byte last, so the reader decodes
		/// the item before it learns the slot.
		/// </summary>
		public static void AddTradeItem(InventoryItem item, int slot)
		{
			NetPacket output = NetPacket.Create(PacketGroup.gameState, GameStatePacket.addTradeItem, NetPacket.Reliability.reliable);
			NetUtils.WriteInventoryItemToPacket(output, item);
			output.Write((byte)slot);
			NetworkManager.instance.client.SendPacket(output);
		}

		/// <summary>
		/// Both slots are cast to byte and written in previous-then-new order; swapping the two
		/// writes would reverse the move.
		/// </summary>
		public static void MoveTradeItem(int previousSlot, int newSlot)
		{
			NetPacket output = NetPacket.Create(PacketGroup.gameState, GameStatePacket.moveTradeItem, NetPacket.Reliability.reliable);
			output.Write((byte)previousSlot);
			output.Write((byte)newSlot);
			NetworkManager.instance.client.SendPacket(output);
		}

		public static void RemoveTradeItem(int slot)
		{
			NetPacket output = NetPacket.Create(PacketGroup.gameState, GameStatePacket.removeTradeItem, NetPacket.Reliability.reliable);
			output.Write((byte)slot);
			NetworkManager.instance.client.SendPacket(output);
		}

		public static void ReadyForTrade(bool ready)
		{
			NetPacket output = NetPacket.Create(PacketGroup.gameState, GameStatePacket.readyForTrade, NetPacket.Reliability.reliable);
			output.Write(ready);
			NetworkManager.instance.client.SendPacket(output);
		}

		/// <summary>
		/// The packet is built in both branches but sent only when running as a client. On the
		/// host, the local player's report goes straight to TradeManager instead of through the
		/// network.
		/// </summary>
		public static void HaveEnoughInventorySpace(bool hasEnough)
		{
			NetPacket output = NetPacket.Create(PacketGroup.gameState, GameStatePacket.hasEnoughInventorySpace, NetPacket.Reliability.reliable);
			output.Write(hasEnough);

			if (NetworkManager.instance.isClient)
			{
				NetworkManager.instance.client.SendPacket(output);
			}
			else
			{
				TradeManager.instance.OnPlayerReportInventoryState(NetworkManager.instance.host.localPlayer, hasEnough);
			}
		}

		public static void FinishedCredits()
		{
			NetPacket output = NetPacket.Create(PacketGroup.gameState, GameStatePacket.finishCredits, NetPacket.Reliability.reliable);
			NetworkManager.instance.client.SendPacket(output);
		}
	}
	
	/// <summary>
	/// Senders for world state: room visibility, doors, bonuses and pickups.
	/// </summary>
	public static class WorldSync
	{
		/// <summary>
		/// RoomVisible and RoomInvisible share one layout, the room id alone, and differ only in
		/// packet type.
		/// </summary>
		public static void RoomVisible(Room room)
		{
			NetPacket output = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.roomVisible, NetPacket.Reliability.reliable);
			output.Write(room.roomID);
			NetworkManager.instance.client.SendPacket(output);
		}
		
		public static void RoomInvisible(Room room)
		{
			NetPacket output = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.roomInvisible, NetPacket.Reliability.reliable);
			output.Write(room.roomID);
			NetworkManager.instance.client.SendPacket(output);
		}
		
		/// <summary>
		/// The door id goes first, then the requested open state; true asks for the door to be
		/// open.
		/// </summary>
		public static void RequestDoorToggle(Door door, bool open)
		{
			NetPacket output = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.requestDoorToggle, NetPacket.Reliability.reliable);
			output.Write(door.id);
			output.Write(open);
			NetworkManager.instance.client.SendPacket(output);
		}

		/// <summary>
		/// BonusTypeSelected and BonusCollected carry no fields; only the packet type tells them
		/// apart.
		/// </summary>
		public static void BonusTypeSelected()
		{
			NetPacket output = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.bonusTypeSelected, NetPacket.Reliability.reliable);
			NetworkManager.instance.client.SendPacket(output);
		}

		public static void BonusCollected()
		{
			NetPacket output = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.bonusCollected, NetPacket.Reliability.reliable);
			NetworkManager.instance.client.SendPacket(output);
		}

		public static void PickUpQuestItem(InventoryQuestMiscItem item)
		{
			// Items that are not quest collectibles produce no packet at all, so callers can pass
			// any quest misc item.
			if (item.IsQuestCollectible())
			{
				NetPacket output = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.pickUpQuestItem, NetPacket.Reliability.reliable);
				output.Write(item.itemIndex);
				NetworkManager.instance.client.SendPacket(output);
			}
		}

		public static void PickUpEnvironmentSample(MapTargetQuest.MapTargetCollectible item)
		{
			NetPacket output = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.pickUpEnvironmentSample, NetPacket.Reliability.reliable);
			// The collectible index is cast to byte before writing, so only indexes 0 to 255
			// arrive unchanged.
			output.Write((byte)item.index);
			NetworkManager.instance.client.SendPacket(output);
		}
	}
}
