/*
 * Handles packets that a connected player sends to the host. Each Parse reads a one-byte sub-id
 * and passes the packet to a private handler, which reads the rest of the payload in a fixed field
 * order. GameState covers loading milestones, crew and landing-party edits, purchases and votes
 * relayed through HostSend, and trading forwarded to TradeManager. WorldSync covers room
 * visibility counters, doors and quest pickups. Many handlers record per-player progress with
 * SetState or reply through HostSend, and most skip quietly when a scene singleton they need is
 * absent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace HostRecv {

public static class GameState {
    /// <summary>
    /// The first byte selects the handler. The cast to GameStatePacket does not validate the value,
    /// so an unlisted byte matches no case and the rest of the packet is left unread.
    /// </summary>
    public static void Parse(NetPlayer player, NetPacket p) {
        GameStatePacket sid = (GameStatePacket)p.ReadByte();
        switch(sid) {
        case GameStatePacket.mapLoadReady: {
            MapLoadReady(player, p);
            break;
        }
        case GameStatePacket.metaGameLoadReady: {
            MetaGameLoadReady(player, p);
            break;
        }
        case GameStatePacket.readyToBeTeleported: {
            ReadyToBeTeleported(player, p);
            break;
        }
        case GameStatePacket.teamList: {
            TeamList(player, p);
            break;
        }
        case GameStatePacket.technologyTree: {
            TechnologyTree(player, p);
            break;
        }
        case GameStatePacket.readyForCombatAcknowledged: {
            ReadyForCombatAcknowledged(player, p);
            break;
        }
        case GameStatePacket.buyMarketItem: {
            BuyMarketItem(player, p);
            break;
        }
        case GameStatePacket.hireCharacter: {
            HireCharacter(player, p);
            break;
        }
        case GameStatePacket.buyShip: {
            BuyShip(player, p);
            break;
        }
		case GameStatePacket.sendFuel:{
			SendFuel(player, p);
			break;
		}
        case GameStatePacket.requestAddLandingPartyMember: {
            RequestAddLandingPartyMember(player, p);
            break;
        }
        case GameStatePacket.updateLandingPartyMember: {
            UpdateLandingPartyMember(player, p);
            break;
        }
        case GameStatePacket.removeLandingPartyMember: {
            RemoveLandingPartyMember(player, p);
            break;
        }
        case GameStatePacket.requestTeleport: {
            RequestTeleport(player, p);
            break;
        }
        case GameStatePacket.teleportCancel: {
            TeleportCancel(player, p);
            break;
        }
        case GameStatePacket.voteDialogueOption: {
            VoteDialogueOption(player, p);
            break;
        }
        case GameStatePacket.voteToProceed: {
            VoteToProceed(player, p);
            break;
        }
        case GameStatePacket.rewardsChosen: {
            RewardsChosen(player, p);
            break;
        }
        case GameStatePacket.eventRewardsChosen: {
            EventRewardsChosen(player, p);
            break;
        }
        case GameStatePacket.requestTrade: {
            RequestTrade(player, p);
            break;
        }
        case GameStatePacket.shipData: {
            ShipData(player, p);
            break;
        }
        case GameStatePacket.startQuestionAnswers: {
            StartQuestionAnswers(player, p);
            break;
        }
        case GameStatePacket.updateTeamColor: {
            UpdateTeamColor(player, p);
            break;
        }
        case GameStatePacket.gainedRPChange: {
            GainedRPChange(player, p);
            break;
        }
        case GameStatePacket.beginTrade: {
            BeginTrade(player, p);
            break;
        }
        case GameStatePacket.endTrade: {
            EndTrade(player, p);
            break;
        }
        case GameStatePacket.modifyTradeCredits: {
            ModifyTradeCredits(player, p);
            break;
        }
        case GameStatePacket.modifyTradeMatter: {
            ModifyTradeMatter(player, p);
            break;
        }
        case GameStatePacket.modifyTradeFuel: {
            ModifyTradeFuel(player, p);
            break;
        }
        case GameStatePacket.addTradeItem: {
            AddTradeItem(player, p);
            break;
        }
        case GameStatePacket.moveTradeItem: {
            MoveTradeItem(player, p);
            break;
        }
        case GameStatePacket.removeTradeItem: {
            RemoveTradeItem(player, p);
            break;
        }
        case GameStatePacket.readyForTrade: {
            ReadyForTrade(player, p);
            break;
        }
        case GameStatePacket.hasEnoughInventorySpace: {
            HasEnoughInventorySpace(player, p);
            break;
        }
        case GameStatePacket.finishCredits: {
            FinishedCredits(player, p);
            break;
        }
        }
    }

    /// <summary>
    /// There is no payload; the packet only flags that this player has loaded the map.
    /// </summary>
    static void MapLoadReady(NetPlayer player, NetPacket p) {
        player.SetState(NetPlayer.State.loadedMap, true);
    }

    /// <summary>
    /// The order matters. The player is marked as loaded and out of ship-build mode, then sent the
    /// static game data. World-state messages come only after the host's own player has loaded the
    /// meta game.
    /// </summary>
    static void MetaGameLoadReady(NetPlayer player, NetPacket p) {
		player.SetState(NetPlayer.State.loadedMetaGame, true);
        player.SetState(NetPlayer.State.inShipBuildMode, false);
        
        HostSend.GameState.GameStateData(player);
        HostSend.GameState.ReputationTable(player);
        HostSend.GameState.GameDifficulty(player);
        HostSend.GameState.GameASSLevel(player);

        // ShipState is sent only for a player in a loading session. The flag is cleared right
        // after, so a second metaGameLoadReady from the same player does not resend it.
        if (player.loadingSession) {
            HostSend.WorldSync.ShipState(player);
        }

        player.SetLoadingSession(false);

        // Host hasn't reached metagame yet - don't send world state messages
        if (!NetworkManager.instance.host.localPlayer.HasReachedState(NetPlayer.State.loadedMetaGame)) {
            return;
        }

        HostSend.GameState.LandingPartyList(player);
        
        // A distress notice is sent when either a distress is active or a ship event is running.
        // Either singleton may be absent, and an absent one counts as false.
        if ((MonoSingleton<DistressHandler>.instance != null && MonoSingleton<DistressHandler>.instance.distress) ||
            (MonoSingletonMultiScene<GameManager>.instance != null && MonoSingletonMultiScene<GameManager>.instance.shipEvent != null)) {
            HostSend.GameState.DistressInProgress(player);
        }

        // In single player this runs on every call. In multiplayer only the host runs it, and only
        // on the arrival that finds every player loaded, so a player who arrives early does not
        // trigger it.
        if (!NetworkManager.instance.isInMultiplayer ||
            (NetworkManager.instance.isHost && NetworkManager.instance.host.HasEveryoneLoadedMetaGame())) {
            MonoSingletonMultiScene<GameManager>.instance.OnAllPlayersLoadedMetaGame();
        }            
    }

    /// <summary>
    /// The ready state is stored before the start-mission button is refreshed, so the button sees
    /// the new value. The change is then announced and relayed to the other players.
    /// </summary>
    static void ReadyToBeTeleported(NetPlayer player, NetPacket p) {
        bool ready = p.ReadBool();
        player.SetState(NetPlayer.State.readyForTeleport, ready);
        QuestScreen.instance.UpdateStartMissionButton();
        HostSend.Misc.SystemMessage(player, true, ready ? SystemMessageDisplay.Message.PlayerIsReady : SystemMessageDisplay.Message.PlayerIsNotReady, false);
        HostSend.GameState.ReadyToBeTeleported(player, ready);
    }

    /// <summary>
    /// The crew is cleared first, so the packet replaces the list instead of adding to it. The
    /// count is read as a char and compared as an int. A null from the crew reader is skipped: a
    /// count of 3 with one null entry leaves 2 members. sentTeamList is set even when the count is
    /// 0.
    /// </summary>
    static void TeamList(NetPlayer player, NetPacket p) {
        player.crew.Clear();
        char a = p.ReadChar();
        for (int i = 0; i < a; i++) {
            CrewMember cm = NetUtils.ReadCrewMemberFromPacket(p);
            if (cm != null) {
                player.crew.Add(cm);
            }
        }
        player.SetState(NetPlayer.State.sentTeamList, true);
    }    
    
    /// <summary>
    /// The existing tree is reused, or a new one is created with 0 as its first argument. The
    /// received bit field restores its states. The tree is sent back to the player in every case.
    /// </summary>
    static void TechnologyTree(NetPlayer player, NetPacket p) {
        BitField technologies = p.ReadBitField();
        TechTree tree = TechTree.GetPlayerTechTree(player) ?? TechTree.Create(0, player);

        if (tree != null) {
            tree.RestoreTechStates(technologies);
        }

        HostSend.GameState.TechnologyTree(player);
    }

    /// <summary>
    /// The payload is a count byte, then that many (id, position) byte pairs, then a formation byte
    /// and a spacing float. Both bytes of a pair are read before the member lookup, so a missing
    /// member still consumes its pair and the formation fields stay aligned. For a count of 2, four
    /// bytes are read before the formation.
    /// </summary>
    static void ReadyForCombatAcknowledged(NetPlayer player, NetPacket p) {
        byte numberOfPositions = p.ReadByte();
        if (numberOfPositions > 0) {
            for (byte i = 0; i < numberOfPositions; i++) {
                byte id = p.ReadByte();
                byte position = p.ReadByte();
                
                CrewMember member = null;
                if (LandingPartyInstantiator.instance != null) {
                    member = LandingPartyInstantiator.instance.GetCrewMember(player, id);
                }

                if (member != null) {
                    member.order = position;
                }
                else {
                    Debug.LogError("HostRecv.GameState.ReadyForCombatAcknowledged failed: crew member " + id + " for player " + player.name + " could not be found!");
                }                
            }
        }

        Formation formation = (Formation)p.ReadByte();
        float innerSpacing = p.ReadFloat();

        // Formation.none is replaced with triangle, so the stored initial formation is never none.
        if (formation == Formation.none) {
            formation = Formation.triangle;
        }

        player.SetInitialFormation(formation, innerSpacing);
        // readyForCombat is set only after the formation is stored, so anything waiting on that
        // state finds the formation already there.
        player.SetState(NetPlayer.State.readyForCombat, true);        
    }

    /// <summary>
    /// The client sends only identifiers; pricing and the purchase are handled by
    /// HostSend.GameState.
    /// </summary>
    static void BuyMarketItem(NetPlayer player, NetPacket p) {
        byte partyID = p.ReadByte();
        bool mission = p.ReadBool();
        HostSend.GameState.BuyMarketItem(player, partyID, mission);
        
    }

    static void HireCharacter(NetPlayer player, NetPacket p) {
        byte partyID = p.ReadByte();
        HostSend.GameState.HireCharacter(player, partyID);
    }

    static void BuyShip(NetPlayer player, NetPacket p) {
        byte shipID = p.ReadByte();
        HostSend.GameState.BuyShip(player, shipID);
    }

	/// <summary>
	/// The amount is a float sent by another player. NaN, infinity and negative values are rejected
	/// before the ship is touched, while zero passes.
	/// </summary>
	static void SendFuel(NetPlayer player, NetPacket p) {
		float amount = p.ReadFloat();
		if (float.IsNaN(amount) || float.IsInfinity(amount) || amount < 0f) {
			return;
		}
		
		if(GameManager.instance != null && GameManager.instance.ship != null) {
			GameManager.instance.ship.AddFuel(amount);
		}
		
		// The particle trail runs from the sender's avatar, indexed by the player's id, to the
		// fuel label.
		if(NotifyParticleSystem.instance != null) {                   
            NotifyParticleSystem.instance.CreateTrail(UIPlayerListPanel.instance.avatars[(int)player.id].gameObject, MainScreenHandler.instance.fuelLabel.gameObject, NotifyParticleSystem.Effects.Fuel);
        }
		
		if(SystemMessageDisplay.instance != null) {
			// "N0" formats with no decimals and rounds, so 12.6 fuel shows as 13.
			SystemMessageDisplay.instance.ShowMessage(string.Format("{0} sent you {1} fuel", player.name, amount.ToString("N0")), true);
		}
    }

    /// <summary>
    /// Landing-party edits are refused while anyone is in the ship builder. The packet's id is
    /// written onto the member and the sender becomes its owner, so the member always belongs to
    /// whoever sent it.
    /// </summary>
    static void RequestAddLandingPartyMember(NetPlayer player, NetPacket p) {
        if (NetworkManager.instance.host.IsSomeoneInShipBuilder()) {
            return;
        }
        byte id = p.ReadByte();
        CrewMember member = NetUtils.ReadCrewMemberFromPacket(p);
        if (member != null) {
            member.id = id;
            member.owner = player;
            if (LandingPartyInstantiator.instance != null) {
                LandingPartyInstantiator.instance.AddMember(member, false);
            }
        }
    }
    
    /// <summary>
    /// This follows the same rules as RequestAddLandingPartyMember: it is refused during ship
    /// building, and the id and owner are overwritten from the packet and the sender.
    /// </summary>
    static void UpdateLandingPartyMember(NetPlayer player, NetPacket p) {
        if (NetworkManager.instance.host.IsSomeoneInShipBuilder()) {
            return;
        }
        byte id = p.ReadByte();
        CrewMember member = NetUtils.ReadCrewMemberFromPacket(p);
        if (member != null) {
            member.id = id;
            member.owner = player;
            if (LandingPartyInstantiator.instance != null) {
                LandingPartyInstantiator.instance.UpdateCrewMember(member);
            }
        }
    }

    /// <summary>
    /// The member to remove is found by the sending player together with the id byte.
    /// </summary>
    static void RemoveLandingPartyMember(NetPlayer player, NetPacket p) {
        if (NetworkManager.instance.host.IsSomeoneInShipBuilder()) {
            return;
        }
        byte id = p.ReadByte();
        if (LandingPartyInstantiator.instance != null) {
            LandingPartyInstantiator.instance.RemoveMember(player, id);
        }
    }

    static void RequestTeleport(NetPlayer player, NetPacket p) {        
        HostSend.GameState.RequestTeleport(player);
    }

    static void TeleportCancel(NetPlayer player, NetPacket p) {        
        HostSend.GameState.TeleportCancel(player);
    }

    /// <summary>
    /// The option is read as a single byte, so only values 0–255 reach the vote.
    /// </summary>
    static void VoteDialogueOption(NetPlayer player, NetPacket p) {
        int a = p.ReadByte();
        HostSend.GameState.VoteDialogueOption(player, a);
    } 

    static void VoteToProceed(NetPlayer player, NetPacket p) {
        HostSend.GameState.VoteToProceed(player);
    }

    static void RewardsChosen(NetPlayer player, NetPacket p) {
        HostSend.GameState.RewardsChosen(player);
    }

    static void EventRewardsChosen(NetPlayer player, NetPacket p) {
        HostSend.GameState.EventRewardsChosen(player);
    }

    /// <summary>
    /// The trade partner is looked up by a one-byte player id, and an unknown id drops the request.
    /// </summary>
    static void RequestTrade(NetPlayer player, NetPacket p) {
        NetPlayer secondPlayer = NetworkManager.instance.peer.FindPlayerByID(p.ReadByte());

        if (player != null && secondPlayer != null) {
            TradeManager.instance.HandleTradeRequest(player, secondPlayer);
        }
    }

    /// <summary>
    /// The ship data is stored on the sender as received.
    /// </summary>
    static void ShipData(NetPlayer player, NetPacket p) {
        ShipData ship = NetUtils.ReadShipFromPacket(p);

        if (player != null) {
            player.SetShip(ship);
        }
    }

    /// <summary>
    /// A wrong answer changes nothing; only a correct one activates the hit-rating bonus.
    /// </summary>
    static void StartQuestionAnswers(NetPlayer player, NetPacket p) {
        bool correctAnswer = p.ReadBool();
        if (correctAnswer) {
            player.ActivateHitRatingBonus();
        }
    }

    static void UpdateTeamColor(NetPlayer player, NetPacket p) {
        Color teamColor = p.ReadColor();
        HostSend.GameState.UpdateTeamColor(player, teamColor);
    }
    
    /// <summary>
    /// The per-cycle research value is taken from the packet as sent.
    /// </summary>
    static void GainedRPChange(NetPlayer player, NetPacket p) {
        int gainedRP = p.ReadInt();
        player.SetResearchPointsPerCycle(gainedRP);
    }

    /// <summary>
    /// BeginTrade passes the named partner first and the sender second, the reverse of the order in
    /// RequestTrade.
    /// </summary>
    static void BeginTrade(NetPlayer player, NetPacket p) {
        NetPlayer secondPlayer = NetworkManager.instance.peer.FindPlayerByID(p.ReadByte());
        
        if (secondPlayer != null && player != null && TradeManager.instance != null) {
            TradeManager.instance.BeginTrade(secondPlayer, player);
        }
    }

    /// <summary>
    /// Any end of trade that arrives from a player is recorded as playerCancelled.
    /// </summary>
    static void EndTrade(NetPlayer player, NetPacket p) {
        if (TradeManager.instance != null) {
            TradeManager.instance.EndTrade(player, TradeResult.playerCancelled);
        }
    }

    /// <summary>
    /// The credit, matter and fuel amounts are passed on as raw ints, negatives included.
    /// </summary>
    static void ModifyTradeCredits(NetPlayer player, NetPacket p) {
        int money = p.ReadInt();
        if (TradeManager.instance != null) {
            TradeManager.instance.ModifyTradeCredits(player, money);
        }
    }

    static void ModifyTradeMatter(NetPlayer player, NetPacket p) {
        int matter = p.ReadInt();
        if (TradeManager.instance != null) {
            TradeManager.instance.ModifyTradeMatter(player, matter);
        }
    }

    static void ModifyTradeFuel(NetPlayer player, NetPacket p) {
        int fuel = p.ReadInt();
        if (TradeManager.instance != null) {
            TradeManager.instance.ModifyTradeFuel(player, fuel);
        }
    }

    /// <summary>
    /// The item is read before its grid position, so the two must be sent in that order.
    /// </summary>
    static void AddTradeItem(NetPlayer player, NetPacket p) {
        InventoryItem item = NetUtils.ReadInventoryItemFromPacket(p);
        byte gridPosition = p.ReadByte();
        if (TradeManager.instance != null) {
            TradeManager.instance.AddTradeItem(player, item, gridPosition);
        }
    }

    static void MoveTradeItem(NetPlayer player, NetPacket p) {
        byte inventoryId = p.ReadByte();
        byte gridPosition = p.ReadByte();
        if (TradeManager.instance != null) {
            TradeManager.instance.MoveTradeItem(player, inventoryId, gridPosition);
        }
    }

    static void RemoveTradeItem(NetPlayer player, NetPacket p) {
        byte inventoryId = p.ReadByte();
        if (TradeManager.instance != null) {
            TradeManager.instance.RemoveTradeItem(player, inventoryId);
        }
    }

    static void ReadyForTrade(NetPlayer player, NetPacket p) {
        bool ready = p.ReadBool();
        if (TradeManager.instance != null) {
            TradeManager.instance.SetPlayerReady(player, ready);
        }
    }

    /// <summary>
    /// The sender reports whether it has room to receive the traded items.
    /// </summary>
    static void HasEnoughInventorySpace(NetPlayer player, NetPacket p) {
        bool hasSpace = p.ReadBool();
        if (TradeManager.instance != null) {
            TradeManager.instance.OnPlayerReportInventoryState(player, hasSpace);
        }
    }

    static void FinishedCredits(NetPlayer player, NetPacket p) {
        if (MonoSingleton<EndCreditsScroller>.instance != null) {
            MonoSingleton<EndCreditsScroller>.instance.OnPlayerFinishedCredits(player);
        }
    }
}

public static class WorldSync {

    /// <summary>
    /// This dispatches world-sync packets by a one-byte sub-id, in the same way as GameState.Parse.
    /// </summary>
    public static void Parse(NetPlayer player, NetPacket p) {
        WorldSyncPacket sid = (WorldSyncPacket)p.ReadByte();
        switch(sid) {
        case WorldSyncPacket.roomVisible: {
            RoomVisible(player, p);
            break;
        }
        case WorldSyncPacket.roomInvisible: {
            RoomInvisible(player, p);
            break;
        }
        case WorldSyncPacket.requestDoorToggle: {
            RequestDoorToggle(player, p);
            break;
        }
        case WorldSyncPacket.bonusTypeSelected: {
            BonusTypeSelected(player, p);
            break;
        }
        case WorldSyncPacket.pickUpQuestItem: {
            PickUpQuestItem(player, p);
            break;
        }
        case WorldSyncPacket.pickUpEnvironmentSample: {
            PickUpEnvironmentSample(player, p);
            break;
        }
        }
    }

    /// <summary>
    /// Packets from a player who is building a ship are ignored. The room's counter is incremented
    /// instead of being set, so visibility is counted across players: two visible reports and one
    /// invisible report leave the counter at 1.
    /// </summary>
    static void RoomVisible(NetPlayer player, NetPacket p) {
        if (player.buildingShip) {
            return;
        }
        ushort roomID = p.ReadUShort();

        Room room = MonoSingleton<IMap>.instance != null ? MonoSingleton<IMap>.instance.GetRoom(roomID) : null;
        if (room != null) {
            room.visibilityCounter++;
        }
        // Room doesn't exist yet - wait a bit and try again
        else if (MonoSingleton<IMap>.instance != null) {
            // The retry coroutine runs on the map's MonoBehaviour, so Unity stops it if that
            // object is destroyed or deactivated.
            MonoSingleton<IMap>.instance.StartCoroutine(SetRoomVisibilitySometimeInTheFuture(roomID, true));
        }
    }

    /// <summary>
    /// This mirrors RoomVisible and decrements the counter, with the same deferred retry for a room
    /// that does not exist yet.
    /// </summary>
    static void RoomInvisible(NetPlayer player, NetPacket p) {
        if (player.buildingShip) {
            return;
        }
        ushort roomID = p.ReadUShort();

        Room room = MonoSingleton<IMap>.instance != null ? MonoSingleton<IMap>.instance.GetRoom(roomID) : null;
        if (room != null) {
            room.visibilityCounter--;
        }
        // Room doesn't exist yet - wait a bit and try again
        else if (MonoSingleton<IMap>.instance != null) {
            MonoSingleton<IMap>.instance.StartCoroutine(SetRoomVisibilitySometimeInTheFuture(roomID, false));
        }
    }

    // wait until the Room is instantiated and set its visibility accordingly
    static IEnumerator SetRoomVisibilitySometimeInTheFuture(ushort roomID, bool visible) {
        // The map is checked only once, before waiting begins.
        if (MonoSingleton<IMap>.instance == null) {
            yield break;
        }

        Room room = null;
        do {
            // The coroutine yields one frame before each lookup and keeps polling every frame
            // until the room exists, with no limit on the number of attempts.
            yield return null;
            room = MonoSingleton<IMap>.instance.GetRoom(roomID);
        }
        while (room == null);
        
        if (visible) {
            room.visibilityCounter++;
        }
        else {
            room.visibilityCounter--;
        }
    }

    /// <summary>
    /// The packet carries the target state, so the door is set to open or closed as requested.
    /// </summary>
    static void RequestDoorToggle(NetPlayer player, NetPacket p) {
        if (player.buildingShip) {
            return;
        }
        int doorID = p.ReadInt();
        bool open = p.ReadBool();

        if (MonoSingleton<IMap>.instance != null) {
            Door door = MonoSingleton<IMap>.instance.GetDoor(doorID);
            if (door != null) {
                door.ToggleState(open);
            }
        }
    }

    /// <summary>
    /// This reads no payload. It notifies the reward handler and, if a landing party and a quest
    /// target exist, awards completion XP based on the party's member count.
    /// </summary>
    static void BonusTypeSelected(NetPlayer player, NetPacket p) {        
        if (MonoSingleton<QuestRewardHandler>.instance != null) {
            MonoSingleton<QuestRewardHandler>.instance.OnPlayerSelectRewardType(player);
        }
        
        if (MonoSingleton<LandingPartyHandler>.instance == null) {
            return;
        }

        LandingParty party = MonoSingleton<LandingPartyHandler>.instance.GetParty(player);
        MapTarget target = MapManager.instance.map;
        
        if (party != null && target != null && target.quest != null) {
            party.GainXP(target.quest.QuestCompletionXP(party.members.Count));
        }
    }

    /// <summary>
    /// The index is a single byte. Only a GameMap with an active quest-item handler accepts the
    /// pickup; any other IMap yields null from the cast and the pickup is skipped.
    /// </summary>
    static void PickUpQuestItem(NetPlayer player, NetPacket p) {
        if (player.buildingShip) {
            return;
        }
        byte itemIndex = p.ReadByte();
        
        GameMap map = MonoSingleton<IMap>.instance as GameMap;
        if (map != null && map.questEvent != null && map.questEvent.itemHandler != null) {
            map.questEvent.itemHandler.OnItemCollected(itemIndex);
        }
    }

    /// <summary>
    /// This is the same as PickUpQuestItem but for environment samples, and it goes to
    /// OnEnvironmentSampleCollected.
    /// </summary>
    static void PickUpEnvironmentSample(NetPlayer player, NetPacket p) {
        if (player.buildingShip) {
            return;
        }
        byte sampleIndex = p.ReadByte();
        
        GameMap map = MonoSingleton<IMap>.instance as GameMap;
        if (map != null && map.questEvent != null && map.questEvent.itemHandler != null) {
            map.questEvent.itemHandler.OnEnvironmentSampleCollected(sampleIndex);
        }
    }
}

}
