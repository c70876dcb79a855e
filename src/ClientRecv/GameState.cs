/*
 * Decodes game-state messages in a multiplayer session and applies them to the game's singletons:
 * game manager, map manager, markets, landing party, conversations, distress events and trading.
 * Parse reads a one-byte packet type and passes the same packet to exactly one handler. That
 * handler must read the remaining fields in the same order and widths the sender wrote them,
 * because the packet is a plain sequential stream with no field tags. For that reason handlers
 * keep reading entries they then discard, such as unknown players or out-of-range indices, so that
 * later fields stay aligned. Some handlers also reply through ClientSend or HostSend, and several
 * branch on NetworkManager.instance.isHost or isClient because they also run on the host.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Provides routines for parsing messages
/// pertaining to the game state on Client.
/// </summary>
namespace ClientRecv
{
    public static class GameState
    {
        static Action pendingAction;

        /// <summary>
        /// Dispatches on the first byte of the packet. That byte is consumed here, so every handler
        /// starts reading at the second byte. A type value with no matching case falls through the
        /// switch, and the rest of the packet is left unread.
        /// </summary>
        public static void Parse(NetPacket p)
        {
            GameStatePacket type = (GameStatePacket)p.ReadByte();
            switch (type)
            {
                case GameStatePacket.gameStateData: GameStateData(p); break;

                case GameStatePacket.readyToBeTeleported: ReadyToBeTeleported(p); break;

                case GameStatePacket.requestTeamList: RequestTeamList(p); break;
                case GameStatePacket.teamList: TeamList(p); break;

                case GameStatePacket.selectMapTarget: SelectMapTarget(p); break;
                case GameStatePacket.loadMapTarget: LoadMapTarget(p); break;
                case GameStatePacket.startGame: StartGame(p); break;

                case GameStatePacket.technologyTreeList: TechnologyTreeList(p); break;
                case GameStatePacket.technologyTree: TechnologyTree(p); break;

                case GameStatePacket.readyForCombat: ReadyForCombat(p); break;
                case GameStatePacket.perPlayerLandingPartyLists: PerPlayerLandingPartyLists(p); break;

                case GameStatePacket.gameDifficulty: GameDifficulty(p); break;
                case GameStatePacket.gameASSLevel: GameASSLevel(p); break;

                case GameStatePacket.startLoadingNewGamePlus: StartLoadingNewGamePlus(p); break;
                case GameStatePacket.newGamePlus: NewGamePlus(p); break;

                case GameStatePacket.buyMarketItem: BuyMarketItem(p); break;
                case GameStatePacket.hireCharacter: HireCharacter(p); break;
                case GameStatePacket.buyShip: BuyShip(p); break;
                case GameStatePacket.refreshMarketStock: RefreshMarketStock(p); break;
                case GameStatePacket.updateFuelAmount: UpdateFuelAmount(p); break;

                case GameStatePacket.landingPartyList: LandingPartyList(p); break;
                case GameStatePacket.landingPartyMemberRequestAccepted: LandingPartyMemberRequestAccepted(p); break;
                case GameStatePacket.addLandingPartyMember: AddLandingPartyMember(p); break;
                case GameStatePacket.updateLandingPartyMember: UpdateLandingPartyMember(p); break;
                case GameStatePacket.removeLandingPartyMember: RemoveLandingPartyMember(p); break;

                case GameStatePacket.requestTeleport: RequestTeleport(p); break;
                case GameStatePacket.teleportCancel: TeleportCancel(p); break;
                case GameStatePacket.teleportToShip: TeleportToShip(p); break;
                case GameStatePacket.teleportFailure: TeleportFailure(p); break;
                case GameStatePacket.teleportFailureItemLoss: TeleportFailureItemLoss(p); break;

                case GameStatePacket.reputationTable: ReputationTable(p); break;
                case GameStatePacket.reputationTableChanged: ReputationTableChanged(p); break;

                case GameStatePacket.voteDialogueOption: VoteDialogueOption(p); break;
                case GameStatePacket.selectDialogueOptionByVote: SelectDialogueOptionByVote(p); break;
                case GameStatePacket.voteToProceed: VoteToProceed(p); break;
                case GameStatePacket.rewardsChosen: RewardsChosen(p); break;
                case GameStatePacket.eventRewardsChosen: EventRewardsChosen(p); break;
                case GameStatePacket.continueConversation: ContinueConversation(p); break;
                case GameStatePacket.dialogueModeChanged: DialogueModeChanged(p); break;
                case GameStatePacket.dialogueVotingRightsRevoked: DialogueVotingRightsRevoked(p); break;
                case GameStatePacket.objectSayLine: ObjectSayLine(p); break;

                case GameStatePacket.toggleDistressSignal: ToggleDistressSignal(p); break;
                case GameStatePacket.ignoreDistressEvent: IgnoreDistressEvent(p); break;
                case GameStatePacket.acceptDistressEvent: AcceptDistressEvent(p); break;
                case GameStatePacket.resolveDistress: ResolveDistress(p); break;
                case GameStatePacket.distressInProgress: DistressInProgress(p); break;
                case GameStatePacket.setDistressType: SetDistressType(p); break;

                case GameStatePacket.updateTeamColor: UpdateTeamColor(p); break;

                case GameStatePacket.requestTrade: RequestTrade(p); break;
                case GameStatePacket.beginTrade: BeginTrade(p); break;
                case GameStatePacket.endTrade: EndTrade(p); break;
                case GameStatePacket.modifyTradeCredits: ModifyTradeCredits(p); break;
                case GameStatePacket.modifyTradeMatter: ModifyTradeMatter(p); break;
                case GameStatePacket.modifyTradeFuel: ModifyTradeFuel(p); break;
                case GameStatePacket.addTradeItem: AddTradeItem(p); break;
                case GameStatePacket.moveTradeItem: MoveTradeItem(p); break;
                case GameStatePacket.removeTradeItem: RemoveTradeItem(p); break;
                case GameStatePacket.readyForTrade: ReadyForTrade(p); break;
                case GameStatePacket.completeTrade: CompleteTrade(p); break;
                case GameStatePacket.canAcceptTrade: CanAcceptTrade(p); break;

                case GameStatePacket.startCredits: StartCredits(p); break;

                case GameStatePacket.hotspotScanned: HotspotScanned(p); break;
            }
        }

        /// <summary>
        /// Applies the host's global progress snapshot, read in this order: the final-boss flag,
        /// two bytes wrapped in an AbyssGemHandler, a list of per-event flag bytes, a list of
        /// per-encounter-group records, and the two playthrough counters.
        /// </summary>
        static void GameStateData(NetPacket p)
        {
            bool finalBossActive = p.ReadBool();
            byte darkMatter = p.ReadByte();
            byte stardust = p.ReadByte();

            GameManager.instance.finalBossActive = finalBossActive;
            GameManager.instance.SetMultiplayerAbyssGems(new AbyssGemHandler(darkMatter, stardust));

            // Each flag byte is read before the bounds check, so a sender that knows more events
            // than StoryLineEvent.numEvents still leaves the stream aligned. For example, a count
            // of 12 against 10 known events reads all 12 bytes and applies only the first 10.
            byte eventFlagCount = p.ReadByte();
            for (int i = 0; i < eventFlagCount; i++)
            {
                byte eventFlags = p.ReadByte();
                if (i < (int)StoryLineEvent.numEvents)
                {
                    ProgressManager.instance.SetMultiplayerEventFlags((StoryLineEvent)i, eventFlags);
                }
            }

            // Each record is a bool followed by a ushort, three bytes in all. Both are consumed
            // even when the index is past EnemyEncounterGroup.numGroups, for the same alignment
            // reason as the event flags.
            byte encounteredFlagsCount = p.ReadByte();
            for (int i = 0; i < encounteredFlagsCount; i++)
            {
                bool encountered = p.ReadBool();
                ushort numEncounters = p.ReadUShort();
                if (i < (int)EnemyEncounterGroup.numGroups)
                {
                    FirstEncounterHandler.instance.SetMultiplayerEncountered((EnemyEncounterGroup)i, encountered, numEncounters);
                }
            }

            // The playthrough values come last in the packet, after both variable-length lists, so
            // they can only be reached once both loops have consumed every entry.
            byte playthroughs = p.ReadByte();
            byte playthrough = p.ReadByte();

            GameManager.instance.SetCurrentMultiplayerPlaythrough(playthroughs, playthrough);
        }

        /// <summary>
        /// Sets the readyForTeleport state of the identified player to the received flag. An
        /// unknown ID is ignored only after both fields have been read.
        /// </summary>
        static void ReadyToBeTeleported(NetPacket p)
        {
            byte playerID = p.ReadByte();
            bool teleported = p.ReadBool();

            NetPlayer player = NetworkManager.instance.peer.FindPlayerByID(playerID);
            if (player != null)
            {
                player.SetState(NetPlayer.State.readyForTeleport, teleported);
            }
        }

        /// <summary>
        /// Answers the host's request by sending this side's team list, then autosaves and puts the
        /// ship into idle mode. The reply is sent before the save.
        /// </summary>
        static void RequestTeamList(NetPacket p)
        {
            ClientSend.GameState.TeamList();
            GameManager.instance.AutoSave();
            GameManager.instance.SetShipMode(GameManager.ShipMode.idle);
        }

        /// <summary>
        /// Replaces each listed player's crew with the crew members carried in the packet. Each
        /// entry is a player ID byte, a crew count byte, then that many serialized crew members.
        /// </summary>
        static void TeamList(NetPacket p)
        {
            byte length = p.ReadByte();
            for (int i = 0; i < length; i++)
            {
                byte playerId = p.ReadByte();
                byte count = p.ReadByte();
                NetPlayer player = NetworkManager.instance.client.FindPlayerByID(playerId);
                // The crew is cleared before the members are read. A count of zero therefore
                // leaves the player with an empty crew rather than the previous one.
                if (player != null)
                {
                    player.crew.Clear();
                }

                // Crew members are still deserialized when the player is unknown, so the next
                // entry starts at the right offset. Null results are skipped instead of being
                // added.
                for (int j = 0; j < count; j++)
                {
                    CrewMember crewMember = NetUtils.ReadCrewMemberFromPacket(p);

                    if (player != null && crewMember != null)
                    {
                        player.crew.Add(crewMember);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the host's choice of a map target. A market station becomes the inspected
        /// market; any other target is selected on the galaxy map. After the target ID and market
        /// flag, the packet carries optional non-market, planet and market sections, and whether
        /// each is present depends on flags read earlier.
        /// </summary>
        static void SelectMapTarget(NetPacket p)
        {
            ushort mapTargetID = p.ReadUShort();
            bool isMarket = p.ReadBool();

            // Stays at zero for markets, because the distance is only sent for non-market targets.
            float transportationDistance = 0f;

            MapTarget mapTarget = MapManager.instance.GetMapTarget(mapTargetID, false);
            // If the target does not exist locally, the method logs an error and returns without
            // reading any of the sections that follow.
            if (mapTarget == null)
            {
                Debug.LogError("ClientRecvPackets.GameState.SelectMapTarget: Could not select map target because it does not exist!");
                return;
            }

            // Non-market layout: a distance float, then a flag saying whether mini-map rooms and
            // doors follow. When they do, the existing mini-map is cleared first, so the sent
            // lists replace it instead of adding to it.
            if (!isMarket)
            {
                transportationDistance = p.ReadFloat();
                bool sendMiniMapData = p.ReadBool();
                if (sendMiniMapData)
                {
                    mapTarget.miniMapRooms.Clear();
                    mapTarget.miniMapDoors.Clear();
                    short mapRoomsCount = p.ReadShort();
                    // Each room entry is a short ID, four floats for x, y, width and height, and a
                    // flag byte, 19 bytes in all. The flag byte is cast to MiniMapRoom.Flags and
                    // assigned after the room has been added.
                    for (int i = 0; i < mapRoomsCount; i++)
                    {
                        short roomID = p.ReadShort();
                        float roomX = p.ReadFloat();
                        float roomY = p.ReadFloat();
                        float roomWidth = p.ReadFloat();
                        float roomHeight = p.ReadFloat();
                        byte roomSyncFlags = p.ReadByte();

                        MiniMapRoom room = mapTarget.AddRoomToMiniMap(roomID, new Rect(roomX, roomY, roomWidth, roomHeight), false);
                        room.syncFlags = (MiniMapRoom.Flags)roomSyncFlags;
                    }
                    short mapDoorsCount = p.ReadShort();
                    // Each door entry is two floats and a flag byte. The door is placed at z = 0
                    // before its flags are assigned.
                    for (int i = 0; i < mapDoorsCount; i++)
                    {
                        float doorX = p.ReadFloat();
                        float doorY = p.ReadFloat();
                        byte doorSyncFlags = p.ReadByte();

                        MiniMapDoor door = mapTarget.AddDoorToMiniMap(new Vector3(doorX, doorY, 0f), false);
                        door.syncFlags = (MiniMapDoor.Flags)doorSyncFlags;
                    }
                }
            }

            // Planet data is five floats and an int, in the order animation speed, rotation, size,
            // planet type, enemy threshold and base difficulty. It is read only when the local
            // target is a planet and also casts to PlanetTarget, so both sides must agree on the
            // target's type for the stream to stay aligned.
            if (mapTarget.targetType == MapTargetType.planet)
            {
                PlanetTarget planetTarget = mapTarget as PlanetTarget;
                if (planetTarget != null)
                {
                    float animationSpeed = p.ReadFloat();
                    float rotation = p.ReadFloat();
                    float size = p.ReadFloat();
                    int planetType = p.ReadInt();
                    float enemyThreshold = p.ReadFloat();
                    float baseDifficulty = p.ReadFloat();

                    planetTarget.SetPlanetData(animationSpeed, rotation, size, planetType, enemyThreshold, baseDifficulty);
                }
            }

            if (isMarket)
            {
                MarketStationTarget marketStationTarget = mapTarget as MarketStationTarget;
                MapTargetMarket market = marketStationTarget.market;
                bool hasMarket = p.ReadBool();
                // The && short-circuits, so the shipyard flag is read only when hasMarket is true.
                // When hasMarket is false, the next field follows directly.
                bool shipyardGenerated = hasMarket && p.ReadBool();

                if (shipyardGenerated)
                {
                    marketStationTarget.SetAsShipMarket();
                }

                // The stock block is read only when a local market object exists and the host sent
                // one. Its layout is a timer float, a generation byte, three flags, and then item,
                // hireable-crew and ship lists, each present only when its flag is set.
                if (market != null && hasMarket)
                {
                    float marketTimer = p.ReadFloat();
                    byte toGenerate = p.ReadByte();
                    bool itemsGenerated = p.ReadBool();
                    bool dudesGenerated = p.ReadBool();
                    bool shipsGenerated = p.ReadBool();


                    market.marketTimer = marketTimer;
                    // Existing items are removed before the lists are read, so the stock is
                    // replaced rather than merged.
                    market.RemoveItems();
                    if (itemsGenerated)
                    {
                        // Each list entry is a slot index byte followed by a serialized item.
                        // Regular market items come first, then black-market items. A null item is
                        // skipped, but its bytes have already been consumed.
                        byte marketItemCount = p.ReadByte();
                        for (int i = 0; i < marketItemCount; ++i)
                        {
                            byte index = p.ReadByte();
                            InventoryItem item = NetUtils.ReadInventoryItemFromPacket(p);
                            if (item != null)
                            {
                                market.AddItem(item, MapTargetMarket.Type.market, index);
                            }
                        }
                        byte blackMarketItemCount = p.ReadByte();
                        for (int i = 0; i < blackMarketItemCount; ++i)
                        {
                            byte index = p.ReadByte();
                            InventoryItem item = NetUtils.ReadInventoryItemFromPacket(p);
                            if (item != null)
                            {
                                market.AddItem(item, MapTargetMarket.Type.blackMarket, index);
                            }
                        }
                        market.newItemsAvailable = true;
                    }
                    if (dudesGenerated)
                    {
                        // Hireable crew entries are an index byte plus a serialized crew member.
                        // The new-crew flag is raised whenever this section is present, even with
                        // a count of zero.
                        byte dudesCount = p.ReadByte();
                        for (int i = 0; i < dudesCount; ++i)
                        {
                            byte index = p.ReadByte();
                            CrewMember crewMember = NetUtils.ReadCrewMemberFromPacket(p);
                            if (crewMember != null)
                            {
                                market.AddHireableCharacter(crewMember, index);
                            }
                        }
                        market.newDudesAvailable = true;
                    }
                    if (shipsGenerated)
                    {
                        // Ship entries are an index byte plus serialized ship data.
                        // SetShipsGenerated runs only after every ship has been added.
                        byte shipCount = p.ReadByte();
                        for (int i = 0; i < shipCount; ++i)
                        {
                            byte index = p.ReadByte();
                            ShipData shipData = NetUtils.ReadShipFromPacket(p);
                            if (shipData != null)
                            {
                                market.AddShip(shipData, index);
                            }
                        }
                        market.SetShipsGenerated();
                        market.newShipsAvailable = true;
                    }
                    // Called last, after all three optional lists, with the generation byte read
                    // at the start of the block.
                    market.SetItemsGenerated(toGenerate);
                }
            }

            // A market is shown through SetInspectedMarket. Any other target gets the galaxy map's
            // transportation distance set, is selected, and triggers the host-selected system
            // message.
            if (isMarket)
            {
                MapManager.instance.SetInspectedMarket((MarketStationTarget)mapTarget);
            }
            else
            {
                GalaxyMap.instance.transportationDistance = transportationDistance;
                // When no controller exists yet for the target, the target is stored in
                // toBeInspected instead of being selected.
                GalaxyMapItemController selector = GalaxyMap.instance.GetTargetController(mapTarget);
                if (selector != null)
                {
                    selector.SelectThis();
                }
                else
                {
                    GalaxyMap.instance.toBeInspected = mapTarget;
                }
                // The line renderer is activated only for enemy ships that already have a
                // controller.
                if (mapTarget.targetType == MapTargetType.enemyShip && selector != null)
                {
                    selector.ActivateLineRenderer();
                }
                MonoSingletonMultiScene<SystemMessageDisplay>.instance.ShowMessage(null, SystemMessageDisplay.Message.HostSelectedMapTarget, true);
            }
        }

        /// <summary>
        /// Builds the map the host is loading and switches to combat mode. The packet starts with
        /// the crew level, an optional ship and a revealed flag; when revealed is set, the scene
        /// loads at once and nothing else is read. Otherwise the full map target follows, then
        /// mini-map, elevators, doors, destroyables, loot containers, quest, completed unique
        /// events and reward chest, each read in that fixed order.
        /// </summary>
        static void LoadMapTarget(NetPacket p)
        {
            // Read shipData if the host sent it.
            byte newCrewLevel = p.ReadByte();
            // The crew level is applied before anything else, so it takes effect even on the
            // revealed-map early return.
            SettingsManager.instance.SetCrewLevel(newCrewLevel);
            bool sendShip = p.ReadBool();
            if (sendShip)
            {
                ShipData shipData = NetUtils.ReadShipFromPacket(p);
                if (shipData != null)
                {
                    GameManager.instance.SetCurrentShip(shipData);
                }
            }

            bool revealed = p.ReadBool();
            // A revealed map skips all map data. Only mapRevealed is set on the current map before
            // the combat scene loads.
            if (revealed)
            {
                MapManager.instance.map.mapRevealed = true;
                GameManager.instance.LoadScene(GameManager.Scene.combatMode, false);
                return;
            }

            // A null result from the reader aborts the load with an error, leaving the scene
            // unchanged.
            MapTarget mapTarget = NetUtils.ReadMapTargetFromPacket(p, null);
            if (mapTarget == null)
            {
                Debug.LogError("Received map target was invalid! Could not load map");
                return;
            }
            bool mapGenerated = p.ReadBool();
            if (mapGenerated)
            {
                mapTarget.SetMapGenerated();
            }
            // The current room is set before the mini-map is rebuilt. Rooms and doors use the same
            // layouts as in SelectMapTarget, but here the mini-map is always cleared and always
            // sent.
            short currentRoom = p.ReadShort();
            mapTarget.SetCurrentRoom(currentRoom);
            mapTarget.miniMapRooms.Clear();
            mapTarget.miniMapDoors.Clear();
            short miniMapRoomCount = p.ReadShort();
            for (int i = 0; i < miniMapRoomCount; i++)
            {
                short roomID = p.ReadShort();
                float roomX = p.ReadFloat();
                float roomY = p.ReadFloat();
                float roomWidth = p.ReadFloat();
                float roomHeight = p.ReadFloat();
                byte roomSyncFlags = p.ReadByte();
                MiniMapRoom room = mapTarget.AddRoomToMiniMap(roomID, new Rect(roomX, roomY, roomWidth, roomHeight), false);
                room.syncFlags = (MiniMapRoom.Flags)roomSyncFlags;
            }
            short miniMapDoorCount = p.ReadShort();
            for (int i = 0; i < miniMapDoorCount; i++)
            {
                float doorX = p.ReadFloat();
                float doorY = p.ReadFloat();
                byte doorSyncFlags = p.ReadByte();
                MiniMapDoor door = mapTarget.AddDoorToMiniMap(new Vector3(doorX, doorY, 0f), false);
                door.syncFlags = (MiniMapDoor.Flags)doorSyncFlags;
            }
            // Each elevator entry is a short room ID and a float, passed unchanged to AddElevator.
            short elevatorCount = p.ReadShort();
            for (int i = 0; i < elevatorCount; i++)
            {
                short roomID = p.ReadShort();
                float count = p.ReadFloat();
                mapTarget.AddElevator(roomID, count);
            }
            // Door entries are an int key and a flag byte. Destroyable entries below use a ushort
            // event ID in place of the key.
            short doorCount = p.ReadShort();
            for (int i = 0; i < doorCount; i++)
            {
                int key = p.ReadInt();
                byte syncFlags = p.ReadByte();
                mapTarget.AddDoor(key, syncFlags);
            }
            short destroyableCount = p.ReadShort();
            for (int i = 0; i < destroyableCount; i++)
            {
                ushort eventID = p.ReadUShort();
                byte syncFlags = p.ReadByte();
                mapTarget.AddDestroyable(eventID, syncFlags);
            }
            // Loot containers are present only when mapGenerated was true earlier in this packet.
            // Each container is a ushort ID, a flag byte and a bool.
            if (mapGenerated)
            {
                short lootContainerCount = p.ReadShort();
                for (int i = 0; i < lootContainerCount; i++)
                {
                    ushort containerID = p.ReadUShort();
                    byte syncFlags = p.ReadByte();
                    bool awaitingFirstItem = p.ReadBool();
                    mapTarget.lootContainers.Add(new MapLootContainer(containerID, syncFlags, awaitingFirstItem));
                }
            }

            // Quest layout: a name string, a unique ID int, a dialogue byte and a giver-type byte,
            // then collected item counts, named variables, misc collectible indices and
            // kill-target counts. Every value is read even when SetQuest returns null, so the
            // unique-event list that follows stays aligned.
            bool hasQuest = p.ReadBool();
            if (hasQuest)
            {
                string questName = p.ReadString();
                int uniqueID = p.ReadInt();
                byte dialogue = p.ReadByte();
                byte type = p.ReadByte();

                EventData eventData = MonoSingletonMultiScene<EventHandler>.instance.FindEvent(questName);
                MapTargetQuest quest = mapTarget.SetQuest(eventData, (QuestGiverType)type, false, true, uniqueID, dialogue);

                byte collectedItemsLength = p.ReadByte();
                // The array stays null when the length is zero, and that null is what
                // SetCollectedItemCounts receives.
                byte[] sourceArray = null;
                if (collectedItemsLength != 0)
                {
                    sourceArray = new byte[collectedItemsLength];
                }
                // A byte counter is enough here because the length is itself a byte. The counter
                // stops at most at 254 and never wraps.
                for (byte i = 0; i < collectedItemsLength; i++)
                {
                    sourceArray[i] = p.ReadByte();
                }
                if (quest != null)
                {
                    quest.SetCollectedItemCounts(sourceArray);
                }
                byte variableCount = p.ReadByte();
                for (byte i = 0; i < variableCount; i++)
                {
                    string variableName = p.ReadString();
                    int value = p.ReadInt();
                    if (quest != null)
                    {
                        // Variables already present on the quest keep their current value. A
                        // duplicate name from the packet is read and ignored.
                        if (!quest.variables.ContainsKey(variableName))
                        {
                            quest.variables.Add(variableName, value);
                        }
                    }
                }
                byte miscCollectiblesCount = p.ReadByte();
                for (byte i = 0; i < miscCollectiblesCount; i++)
                {
                    byte miscCollectibleIndex = p.ReadByte();
                    // Each entry is an index into RealCollectibles that marks that collectible as
                    // collected. Out-of-range indices are dropped after being read.
                    if (quest != null && IsValidIndex(quest.RealCollectibles, miscCollectibleIndex))
                    {
                        quest.RealCollectibles[miscCollectibleIndex].Collected = true;
                    }
                }
                // Kill-target counts carry no index: entry i applies to killTargets[i] and writes
                // its Item3. For example, three counts of 2, 0 and 5 set Item3 of the first three
                // kill targets to 2, 0 and 5.
                byte killTargetsCount = p.ReadByte();
                for (byte i = 0; i < killTargetsCount; i++)
                {
                    byte killTargetCount = p.ReadByte();
                    if (quest != null && IsValidIndex(quest.killTargets, i))
                    {
                        quest.killTargets[i].Item3 = killTargetCount;
                    }
                }
            }

            // The local list of completed unique events is cleared before the packet's list is
            // added, so it mirrors the host's list. Each entry is an int event ID and a ushort map
            // target ID. Entries with event ID 0 are read but not added.
            ushort uniqueEventsCount = p.ReadUShort();
            MonoSingletonMultiScene<GameManager>.instance.multiplayerUniqueEvents.Clear();
            for (int i = 0; i < uniqueEventsCount; i++)
            {
                int eventId = p.ReadInt();
                ushort mapTargetId = p.ReadUShort();

                if (eventId != 0)
                {
                    MonoSingletonMultiScene<GameManager>.instance.AddCompletedMultiplayerUniqueEvent(eventId, mapTargetId);
                }
            }

            // The reward chest is a ushort reward count, an int generation seed, and a byte cast
            // to QuestGiverType as its level. The reward type starts as unavailable.
            bool hasRewardChest = p.ReadBool();
            if (hasRewardChest)
            {
                ushort rewardCount = p.ReadUShort();
                int generationSeed = p.ReadInt();
                byte level = p.ReadByte();
                MapTarget.RewardChest chest = new MapTarget.RewardChest(QuestRewardType.unavailable, (QuestGiverType)level, rewardCount, false, generationSeed);
                mapTarget.SetRewardChest(chest);

                // Sync completed reward chests
                if (Singleton<MapManager>.instance.galaxy.mapTargetList.ContainsKey(mapTarget.ID))
                {
                    // The target already stored in the galaxy under the same ID is checked. If it
                    // has already spawned its chest, the new chest is marked used and copies the
                    // opened state and reward type from the old one.
                    MapTarget oldMapTarget = Singleton<MapManager>.instance.galaxy.mapTargetList[mapTarget.ID];
                    if (oldMapTarget != null && oldMapTarget.rewardChestSpawned)
                    {
                        chest.used = true;
                        chest.opened = oldMapTarget.rewardChest.opened;
                        chest.rewardType = oldMapTarget.rewardChest.rewardType;
                    }
                }
            }

            // Grab loot generated on the client and give it to the new map.
            MapTarget virtualMapTarget = MapManager.instance.virtualMap;
            // Loot is copied only when the virtual map has the same seed as the received target.
            // Each item keeps its position and spin, and its rotation becomes an angle around the
            // Y axis.
            if (virtualMapTarget != null && virtualMapTarget.seed == mapTarget.seed)
            {
                foreach (MapTargetLoot mapLoot in virtualMapTarget.loot)
                {
                    mapTarget.AddLoot(mapLoot.item, mapLoot.position, new Vector3(0f, mapLoot.rotation, 0f), mapLoot.spinning);
                }
            }
            
            // Main-ship maps are always marked revealed on arrival.
            if (mapTarget.mapType == MapType.mainShip)
            {
                mapTarget.mapRevealed = true;
            }
            // The map becomes current before the teleport cost is charged and before the combat
            // scene is loaded.
            MapManager.instance.SetCurrentMap(mapTarget);

            // The cost comes from LandingPartyInstantiator.GetTeleportCost and is removed from the
            // ship's matter on this side.
            GameManager.instance.ship.RemoveMatter(MonoSingletonMultiScene<LandingPartyInstantiator>.instance.GetTeleportCost());
            GameManager.instance.LoadScene(GameManager.Scene.combatMode, false);
        }

        /// <summary>
        /// Returns true only for a non-null collection with 0 &lt;= index &lt; Count. For a
        /// collection of three, indices 0, 1 and 2 pass and 3 fails.
        /// </summary>
        private static bool IsValidIndex<T>(ICollection<T> collection, int index)
        {
            return collection != null && index >= 0 && index < collection.Count;
        }

        /// <summary>
        /// Finishes startup on the active map. The explicit cast expects the map singleton to be a
        /// GameMap, and a null instance skips the call.
        /// </summary>
        static void StartGame(NetPacket p)
        {
            GameMap map = (GameMap)MonoSingleton<IMap>.instance;
            if (map != null)
            {
                map.FinishedStartup();
            }
        }

        /// <summary>
        /// Restores every listed player's tech tree. Each entry is a player ID byte followed by a
        /// bit field, and the bit field is read before the player lookup so that skipped entries do
        /// not shift the rest.
        /// </summary>
        static void TechnologyTreeList(NetPacket p)
        {
            byte length = p.ReadByte();
            for (int i = 0; i < length; i++)
            {
                byte playerId = p.ReadByte();
                BitField techTreeState = p.ReadBitField();
                NetPlayer player = NetworkManager.instance.peer.FindPlayerByID(playerId);
                if (player == null) continue;
                TechTree techTree = TechTree.GetPlayerTechTree(player);
                // A missing tree is created with 0 for the player, and the received states are
                // then restored into it.
                if (techTree == null) techTree = TechTree.Create(0, player);
                if (techTree == null) continue;
                if (techTreeState == null) continue;
                techTree.RestoreTechStates(techTreeState);
            }
        }

        /// <summary>
        /// Single-player form of TechnologyTreeList, with the same layout and fallbacks, returning
        /// where the list version continues.
        /// </summary>
        static void TechnologyTree(NetPacket p)
        {
            byte playerId = p.ReadByte();
            BitField techTreeState = p.ReadBitField();
            NetPlayer player = NetworkManager.instance.peer.FindPlayerByID(playerId);
            if (player == null) return;
            TechTree techTree = TechTree.GetPlayerTechTree(player);
            if (techTree == null) techTree = TechTree.Create(0, player);
            if (techTree == null) return;
            if (techTreeState == null) return;
            techTree.RestoreTechStates(techTreeState);
        }

        /// <summary>
        /// Acknowledges the host's switch to combat, autosaves, then puts the ship into combat
        /// mode. The acknowledgement is sent first.
        /// </summary>
        static void ReadyForCombat(NetPacket p)
        {
            ClientSend.GameState.ReadyForCombatAcknowledged();
            GameManager.instance.AutoSave();
            GameManager.instance.SetShipMode(GameManager.ShipMode.combat);
        }

        /// <summary>
        /// Applies the host's landing-party order. Each player entry is an ID byte and a member
        /// count, followed by pairs of crew ID and order bytes. Each player's team is sorted after
        /// its orders are written, and ordering is locked once every player has been processed.
        /// </summary>
        static void PerPlayerLandingPartyLists(NetPacket p)
        {
            byte playerCount = p.ReadByte();
            for (byte i = 0; i < playerCount; ++i)
            {
                byte playerID = p.ReadByte();
                byte memberCount = p.ReadByte();
                NetPlayer player = NetworkManager.instance.peer.FindPlayerByID(playerID);
                for (byte j = 0; j < memberCount; ++j)
                {
                    byte crewID = p.ReadByte();
                    byte order = p.ReadByte();
                    // Members are looked up among those LandingPartyInstantiator already holds. A
                    // missing member is logged and skipped, and the remaining pairs are still
                    // read.
                    CrewMember crewMember = MonoSingletonMultiScene<LandingPartyInstantiator>.instance.GetCrewMember(player, crewID);
                    if (crewMember != null)
                    {
                        crewMember.order = order;
                    }
                    else
                    {
                        Debug.LogError("ClientRecv.GameState.PerPlayerLandingPartyLists failed: crew member " + crewID + " for player " + player.name + " could not be found!");
                    }
                }
                MonoSingletonMultiScene<LandingPartyInstantiator>.instance.SortTeam(player);
            }
            MonoSingletonMultiScene<LandingPartyInstantiator>.instance.SetLandingPartyOrderingLocked(true);
        }

        static void GameDifficulty(NetPacket p)
        {
            byte newDifficulty = p.ReadByte();
            GameManager.instance.SetDifficulty((Difficulty)newDifficulty, false);
        }

        /// <summary>
        /// Stores the level on SettingsManager and passes it on to the quest screen when one is
        /// open.
        /// </summary>
        static void GameASSLevel(NetPacket p)
        {
            var newASSLevel = (ASSLevel)p.ReadByte();
            SettingsManager.instance.multiplayerASSLevel = newASSLevel;
            if (QuestScreen.instance != null)
            {
                QuestScreen.instance.ChangeASSLevel(newASSLevel);
            }
        }

        /// <summary>
        /// Forwarded to the end-credits scroller only while one exists.
        /// </summary>
        static void StartLoadingNewGamePlus(NetPacket p)
        {
            if (EndCreditsScroller.instance != null)
            {
                EndCreditsScroller.instance.OnHostStartLoadingNewGamePlus();
            }
        }

        /// <summary>
        /// The playthrough counters are set before New Game Plus starts.
        /// </summary>
        static void NewGamePlus(NetPacket p)
        {
            byte playthroughs = p.ReadByte();
            byte playthrough = p.ReadByte();

            GameManager.instance.SetCurrentMultiplayerPlaythrough(playthroughs, playthrough);
            GameManager.instance.StartNewGamePlus();
        }

        /// <summary>
        /// Carries out a purchase the host has reported. The buyer's local flag is passed through,
        /// so the same routine serves both this player's purchases and other players'.
        /// </summary>
        static void BuyMarketItem(NetPacket p)
        {
            byte playerID = p.ReadByte();
            byte index = p.ReadByte();
            bool blackMarket = p.ReadBool();

            NetPlayer player = NetworkManager.instance.peer.FindPlayerByID(playerID);
            if (player != null)
            {
                MarketScreen.BuyItem(index, blackMarket, player.local);
            }
        }

        /// <summary>
        /// Same pattern for hiring: the index selects a hireable character, and the buyer's local
        /// flag is passed through.
        /// </summary>
        static void HireCharacter(NetPacket p)
        {
            byte playerID = p.ReadByte();
            byte index = p.ReadByte();

            NetPlayer player = NetworkManager.instance.peer.FindPlayerByID(playerID);
            if (player != null)
            {
                CrewScreen.ActuallyHireCharacter(index, player.local);
            }
        }

        /// <summary>
        /// Resolves the ship by index in the currently inspected market. The method returns early
        /// when there is no map manager or inspected market, and buys only when both the player and
        /// the ship were found.
        /// </summary>
        static void BuyShip(NetPacket p)
        {
            byte playerID = p.ReadByte();
            byte index = p.ReadByte();

            NetPlayer player = NetworkManager.instance.peer.FindPlayerByID(playerID);
            ShipData shipData = null;

            if (MapManager.instance == null) return;
            var mapTarget = MapManager.instance.inspectedMarket;
            if (mapTarget == null) return;
            var market = mapTarget.GetMarket();
            if (market != null)
            {
                shipData = market.GetShip(index);
            }

            if (player != null && shipData != null)
            {
                ShipyardScreen.BuyShip(shipData, market, player.local);
            }
        }

        /// <summary>
        /// Replaces the inspected market's stock. Unlike SelectMapTarget, this method returns
        /// before reading anything when there is no inspected market or market object. The fields
        /// use the same layout as the market block there.
        /// </summary>
        static void RefreshMarketStock(NetPacket p)
        {
            if (MapManager.instance == null || MapManager.instance.inspectedMarket == null) return;
            var market = MapManager.instance.inspectedMarket.GetMarket();
            if (market == null) return;

            float marketTimer = p.ReadFloat();
            byte toGenerate = p.ReadByte();
            bool itemsGenerated = p.ReadBool();
            bool dudesGenerated = p.ReadBool();
            bool shipsGenerated = p.ReadBool();

            market.marketTimer = marketTimer;
            // The timer is set and the stock cleared before the lists are read. Each list is
            // present only when its flag is set, and SetItemsGenerated runs last with the
            // generation byte.
            market.RemoveItems();
            if (itemsGenerated)
            {
                byte marketItemCount = p.ReadByte();
                for (int i = 0; i < marketItemCount; ++i)
                {
                    byte index = p.ReadByte();
                    InventoryItem item = NetUtils.ReadInventoryItemFromPacket(p);
                    if (item != null)
                    {
                        market.AddItem(item, MapTargetMarket.Type.market, index);
                    }
                }
                byte blackMarketItemCount = p.ReadByte();
                for (int i = 0; i < blackMarketItemCount; ++i)
                {
                    byte index = p.ReadByte();
                    InventoryItem item = NetUtils.ReadInventoryItemFromPacket(p);
                    if (item != null)
                    {
                        market.AddItem(item, MapTargetMarket.Type.blackMarket, index);
                    }
                }
                market.newItemsAvailable = true;
            }
            if (dudesGenerated)
            {
                byte dudesCount = p.ReadByte();
                for (int i = 0; i < dudesCount; ++i)
                {
                    byte index = p.ReadByte();
                    CrewMember crewMember = NetUtils.ReadCrewMemberFromPacket(p);
                    if (crewMember != null)
                    {
                        market.AddHireableCharacter(crewMember, index);
                    }
                }
                market.newDudesAvailable = true;
            }
            if (shipsGenerated)
            {
                byte shipCount = p.ReadByte();
                for (int i = 0; i < shipCount; ++i)
                {
                    byte index = p.ReadByte();
                    ShipData shipData = NetUtils.ReadShipFromPacket(p);
                    if (shipData != null)
                    {
                        market.AddShip(shipData, index);
                    }
                }
                market.SetShipsGenerated();
                market.newShipsAvailable = true;
            }
            market.SetItemsGenerated(toGenerate);
        }

        /// <summary>
        /// Sets the ship's fuel to the host's absolute value rather than adding to it. The value is
        /// dropped when there is no game manager or ship.
        /// </summary>
        static void UpdateFuelAmount(NetPacket p)
        {
            float fuelAmount = p.ReadFloat();

            if (GameManager.instance != null && GameManager.instance.ship != null)
            {
                GameManager.instance.ship.SetFuel(fuelAmount);
            }
        }

        /// <summary>
        /// Adds members to the landing party. Each entry is an owner ID byte, a member ID byte and
        /// a serialized crew member. The ID and owner from the packet overwrite those of the
        /// deserialized member before it is added.
        /// </summary>
        static void LandingPartyList(NetPacket p)
        {
            byte crewCount = p.ReadByte();
            for (byte i = 0; i < crewCount; i++)
            {
                byte playerID = p.ReadByte();
                byte memberID = p.ReadByte();
                CrewMember crewMember = NetUtils.ReadCrewMemberFromPacket(p);
                NetPlayer player = NetworkManager.instance.peer.FindPlayerByID(playerID);
                if (crewMember != null && player != null)
                {
                    crewMember.id = memberID;
                    crewMember.owner = player;
                    if (MonoSingletonMultiScene<LandingPartyInstantiator>.instance != null)
                    {
                        MonoSingletonMultiScene<LandingPartyInstantiator>.instance.AddMember(crewMember, true);
                    }
                }
            }
        }

        static void LandingPartyMemberRequestAccepted(NetPacket p)
        {
            byte memberID = p.ReadByte();
        }

        /// <summary>
        /// For another player's member, the deserialized copy is added. For the local player's own
        /// member, that copy is replaced by the CrewManager crew member with the same ID; if none
        /// exists, an error is logged and nothing is added.
        /// </summary>
        static void AddLandingPartyMember(NetPacket p)
        {
            byte playerID = p.ReadByte();
            byte memberID = p.ReadByte();
            CrewMember crewMember = NetUtils.ReadCrewMemberFromPacket(p);
            NetPlayer player = NetworkManager.instance.peer.FindPlayerByID(playerID);
            crewMember.id = memberID;
            crewMember.owner = player;

            if (player.local)
            {
                crewMember = Singleton<CrewManager>.instance.crew.Find(c => c.id == memberID);
                if (crewMember == null)
                {
                    Debug.LogError("Client " + player.name + " went out of sync when adding their own crew member to the landing party!");
                    return;
                }
            }

            if (MonoSingletonMultiScene<LandingPartyInstantiator>.instance != null)
            {
                MonoSingletonMultiScene<LandingPartyInstantiator>.instance.AddMember(crewMember, true);
            }
        }

        /// <summary>
        /// Updates only other players' members. For the local player the packet is read, but the
        /// local landing party is left as it is.
        /// </summary>
        static void UpdateLandingPartyMember(NetPacket p)
        {
            byte playerID = p.ReadByte();
            byte memberID = p.ReadByte();
            CrewMember crewMember = NetUtils.ReadCrewMemberFromPacket(p);
            NetPlayer player = NetworkManager.instance.peer.FindPlayerByID(playerID);

            if (crewMember != null && player != null)
            {
                crewMember.id = memberID;
                crewMember.owner = player;
                if (!player.local)
                {
                    MonoSingletonMultiScene<LandingPartyInstantiator>.instance.UpdateCrewMember(crewMember);
                }
            }
        }

        /// <summary>
        /// Removes the member from the landing party. A failed removal is reported only when the
        /// member belongs to the local player.
        /// </summary>
        static void RemoveLandingPartyMember(NetPacket p)
        {
            byte playerID = p.ReadByte();
            byte memberID = p.ReadByte();
            NetPlayer player = NetworkManager.instance.peer.FindPlayerByID(playerID);

            bool result = MonoSingletonMultiScene<LandingPartyInstantiator>.instance.RemoveMember(player, memberID);
            if (player.local && !result)
            {
                Debug.LogError("Client " + player.name + " went out of sync when removing their own crew member from the landing party!");
                return;
            }
        }

        /// <summary>
        /// Shows a countdown popup with an Esc hint, worded differently in map view mode. On the
        /// host, confirming sends TeleportToShip and cancelling sends TeleportCancel for the host's
        /// own player. On a client there is no confirm callback, only a cancel that notifies the
        /// host.
        /// </summary>
        static void RequestTeleport(NetPacket p)
        {
            byte playerId = p.ReadByte();
            var translation = GameManager.instance.mapViewMode ? Language.GetTranslationByOriginal("Returning to ship screen in") : Language.GetTranslationByOriginal("Teleporting back to ship in");
            if (NetworkManager.instance.isHost)
            {
                NetPlayer localPlayer = NetworkManager.instance.peer.localPlayer;
                MonoSingleton<CombatPopupWindow>.instance.Display(translation, 5, true,
                    Language.GetTranslationByOriginal("Press [Esc] to cancel"), HostSend.GameState.TeleportToShip, () => HostSend.GameState.TeleportCancel(localPlayer));
            }
            else
            {
                MonoSingleton<CombatPopupWindow>.instance.Display(translation, 5, true,
                    Language.GetTranslationByOriginal("Press [Esc] to cancel"), null, ClientSend.GameState.TeleportCancel);
            }
        }

        /// <summary>
        /// Shows which player is not ready, in a short popup with no callbacks.
        /// </summary>
        static void TeleportCancel(NetPacket p)
        {
            byte playerID = p.ReadByte();
            NetPlayer player = NetworkManager.instance.peer.FindPlayerByID(playerID);
            MonoSingleton<CombatPopupWindow>.instance.Display(string.Format(Language.GetTranslationByOriginal("{0} is not ready!"), player.name), 2, false, null, null, null);
        }

        /// <summary>
        /// Returns the landing party to the ship. On the host, every player's loadedMap state is
        /// also set to false.
        /// </summary>
        static void TeleportToShip(NetPacket p)
        {
            MonoSingleton<LandingPartyHandler>.instance.ReturnToShip();
            if (NetworkManager.instance.isHost)
            {
                NetworkManager.instance.host.SetStateForAll(NetPlayer.State.loadedMap, false);
            }
        }

        static void TeleportFailure(NetPacket p)
        {
            if (MonoSingleton<TeleportFailureHandler>.instance != null)
            {
                MonoSingleton<TeleportFailureHandler>.instance.DisplayFailureWarning();
            }
        }

        /// <summary>
        /// After a failed teleport, destroys the item in the given slot of the named crew member.
        /// Unknown players or crew members are ignored.
        /// </summary>
        static void TeleportFailureItemLoss(NetPacket p)
        {
            byte playerID = p.ReadByte();
            byte crewID = p.ReadByte();
            InventoryItem.Type slot = (InventoryItem.Type)p.ReadByte();
            NetPlayer player = NetworkManager.instance.peer.FindPlayerByID(playerID);
            if (player != null)
            {
                CrewMember member = MonoSingletonMultiScene<LandingPartyInstantiator>.instance.GetCrewMember(player, crewID);
                if (member != null)
                {
                    MonoSingleton<TeleportFailureHandler>.instance.DestroyCrewMemberItem(member, slot);
                }
            }
        }

        /// <summary>
        /// The packet has no count. It holds one float per Faction value from none up to, but not
        /// including, numFactions, so both sides must share the same Faction enum.
        /// </summary>
        static void ReputationTable(NetPacket p)
        {
            for (Faction faction = Faction.none; faction < Faction.numFactions; faction++)
            {
                float reputation = p.ReadFloat();
                GameManager.instance.ship.SetReputation(faction, reputation, false);
            }
        }

        /// <summary>
        /// Single-faction update: a faction byte cast to Faction, followed by the reputation float.
        /// </summary>
        static void ReputationTableChanged(NetPacket p)
        {
            byte faction = p.ReadByte();
            float reputation = p.ReadFloat();
            GameManager.instance.ship.SetReputation((Faction)faction, reputation, false);
        }

        /// <summary>
        /// The option index arrives as a single byte, so only options 0 to 255 can be voted for.
        /// </summary>
        static void VoteDialogueOption(NetPacket p)
        {
            byte playerID = p.ReadByte();
            int dialogueIndex = p.ReadByte();
            NetPlayer player = NetworkManager.instance.peer.FindPlayerByID(playerID);
            if (player != null)
            {
                MonoSingleton<ConversationManager>.instance.VoteDialogueOption(player, dialogueIndex);
            }
        }

        /// <summary>
        /// Applies the option that the vote settled on.
        /// </summary>
        static void SelectDialogueOptionByVote(NetPacket p)
        {
            int dialogueIndex = p.ReadByte();
            MonoSingleton<ConversationManager>.instance.SelectDialogueOptionByVote(dialogueIndex);
        }

        static void VoteToProceed(NetPacket p)
        {
            byte playerID = p.ReadByte();
            NetPlayer player = NetworkManager.instance.peer.FindPlayerByID(playerID);
            if (player != null)
            {
                MonoSingleton<ConversationManager>.instance.VoteToProceed(player);
            }
        }

        /// <summary>
        /// Clears the player's choosingReward state.
        /// </summary>
        static void RewardsChosen(NetPacket p)
        {
            byte playerID = p.ReadByte();
            NetPlayer player = NetworkManager.instance.peer.FindPlayerByID(playerID);
            if (player != null)
            {
                player.SetState(NetPlayer.State.choosingReward, false);
            }
        }

        /// <summary>
        /// Marks the player as having chosen rewards, but only while the event reward window
        /// exists.
        /// </summary>
        static void EventRewardsChosen(NetPacket p)
        {
            byte playerID = p.ReadByte();
            NetPlayer player = NetworkManager.instance.peer.FindPlayerByID(playerID);

            if (player != null && EventRewardWindow.instance != null)
            {
                EventRewardWindow.instance.SetPlayerChosenRewards(player);
            }
        }

        static void ContinueConversation(NetPacket p)
        {
            if (MonoSingleton<ConversationManager>.instance != null)
            {
                MonoSingleton<ConversationManager>.instance.Proceed();
            }
        }

        static void DialogueModeChanged(NetPacket p)
        {
            MultiplayerDialogueMode newMode = (MultiplayerDialogueMode)p.ReadByte();
            if (MonoSingleton<ConversationManager>.instance != null)
            {
                MonoSingleton<ConversationManager>.instance.SetMultiplayerDialogueMode(newMode);
            }
        }

        static void DialogueVotingRightsRevoked(NetPacket p)
        {
            if (MonoSingleton<ConversationManager>.instance != null)
            {
                MonoSingleton<ConversationManager>.instance.SetLostVotingRights();
            }
        }

        /// <summary>
        /// Plays a synced line on an event object, using the room ID, the object's unique ID, the
        /// text key and the tip flag. If the room, the object or its TalkingObject component is
        /// missing, the line is dropped.
        /// </summary>
        static void ObjectSayLine(NetPacket p)
        {
            ushort roomId = p.ReadUShort();
            string objectUniqueID = p.ReadString();
            string key = p.ReadString();
            bool isTip = p.ReadBool();
            Room room = MonoSingleton<IMap>.instance.GetRoom(roomId);
            if (room != null)
            {
                GameObject eventObject = room.FindEventObjectByID(objectUniqueID);
                if (eventObject != null)
                {
                    TalkingObject talkingObject = eventObject.GetComponent<TalkingObject>();
                    if (talkingObject != null)
                    {
                        talkingObject.SayLineSynced(key, isTip);
                    }
                }
            }
        }

        /// <summary>
        /// Unless the quest screen panel is showing, this switches to the world map screen first.
        /// accepted is assigned before the signal is toggled.
        /// </summary>
        static void ToggleDistressSignal(NetPacket p)
        {
            bool active = p.ReadBool();
            bool accepted = p.ReadBool();

            if (MonoSingleton<MetaGameHandler>.instance.visibleScreen != MonoSingleton<MetaGameHandler>.instance.questScreenPanel)
            {
                MonoSingleton<MetaGameHandler>.instance.DisplayScreen(MetaGameScreen.Screen.worldMap, null);
            }
            MonoSingleton<DistressHandler>.instance.accepted = accepted;
            MonoSingleton<DistressHandler>.instance.SetDistressSignal(active);
        }

        /// <summary>
        /// hostHasIgnoredDistress is true only for the duration of the IgnoreDistressEvent call and
        /// is reset right after it. The ship event is then cleared.
        /// </summary>
        static void IgnoreDistressEvent(NetPacket p)
        {
            MonoSingleton<DistressHandler>.instance.hostHasIgnoredDistress = true;
            MonoSingleton<DistressHandler>.instance.IgnoreDistressEvent();
            MonoSingleton<DistressHandler>.instance.hostHasIgnoredDistress = false;
            GameManager.instance.SetShipEvent(null, null);
        }

        /// <summary>
        /// Reopens the distress window unless this client has closed it, then records the host's
        /// confirmation before running the team-select step.
        /// </summary>
        static void AcceptDistressEvent(NetPacket p)
        {
            if (!MonoSingleton<DistressHandler>.instance.clientHasClosedDistressWindow)
            {
                MonoSingleton<DistressHandler>.instance.SetDistressWindowVisible(true);
            }
            MonoSingleton<DistressHandler>.instance.hostHasConfirmedDistress = true;
            MonoSingleton<DistressHandler>.instance.OnTeamSelectButtonPressed();
        }

        /// <summary>
        /// All fields, including the ship data, are read before the event lookup. An unknown event
        /// ID logs an error and leaves the distress state unchanged.
        /// </summary>
        static void ResolveDistress(NetPacket p)
        {
            string shipEventID = p.ReadString();
            int cleanerIndex = p.ReadInt();
            byte resolvedByID = p.ReadByte();
            ShipData shipData = NetUtils.ReadShipFromPacket(p);
            ShipEvent shipEvent = MonoSingletonMultiScene<ShipEventHandler>.instance.GetEvent(shipEventID);

            if (shipEvent == null)
            {
                Debug.LogError("Ship event '" + shipEventID + "' could not be found, this will not end well!");
                return;
            }

            if (MonoSingleton<MetaGameHandler>.instance.visibleScreen != MonoSingleton<MetaGameHandler>.instance.questScreenPanel)
            {
                MonoSingleton<MetaGameHandler>.instance.DisplayScreen(MetaGameScreen.Screen.worldMap, null);
            }
            MonoSingleton<DistressHandler>.instance.SetDistressEvent(shipEvent, shipData, cleanerIndex, resolvedByID);
        }

        /// <summary>
        /// Turns the distress signal on and sets the event in one step. With dontResolve set, it
        /// also runs the same confirmation steps as AcceptDistressEvent, but without reopening the
        /// window.
        /// </summary>
        static void DistressInProgress(NetPacket p)
        {
            bool dontResolve = p.ReadBool();
            string shipEventID = p.ReadString();
            int cleanerIndex = p.ReadInt();
            byte resolvedByID = p.ReadByte();
            ShipData shipData = NetUtils.ReadShipFromPacket(p);

            ShipEvent shipEvent = MonoSingletonMultiScene<ShipEventHandler>.instance.GetEvent(shipEventID);

            if (shipEvent == null)
            {
                Debug.LogError("Ship event '" + shipEventID + "' could not be found, this will not end well!");
                return;
            }

            if (MonoSingleton<MetaGameHandler>.instance.visibleScreen != MonoSingleton<MetaGameHandler>.instance.questScreenPanel)
            {
                MonoSingleton<MetaGameHandler>.instance.DisplayScreen(MetaGameScreen.Screen.worldMap, null);
            }
            MonoSingleton<DistressHandler>.instance.SetDistressSignal(true);
            MonoSingleton<DistressHandler>.instance.SetDistressEvent(shipEvent, shipData, cleanerIndex, resolvedByID);
            if(dontResolve)
            {
                MonoSingleton<DistressHandler>.instance.hostHasConfirmedDistress = true;
                MonoSingleton<DistressHandler>.instance.OnTeamSelectButtonPressed();
            }
        }

        static void SetDistressType(NetPacket p)
        {
            byte distressType = p.ReadByte();
            MonoSingletonMultiScene<GameManager>.instance.SetDistressType((DistressType)distressType);
        }

        /// <summary>
        /// Sets the player's team colour and refreshes it on the quest screen when that screen
        /// exists.
        /// </summary>
        static void UpdateTeamColor(NetPacket p)
        {
            byte playerID = p.ReadByte();
            Color color = p.ReadColor();

            NetPlayer player = NetworkManager.instance.peer.FindPlayerByID(playerID);
            if (player != null)
            {
                player.SetTeamColor(color);
                if (QuestScreen.instance != null)
                {
                    QuestScreen.instance.UpdatePlayerColor(player);
                }
            }
        }

        /// <summary>
        /// Asks the local player to accept a trade from the requester. Accepting starts the trade
        /// only if the requester is still joined at that moment: a client asks the host, while the
        /// host starts the trade directly with itself as the other party. Rejecting ends the trade
        /// the same way, with the host recording playerCancelled.
        /// </summary>
        static void RequestTrade(NetPacket p)
        {
            byte fromID = p.ReadByte();

            NetPlayer requester = NetworkManager.instance.peer.FindPlayerByID(fromID);
            if (requester != null)
            {
                CautionBox.instance.Display(Language.GetTranslationByOriginal("TRADE REQUEST"),
                    string.Format(Language.GetTranslationByOriginal("{0} would like to trade with you."), requester.name),
                    delegate (bool _)
                    {
                        if (requester.joined)
                        {
                            if (NetworkManager.instance.isClient)
                            {
                                ClientSend.GameState.BeginTrade(requester);
                            }
                            else
                            {
                                TradeManager.instance.BeginTrade(requester, NetworkManager.instance.peer.localPlayer);
                            }
                        }
                    },
                    delegate
                    {
                        if (NetworkManager.instance.isClient)
                        {
                            ClientSend.GameState.EndTrade();
                        }
                        else
                        {
                            TradeManager.instance.EndTrade(NetworkManager.instance.peer.localPlayer, TradeResult.playerCancelled);
                        }
                    },
                    Language.GetTranslationByOriginal("ACCEPT"), Language.GetTranslationByOriginal("REJECT"), false);
            }
        }

        /// <summary>
        /// Opens the trade window with whichever of the two players is not the local one.
        /// </summary>
        static void BeginTrade(NetPacket p)
        {
            byte from = p.ReadByte();
            byte to = p.ReadByte();

            NetPlayer fromPlayer = NetworkManager.instance.peer.FindPlayerByID(from);
            NetPlayer toPlayer = NetworkManager.instance.peer.FindPlayerByID(to);

            if (fromPlayer != null && toPlayer != null)
            {
                TradeWindow.instance.BeginTrade(fromPlayer.local ? toPlayer : fromPlayer);
            }
        }

        /// <summary>
        /// Each listed failure result becomes a chat message with the same bracketed prefix, and
        /// any other result adds no message. The trade window is hidden in every case.
        /// </summary>
        static void EndTrade(NetPacket p)
        {
            TradeResult result = (TradeResult)p.ReadByte();
            string message = null;

            switch (result)
            {
                case TradeResult.alreadyTrading: message = "[ff0000]" + Language.GetTranslationByOriginal("You are already trading"); break;
                case TradeResult.targetAlreadyTrading: message = "[ff0000]" + Language.GetTranslationByOriginal("Trade request target is already trading"); break;
                case TradeResult.playerCancelled: message = "[ff0000]" + Language.GetTranslationByOriginal("Trade was cancelled"); break;
                case TradeResult.playerDisconnected: message = "[ff0000]" + Language.GetTranslationByOriginal("Trade was cancelled because the other player disconnected"); break;
                case TradeResult.shipBuilder: message = "[ff0000]" + Language.GetTranslationByOriginal("Trade was cancelled because the other player is in ship builder mode"); break;
                case TradeResult.inventoryFull: message = "[ff0000]" + Language.GetTranslationByOriginal("Trade was cancelled because one of the players does not have enough inventory space to complete the trade!"); break;
            }
            if (message != null)
            {
                MonoSingletonMultiScene<ChatWindow>.instance.AddChatMessage(null, message);
            }

            if (TradeWindow.instance != null)
            {
                TradeWindow.instance.Hide();
            }
        }

        /// <summary>
        /// Credits, matter and fuel below are the remote player's current offer, set as absolute
        /// values rather than changes.
        /// </summary>
        static void ModifyTradeCredits(NetPacket p)
        {
            int amount = p.ReadInt();

            TradeWindow.instance.SetRemotePlayerCredits(amount);
        }

        static void ModifyTradeMatter(NetPacket p)
        {
            int amount = p.ReadInt();

            TradeWindow.instance.SetRemotePlayerMatter(amount);
        }

        static void ModifyTradeFuel(NetPacket p)
        {
            int amount = p.ReadInt();

            TradeWindow.instance.SetRemotePlayerFuel(amount);
        }

        /// <summary>
        /// Here the item comes before its slot index, the reverse of the order used in the market
        /// lists.
        /// </summary>
        static void AddTradeItem(NetPacket p)
        {
            InventoryItem item = NetUtils.ReadInventoryItemFromPacket(p);
            byte index = p.ReadByte();

            TradeWindow.instance.AddRemotePlayerItem(item, index);
        }

        static void MoveTradeItem(NetPacket p)
        {
            byte fromSlot = p.ReadByte();
            byte toSlot = p.ReadByte();

            TradeWindow.instance.MoveRemotePlayerItem(fromSlot, toSlot);
        }

        static void RemoveTradeItem(NetPacket p)
        {
            byte index = p.ReadByte();

            TradeWindow.instance.RemoveRemotePlayerItem(index);
        }

        static void ReadyForTrade(NetPacket p)
        {
            bool ready = p.ReadBool();

            TradeWindow.instance.RemotePlayerReadyForTrade(ready);
        }

        /// <summary>
        /// Reads three ints for credits, matter and fuel, then an item count byte and that many
        /// items. A null returned for an item stays null in the array passed to CompleteTrade.
        /// </summary>
        static void CompleteTrade(NetPacket p)
        {
            int credits = p.ReadInt();
            int matter = p.ReadInt();
            int fuel = p.ReadInt();

            byte itemsLength = p.ReadByte();
            InventoryItem[] items = new InventoryItem[itemsLength];

            for (int i = 0; i < itemsLength; i++)
            {
                items[i] = NetUtils.ReadInventoryItemFromPacket(p);
            }

            TradeWindow.instance.CompleteTrade(items, credits, matter, fuel);
        }

        /// <summary>
        /// Replies whether ship storage can take the net incoming items: their item count minus
        /// ours must not exceed the empty space. For example, receiving 5 and giving 2 needs 3
        /// slots, so 2 empty slots answers false and 3 answers true.
        /// </summary>
        static void CanAcceptTrade(NetPacket p)
        {
            if (TradeWindow.instance == null) return;

            if (TradeWindow.instance.TheirTradeItemsCount - TradeWindow.instance.MyTradeItemsCount
                > InventoryManager.instance.EmptyShipStorageSpace)
            {
                ClientSend.GameState.HaveEnoughInventorySpace(false);
            }
            else
            {
                ClientSend.GameState.HaveEnoughInventorySpace(true);
            }
        }

        /// <summary>
        /// Shows the end credits only while a game manager exists.
        /// </summary>
        static void StartCredits(NetPacket p)
        {
            if (GameManager.instance != null)
            {
                GameManager.instance.DisplayEndCredits();
            }
        }

        /// <summary>
        /// Finds the hotspot by index in the given room and plays its scan effect. A missing room,
        /// hotspot collection or hotspot drops the message.
        /// </summary>
        static void HotspotScanned(NetPacket p)
        {
            ushort roomId = p.ReadUShort();
            byte hotspotIndex = p.ReadByte();

            Room room = MonoSingleton<IMap>.instance.GetRoom(roomId);
            if (room != null && room.hotspots != null)
            {
                ScannerHotspot hotspot = room.hotspots.GetHotspot(hotspotIndex);
                if (hotspot != null)
                {
                    ScannerEffect.OnhotspotScanned(hotspot);
                }
            }
        }
    }
}
