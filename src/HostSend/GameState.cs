/*
 * Builds and sends the host's game-state messages to connected players: meta-game progress, map
 * targets, markets, landing parties, dialogue votes, distress events and player-to-player trades.
 * Each method creates one reliable packet in the gameState group (two in the paired trade
 * methods), writes fields in a fixed order and hands it to the host with a recipient choice. The
 * recipient is one player, every player except the local one, or all players filtered by a
 * predicate. Nothing is stored in the class; values are read from singletons such as GameManager,
 * ProgressManager, LandingPartyInstantiator and MarketStation targets at call time. The write
 * order is the wire format, so any reordering must be matched on the reading side.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HostSend
{
    /// <summary>
    /// Static and stateless, so methods can be called in any order; each packet reflects whatever
    /// the singletons hold when its method runs.
    /// </summary>
    public static class GameState
    {
        /// <summary>
        /// Sends the full meta-game snapshot. A null player broadcasts it to everyone except the
        /// local player; otherwise only that player receives it.
        /// </summary>
        public static void GameStateData(NetPlayer player)
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.gameStateData, NetPacket.Reliability.reliable);
            // Fields go out as: boss flag, the two gem values, story flags, encounter data, then
            // playthrough values. The reader must consume them in exactly this sequence.
            netPacket.Write(GameManager.instance.finalBossActive);
            netPacket.Write(GameManager.instance.gems.gems);
            netPacket.Write(GameManager.instance.gems.collectecGems);
            // A literal byte is written ahead of the story flags. It is not computed from the loop
            // bounds, so it stays the same if the StoryLineEvent range changes; the receiver reads
            // it at this position.
            netPacket.Write((byte) 8);
            // Walks from strangerEncounter up to, but not including, numEvents and writes one flag
            // value per event. The loop itself writes no count, so sender and reader must agree on
            // the enum range.
            for (StoryLineEvent storyLineEvent = StoryLineEvent.strangerEncounter; storyLineEvent < StoryLineEvent.numEvents; storyLineEvent++)
            {
                netPacket.Write(ProgressManager.instance.GetEventFlags(storyLineEvent));
            }
            // A second literal byte, written the same way, precedes the encounter section.
            netPacket.Write((byte) 9);
            // Each group adds two values, the encountered flag and then the planet. For example,
            // three groups give six writes in the order flag, planet, flag, planet, flag, planet.
            for (EnemyEncounterGroup enemyEncounterGroup = EnemyEncounterGroup.forestNative; enemyEncounterGroup < EnemyEncounterGroup.numGroups; enemyEncounterGroup++)
            {
                netPacket.Write(FirstEncounterHandler.instance.HasBeenEncountered(enemyEncounterGroup, false));
                netPacket.Write(FirstEncounterHandler.instance.GetEncounterPlanet(enemyEncounterGroup, false));
            }
            // The same two playthrough fields close the NewGamePlus packet, in the same order.
            netPacket.Write(GameManager.instance.playthrough);
            netPacket.Write(GameManager.instance.playthroughStartLevel);
            
            // A null player is the broadcast case; any other value targets that one connection.
            if (player == null)
            {
                NetworkManager.instance.host.SendPacketToAllExceptLocal(netPacket);
            }
            else
            {
                NetworkManager.instance.host.SendPacket(player, netPacket);
            }
        }

        /// <summary>
        /// Reads player.id, so player must be non-null. The id comes first so receivers can attach
        /// the readiness flag to the right player.
        /// </summary>
        public static void ReadyToBeTeleported(NetPlayer player, bool actuallyReady)
        {
            NetPacket customPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.readyToBeTeleported, NetPacket.Reliability.reliable);
            customPacket.Write(player.id);
            customPacket.Write(actuallyReady);
            NetworkManager.instance.host.SendPacketToAllExceptLocal(customPacket);
        }

        /// <summary>
        /// Carries no payload; the packet type alone is the request.
        /// </summary>
        public static void RequestTeamList()
        {
            NetPacket customPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.requestTeamList, NetPacket.Reliability.reliable);
            NetworkManager.instance.host.SendPacketToAllExceptLocal(customPacket);
        }

        /// <summary>
        /// Nested layout: player count, then for each player its id, crew count and every crew
        /// member as written by NetUtils.
        /// </summary>
        public static void TeamList()
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.teamList, NetPacket.Reliability.reliable);
            
            // The count is narrowed to a byte, so this layout holds at most 255 players for the
            // count to agree with the entries that follow.
            netPacket.Write((byte) NetworkManager.instance.host.playerList.Count);
            foreach (NetPlayer player in NetworkManager.instance.host.playerList)
            {
                netPacket.Write(player.id);
                // Per-player crew count, also a byte, written before that player's crew records.
                netPacket.Write((byte) player.crew.Count);
                
                foreach (CrewMember crewMember in player.crew)
                {
                    NetUtils.WriteCrewMemberToPacket(netPacket, crewMember);
                }
            }
            
            NetworkManager.instance.host.SendPacketToAllExceptLocal(netPacket);
        }

        /// <summary>
        /// The layout branches on isMarketStation, previouslyVisited and the target type. A reader
        /// must take the same branches, using the flags that appear earlier in the packet.
        /// </summary>
        public static void SelectMapTarget(NetPlayer playerToSend, MapTarget target, bool isMarketStation = false)
        {
            NetPacket p = NetPacket.Create(PacketGroup.gameState, GameStatePacket.selectMapTarget, NetPacket.Reliability.reliable);

            // The target ID is narrowed to a ushort.
            p.Write((ushort) target.ID);
            // The station flag is written before any branch so the receiver knows which layout
            // follows.
            p.Write(isMarketStation);

            // Only non-station targets carry transport distance and minimap data. A station target
            // goes straight from this flag to the planet check and market block.
            if (!isMarketStation)
            {
                p.Write(GalaxyMap.instance.GetTransportDistance());

                p.Write(target.previouslyVisited);
                // Minimap geometry follows only when the visited flag is true; an unvisited target
                // writes nothing more in this block.
                if (target.previouslyVisited)
                {
                    // Room count as a short, then for each room: ID as a short, x, y, width,
                    // height, and sync flags narrowed to a byte.
                    p.Write((short) target.miniMapRooms.Count);
                    foreach (MiniMapRoom room in target.miniMapRooms)
                    {
                        p.Write((short) room.ID);
                        p.Write(room.dimensions.x);
                        p.Write(room.dimensions.y);
                        p.Write(room.dimensions.width);
                        p.Write(room.dimensions.height);
                        p.Write((byte) room.syncFlags);
                    }

                    // Door count as a short, then for each door: x, y and sync flags as a byte.
                    p.Write((short) target.miniMapDoors.Count);
                    foreach (MiniMapDoor door in target.miniMapDoors)
                    {
                        p.Write(door.pos.x);
                        p.Write(door.pos.y);
                        p.Write((byte) door.syncFlags);
                    }
                }
            }

            // Runs whatever isMarketStation is. The explicit cast requires that a planet-typed
            // target is a PlanetTarget, otherwise the runtime throws InvalidCastException.
            if (target.targetType == MapTargetType.planet)
            {
                PlanetTarget planet = (PlanetTarget) target;
                p.Write(planet.maximumPopulation);
                p.Write(planet.tradeAmount);
                p.Write(planet.militaryProg);
                p.Write(planet.military);
                p.Write(planet.timeClaimed);
                p.Write(planet.completion);
            }

            // When isMarketStation is true the target must be a MarketStationTarget, or the cast
            // throws InvalidCastException.
            if (isMarketStation)
            {
                MarketStationTarget station = (MarketStationTarget) target;
                MapTargetMarket market = station.market;
                
                /* Only send market info if it's generated */
                if (market != null && market.generated)
                {
                    // A leading true tells the receiver that a market block follows. The else
                    // branch writes false and nothing else, which covers a missing market and one
                    // that is not yet generated.
                    p.Write(true);
                    p.Write(station.shipMarket);
                    
                    // Header of five fields. RefreshMarketStock writes the same sequence, so both
                    // senders produce an identical market body.
                    p.Write(market.marketTimer);
                    p.Write((byte) market.numItems);
                    p.Write(market.generated);
                    p.Write(market.crewMembersGenerated);
                    p.Write(market.shipListGenerated);

                    if (market.generated)
                    {
                        // Regular stock: a byte count, then for each item its marketIndex followed
                        // by the item record. The black-market list below uses the same shape.
                        List<InventoryItem> marketItems = market.GetItemList(MapTargetMarket.Type.market);
                        p.Write((byte) marketItems.Count);
                        foreach (InventoryItem item in marketItems)
                        {
                            p.Write(item.marketIndex);
                            NetUtils.WriteInventoryItemToPacket(p, item);
                        }

                        List<InventoryItem> blackMarketItems = market.GetItemList(MapTargetMarket.Type.blackMarket);
                        p.Write((byte) blackMarketItems.Count);
                        foreach (InventoryItem item in blackMarketItems)
                        {
                            p.Write(item.marketIndex);
                            NetUtils.WriteInventoryItemToPacket(p, item);
                        }
                    }

                    // The hireable crew section is present only when its generated flag, written
                    // above, is true. The receiver can test that flag to know whether to read it.
                    if (market.crewMembersGenerated)
                    {
                        p.Write((byte) market.hireableCharacters.Count);

                        foreach (CrewMember member in market.hireableCharacters)
                        {
                            p.Write(member.marketIndex);
                            NetUtils.WriteCrewMemberToPacket(p, member);
                        }
                    }

                    // The ship list is gated the same way by shipListGenerated: a byte count, then
                    // marketIndex plus ship record for each ship.
                    if (market.shipListGenerated)
                    {
                        p.Write((byte) market.ships.Count);
                        foreach (ShipData ship in market.ships)
                        {
                            p.Write(ship.marketIndex);
                            NetUtils.WriteShipToPacket(p, ship);
                        }
                    }
                }
                else
                {
                    p.Write(false);
                }
            }

            // A given player gets the packet directly. Otherwise the predicate accepts only
            // non-local players that have reached loadedMetaGame.
            if (playerToSend != null)
            {
                NetworkManager.instance.host.SendPacket(playerToSend, p);
            }
            else
            {
                NetworkManager.instance.host.SendPacketToAll(p,
                    (NetPlayer plr) => !plr.local && plr.HasReachedState(NetPlayer.State.loadedMetaGame));
            }
        }

        /// <summary>
        /// Starts with the crew level and an optional ship. An active ship event ends the packet
        /// early; the map-target body is written only when no ship event is active.
        /// </summary>
        public static void LoadMapTarget(MapTarget target, int crewLevel, ShipData ship)
        {
            NetPacket p = NetPacket.Create(PacketGroup.gameState, GameStatePacket.loadMapTarget, NetPacket.Reliability.reliable);
            // Narrowed to a byte, so crew levels above 255 wrap.
            p.Write((byte) crewLevel);
            // During a ship event, the current ship replaces whatever ship argument was passed.
            if (GameManager.instance.shipEvent != null)
                ship = GameManager.instance.currentShip;
            // A presence flag before the ship record lets the receiver tell a null ship from an
            // absent one.
            if (ship != null)
            {
                p.Write(true);
                NetUtils.WriteShipToPacket(p, ship);
            }
            else
            {
                p.Write(false);
            }
            // A true here marks the short ship-event form. The packet is sent with only crew
            // level, ship and this flag, and the method returns.
            if (GameManager.instance.shipEvent != null)
            {
                p.Write(true);
                NetworkManager.instance.host.SendPacketToAllExceptLocal(p);
                return;
            }
            
            // A false marks the full form; everything below belongs to it.
            p.Write(false);
            
            // The mapGenerated flag follows the target record, and it gates the loot-container
            // section further down.
            NetUtils.WriteMapTargetToPacket(p, target);
            p.Write(target.mapGenerated);

            // previousRoom is narrowed to a short.
            p.Write((short) target.previousRoom);

            // Same room record as SelectMapTarget: ID, x, y, width, height and sync-flags byte,
            // preceded by a short count.
            p.Write((short) target.miniMapRooms.Count);
            foreach (MiniMapRoom room in target.miniMapRooms)
            {
                p.Write((short) room.ID);
                p.Write(room.dimensions.x);
                p.Write(room.dimensions.y);
                p.Write(room.dimensions.width);
                p.Write(room.dimensions.height);
                p.Write((byte) room.syncFlags);
            }
            
            p.Write((short) target.miniMapDoors.Count);
            foreach (MiniMapDoor door in target.miniMapDoors)
            {
                p.Write(door.pos.x);
                p.Write(door.pos.y);
                p.Write((byte) door.syncFlags);
            }
            
            // Elevators: a short count, then each elevator's room as a short and its platform
            // height.
            p.Write((short) target.elevators.Count);
            foreach (MapTargetElevator elevator in target.elevators)
            {
                p.Write((short) elevator.room);
                p.Write(elevator.platformHeight);
            }
            
            // Door states: a short count, then each entry's door and flags.
            p.Write((short) target.doors.Count);
            foreach (MapTargetDoor door in target.doors)
            {
                p.Write(door.door);
                p.Write(door.flags);
            }
            
            // Destroyables: a short count, then room and id for each.
            p.Write((short) target.destroyables.Count);
            foreach (MapTargetDestroyableObject destroyable in target.destroyables)
            {
                p.Write(destroyable.room);
                p.Write(destroyable.id);
            }

            // Loot containers appear only when mapGenerated is true, matching the flag written
            // earlier; each gives room, id and opened state.
            if (target.mapGenerated)
            {
                p.Write((short) target.lootContainers.Count);
                foreach (MapLootContainer container in target.lootContainers)
                {
                    p.Write(container.room);
                    p.Write(container.id);
                    p.Write(container.opened);
                }
            }

            // The quest block is sent only for an existing, unfinished quest. A completed quest or
            // no quest writes a single false.
            bool sendQuest = target.quest != null && !target.quest.completed;
            p.Write(sendQuest);
            if (sendQuest)
            {
                p.Write(target.quest.data.name);
                p.Write(target.quest.questSeed);
                p.Write((byte) target.quest.questLevel);
                p.Write((byte) target.quest.questGiver);
                // A null or empty array both yield 0, so the loop below writes nothing and never
                // touches a null array.
                byte collectedItemCount = (target.quest.collectedItems != null && target.quest.collectedItems.Length > 0) ? (byte) target.quest.collectedItems.Length : (byte) 0;
                p.Write(collectedItemCount);
                // The byte index runs up to the byte count computed just above, so it always stays
                // within that count.
                for (byte i = 0; i < collectedItemCount; i++)
                {
                    p.Write(target.quest.collectedItems[i]);
                }
                // Quest variables: a byte count, then each pair as a string key and an int value.
                p.Write((byte) target.quest.variables.Count);
                foreach (KeyValuePair<string, int> variable in target.quest.variables)
                {
                    p.Write(variable.Key);
                    p.Write(variable.Value);
                }
                // The count and the loop use the same Collected test, so they always agree. For
                // example, with five collectibles of which those at index 1 and 3 are collected,
                // this writes 2, then 1, then 3.
                p.Write((byte) target.quest.RealCollectibles.FindAll((MapTargetQuest.MapTargetCollectible x) => x.Collected).Count);
                foreach (MapTargetQuest.MapTargetCollectible collectible in target.quest.RealCollectibles)
                {
                    if (collectible.Collected)
                    {
                        p.Write((byte) collectible.index);
                    }
                }
                // A null killTargets list gives 0. Otherwise one byte is written per entry, taken
                // from the third tuple element.
                byte killedTargetsCount = (target.quest.killTargets != null) ? (byte) target.quest.killTargets.Count : (byte) 0;
                p.Write(killedTargetsCount);
                for (byte t = 0; t < killedTargetsCount; t++)
                {
                    p.Write((byte) target.quest.killTargets[t].Item3);
                }
            }

            // Unique events come from GameManager, not from the target: a ushort count, then an
            // int key and a ushort value for each.
            p.Write((ushort) GameManager.instance.uniqueEvents.Count);
            foreach (KeyValuePair<int, ushort> uniqueEvent in GameManager.instance.uniqueEvents)
            {
                p.Write(uniqueEvent.Key);
                p.Write(uniqueEvent.Value);
            }

            // The chest's room, seed and quest giver follow only when the spawned flag is true.
            bool rewardChestSpawned = target.rewardChestSpawned;
            p.Write(rewardChestSpawned);

            if (rewardChestSpawned)
            {
                var rewardChest = target.rewardChest;
                p.Write(rewardChest.room);
                p.Write(rewardChest.seed);
                p.Write((byte) rewardChest.questGiver);
            }

            // The full form goes to everyone except the local player, like the short form.
            NetworkManager.instance.host.SendPacketToAllExceptLocal(p);
        }

        /// <summary>
        /// Sent with no filter, unlike the meta-game broadcasts that check loadedMetaGame.
        /// </summary>
        public static void StartGame()
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.startGame,
                NetPacket.Reliability.reliable);

            NetworkManager.instance.host.SendPacketToAll(netPacket);
        }

        /// <summary>
        /// Sends the requesting player every other joined player's tech tree. The list is drawn
        /// from peer.playerList, not host.playerList.
        /// </summary>
        public static void TechnologyTreeList(NetPlayer player)
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.technologyTreeList, NetPacket.Reliability.reliable);
            
            // The filter already drops players without a tree, so the count written next matches
            // the entries the loop writes.
            List<NetPlayer> players = NetworkManager.instance.peer.playerList
                .FindAll((NetPlayer plr) => plr.joined && plr != player && TechTree.GetPlayerTechTree(plr) != null);
            netPacket.Write((byte) players.Count);
            foreach (NetPlayer playerAhead in players)
            {
                TechTree techTree = TechTree.GetPlayerTechTree(playerAhead);
                if (techTree == null)
                {
                    Debug.LogError("Tech tree for player " + playerAhead.name + " does not exist!");
                    continue;
                }
                netPacket.Write(playerAhead.id);
                // Each entry is the owner's id followed by the whole techStates value.
                netPacket.Write(techTree.techStates);
            }
            
            NetworkManager.instance.host.SendPacket(player, netPacket);
        }

        /// <summary>
        /// Broadcasts one player's tree to every joined, non-local player except its owner. If the
        /// owner has no tree, it logs an error and sends nothing.
        /// </summary>
        public static void TechnologyTree(NetPlayer techTreeOwner)
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.technologyTree, NetPacket.Reliability.reliable);
            
            TechTree techTree = TechTree.GetPlayerTechTree(techTreeOwner);
            if (techTree == null)
            {
                Debug.LogError("Tech tree for player " + techTreeOwner.name + " does not exist!");
                return;
            }
            
            netPacket.Write(techTreeOwner.id);
            netPacket.Write(techTree.techStates);
            
            NetworkManager.instance.host.SendPacketToAll(netPacket, (NetPlayer plr) => !plr.local && plr.joined && plr != techTreeOwner);
        }

        /// <summary>
        /// Carries no payload; the packet type alone signals readiness.
        /// </summary>
        public static void ReadyForCombat()
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.readyForCombat, NetPacket.Reliability.reliable);

            NetworkManager.instance.host.SendPacketToAllExceptLocal(netPacket);
        }

        /// <summary>
        /// For every player, sorts the team and writes the id and order of each landing-party
        /// member, then locks ordering before sending.
        /// </summary>
        public static void PerPlayerLandingPartyLists()
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.perPlayerLandingPartyLists, NetPacket.Reliability.reliable);

            netPacket.Write((byte) NetworkManager.instance.host.playerList.Count);
            foreach (NetPlayer player in NetworkManager.instance.host.playerList)
            {
                netPacket.Write(player.id);

                // SortTeam runs before the list is read, so the order values written come from the
                // sorted team.
                LandingPartyInstantiator.instance.SortTeam(player);
                List<CrewMember> team = LandingPartyInstantiator.instance.GetLandingPartyList(player);

                netPacket.Write((byte) team.Count);
                foreach (CrewMember crewMember in team)
                {
                    // Each member entry is id then order, preceded by a byte count per player.
                    netPacket.Write(crewMember.id);
                    netPacket.Write(crewMember.order);
                }
            }
            
            // The lock is set after every player's list has been sorted and written, and before
            // the packet leaves.
            LandingPartyInstantiator.instance.SetLandingPartyOrderingLocked(true);

            NetworkManager.instance.host.SendPacketToAllExceptLocal(netPacket);
        }

        /// <summary>
        /// Only the given player receives it; the difficulty is narrowed to a byte.
        /// </summary>
        public static void GameDifficulty(NetPlayer player)
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.gameDifficulty, NetPacket.Reliability.reliable);

            netPacket.Write((byte) GameManager.instance.difficulty);

            NetworkManager.instance.host.SendPacket(player, netPacket);
        }

        /// <summary>
        /// A null player broadcasts to every player except the local one; otherwise only that
        /// player receives it.
        /// </summary>
        public static void GameASSLevel(NetPlayer player)
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.gameASSLevel, NetPacket.Reliability.reliable);

            netPacket.Write((byte) SettingsManager.instance.ASSLevel);

            if (player != null)
            {
                NetworkManager.instance.host.SendPacket(player, netPacket);
            }
            else
            {
                NetworkManager.instance.host.SendPacketToAllExceptLocal(netPacket);
            }
        }

        /// <summary>
        /// Carries no payload; it goes to non-local players that have reached loadedMetaGame.
        /// </summary>
        public static void StartLoadingNewGamePlus()
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.startLoadingNewGamePlus, NetPacket.Reliability.reliable);
            
            NetworkManager.instance.host.SendPacketToAll(netPacket, (NetPlayer plr) => !plr.local && plr.HasReachedState(NetPlayer.State.loadedMetaGame));
        }

        /// <summary>
        /// Carries the same playthrough fields, in the same order, as the end of GameStateData.
        /// </summary>
        public static void NewGamePlus()
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.newGamePlus, NetPacket.Reliability.reliable);

            netPacket.Write(GameManager.instance.playthrough);
            netPacket.Write(GameManager.instance.playthroughStartLevel);

            NetworkManager.instance.host.SendPacketToAll(netPacket, (NetPlayer plr) => !plr.local && plr.HasReachedState(NetPlayer.State.loadedMetaGame));
        }

        /// <summary>
        /// The predicate does not exclude the local player, so the host's own player also receives
        /// this once it has reached loadedMetaGame. Buyer id, index and market flag identify the
        /// purchase.
        /// </summary>
        public static void BuyMarketItem(NetPlayer player, byte marketIndex, bool blackMarket)
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.buyMarketItem, NetPacket.Reliability.reliable);

            netPacket.Write(player.id);
            netPacket.Write(marketIndex);
            netPacket.Write(blackMarket);

            NetworkManager.instance.host.SendPacketToAll(netPacket, (NetPlayer plr) => plr.HasReachedState(NetPlayer.State.loadedMetaGame));
        }

        /// <summary>
        /// Same recipient rule as BuyMarketItem; the packet carries the hiring player and the crew
        /// member's marketIndex.
        /// </summary>
        public static void HireCharacter(NetPlayer player, byte marketIndex)
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.hireCharacter, NetPacket.Reliability.reliable);

            netPacket.Write(player.id);
            netPacket.Write(marketIndex);

            NetworkManager.instance.host.SendPacketToAll(netPacket, (NetPlayer plr) => plr.HasReachedState(NetPlayer.State.loadedMetaGame));
        }

        /// <summary>
        /// Same recipient rule and layout as HireCharacter, but for a ship's marketIndex.
        /// </summary>
        public static void BuyShip(NetPlayer player, byte marketIndex)
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.buyShip, NetPacket.Reliability.reliable);

            netPacket.Write(player.id);
            netPacket.Write(marketIndex);

            NetworkManager.instance.host.SendPacketToAll(netPacket, (NetPlayer plr) => plr.HasReachedState(NetPlayer.State.loadedMetaGame));
        }

        /// <summary>
        /// Resends a target's market contents. If the target has no market it returns before
        /// anything is sent.
        /// </summary>
        public static void RefreshMarketStock(MapTarget target)
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.refreshMarketStock, NetPacket.Reliability.reliable);

            MapTargetMarket market = target.GetMarket();
            if (market == null)
                return;
            
            netPacket.Write(market.marketTimer);
            netPacket.Write((byte) market.numItems);
            netPacket.Write(market.generated);
            netPacket.Write(market.crewMembersGenerated);
            netPacket.Write(market.shipListGenerated);

            // Same gated sections as the market block in SelectMapTarget: item lists when
            // generated, then crew, then ships, each behind its own flag.
            if (market.generated)
            {
                List<InventoryItem> marketItems = market.GetItemList(MapTargetMarket.Type.market);
                netPacket.Write((byte) marketItems.Count);
                foreach (InventoryItem item in marketItems)
                {
                    netPacket.Write(item.marketIndex);
                    NetUtils.WriteInventoryItemToPacket(netPacket, item);
                }
                
                List<InventoryItem> blackMarketItems = market.GetItemList(MapTargetMarket.Type.blackMarket);
                netPacket.Write((byte) blackMarketItems.Count);
                foreach (InventoryItem item in blackMarketItems)
                {
                    netPacket.Write(item.marketIndex);
                    NetUtils.WriteInventoryItemToPacket(netPacket, item);
                }
            }

            if (market.crewMembersGenerated)
            {
                netPacket.Write((byte) market.hireableCharacters.Count);

                foreach (CrewMember member in market.hireableCharacters)
                {
                    netPacket.Write(member.marketIndex);
                    NetUtils.WriteCrewMemberToPacket(netPacket, member);
                }
            }

            if (market.shipListGenerated)
            {
                netPacket.Write((byte) market.ships.Count);
                foreach (ShipData ship in market.ships)
                {
                    netPacket.Write(ship.marketIndex);
                    NetUtils.WriteShipToPacket(netPacket, ship);
                }
            }

            NetworkManager.instance.host.SendPacketToAll(netPacket, (NetPlayer plr) => !plr.local && plr.HasReachedState(NetPlayer.State.loadedMetaGame));
        }

        /// <summary>
        /// Sends only the ship's fuel value to non-local players that have reached loadedMetaGame.
        /// </summary>
        public static void UpdateFuelAmount()
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.updateFuelAmount, NetPacket.Reliability.reliable);

            netPacket.Write(GameManager.instance.ship.fuel);

            NetworkManager.instance.host.SendPacketToAll(netPacket, (NetPlayer plr) => !plr.local && plr.HasReachedState(NetPlayer.State.loadedMetaGame));
        }

        /// <summary>
        /// Sends one player every multiplayer landing-party member.
        /// </summary>
        public static void LandingPartyList(NetPlayer player)
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.landingPartyList, NetPacket.Reliability.reliable);

            NetPlayer host = NetworkManager.instance.host.localPlayer;
            List<CrewMember> crew = LandingPartyInstantiator.instance.GetAllMultiplayerLandingPartyMembers();
            
            netPacket.Write((byte) crew.Count);
            foreach (CrewMember member in crew)
            {
                // A member with no owner is reported under the host's local player id.
                netPacket.Write(member.owner != null ? member.owner.id : host.id);
                netPacket.Write(member.id);
                NetUtils.WriteCrewMemberToPacket(netPacket, member);
            }

            NetworkManager.instance.host.SendPacket(player, netPacket);
        }

        /// <summary>
        /// Confirms a member request only to the player who asked, by the member's id.
        /// </summary>
        public static void LandingPartyMemberRequestAccepted(NetPlayer player, byte memberID)
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.landingPartyMemberRequestAccepted, NetPacket.Reliability.reliable);

            netPacket.Write(memberID);

            NetworkManager.instance.host.SendPacket(player, netPacket);
        }

        /// <summary>
        /// The owner's id and the member's id precede the crew record. The owning player is not
        /// filtered out, so it receives the packet too if it is non-local and loaded.
        /// </summary>
        public static void AddLandingPartyMember(NetPlayer player, CrewMember member)
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.addLandingPartyMember, NetPacket.Reliability.reliable);

            netPacket.Write(player.id);
            netPacket.Write(member.id);

            NetUtils.WriteCrewMemberToPacket(netPacket, member);
            
            NetworkManager.instance.host.SendPacketToAll(netPacket, (NetPlayer plr) => !plr.local && plr.HasReachedState(NetPlayer.State.loadedMetaGame));
        }

        /// <summary>
        /// Unlike AddLandingPartyMember, the predicate excludes the owning player, so only other
        /// loaded, non-local players get the update.
        /// </summary>
        public static void UpdateLandingPartyMember(NetPlayer player, CrewMember member)
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.updateLandingPartyMember, NetPacket.Reliability.reliable);

            netPacket.Write(player.id);
            netPacket.Write(member.id);

            NetUtils.WriteCrewMemberToPacket(netPacket, member);
            
            NetworkManager.instance.host.SendPacketToAll(netPacket, (NetPlayer plr) => plr != player && !plr.local && plr.HasReachedState(NetPlayer.State.loadedMetaGame));
        }

        /// <summary>
        /// Only ids are sent; receivers remove the member by owner id and member id.
        /// </summary>
        public static void RemoveLandingPartyMember(NetPlayer player, byte memberID)
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.removeLandingPartyMember, NetPacket.Reliability.reliable);

            netPacket.Write(player.id);
            netPacket.Write(memberID);

            NetworkManager.instance.host.SendPacketToAll(netPacket, (NetPlayer plr) => !plr.local && plr.HasReachedState(NetPlayer.State.loadedMetaGame));
        }

        /// <summary>
        /// No predicate is passed, so the recipient set is left to SendPacketToAll's default. The
        /// same applies to TeleportCancel and TeleportToShip.
        /// </summary>
        public static void RequestTeleport(NetPlayer player)
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.requestTeleport, NetPacket.Reliability.reliable);

            netPacket.Write(player.id);

            NetworkManager.instance.host.SendPacketToAll(netPacket);
        }

        public static void TeleportCancel(NetPlayer player)
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.teleportCancel, NetPacket.Reliability.reliable);

            netPacket.Write(player.id);

            NetworkManager.instance.host.SendPacketToAll(netPacket);
        }

        public static void TeleportToShip()
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.teleportToShip, NetPacket.Reliability.reliable);

            NetworkManager.instance.host.SendPacketToAll(netPacket);
        }

        public static void TeleportFailure()
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.teleportFailure, NetPacket.Reliability.reliable);

            NetworkManager.instance.host.SendPacketToAllExceptLocal(netPacket);
        }

        /// <summary>
        /// A member with no owner is attributed to the peer's local player. The item type is
        /// narrowed to a byte.
        /// </summary>
        public static void TeleportFailureItemLoss(CrewMember member, InventoryItem.Type itemType)
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.teleportFailureItemLoss, NetPacket.Reliability.reliable);

            NetPlayer player = member.owner ?? NetworkManager.instance.peer.localPlayer;
            netPacket.Write(player.id);
            netPacket.Write(member.id);
            netPacket.Write((byte) itemType);

            NetworkManager.instance.host.SendPacketToAllExceptLocal(netPacket);
        }

        /// <summary>
        /// Writes one reputation value per faction, from none up to but not including numFactions.
        /// No count is written, so the receiver must iterate the same range.
        /// </summary>
        public static void ReputationTable(NetPlayer player)
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.reputationTable, NetPacket.Reliability.reliable);

            for (Faction i = Faction.none; i < Faction.numFactions; i++)
            {
                netPacket.Write(GameManager.instance.ship.GetReputation(i, false));
            }

            NetworkManager.instance.host.SendPacket(player, netPacket);
        }

        /// <summary>
        /// Sends just one faction, as a byte, and its current value; the change variant of
        /// ReputationTable.
        /// </summary>
        public static void ReputationTableChanged(Faction faction)
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.reputationTableChanged, NetPacket.Reliability.reliable);

            netPacket.Write((byte) faction);
            netPacket.Write(GameManager.instance.ship.GetReputation(faction, false));

            NetworkManager.instance.host.SendPacketToAllExceptLocal(netPacket);
        }

        /// <summary>
        /// The option is narrowed to a byte, so only values 0 to 255 survive unchanged.
        /// </summary>
        public static void VoteDialogueOption(NetPlayer player, int option)
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.voteDialogueOption, NetPacket.Reliability.reliable);

            netPacket.Write(player.id);
            netPacket.Write((byte) option);

            NetworkManager.instance.host.SendPacketToAll(netPacket);
        }

        /// <summary>
        /// Carries the outcome of the vote as a single byte option.
        /// </summary>
        public static void SelectDialogueOptionByVote(int option)
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.selectDialogueOptionByVote, NetPacket.Reliability.reliable);

            netPacket.Write((byte) option);

            NetworkManager.instance.host.SendPacketToAll(netPacket);
        }

        public static void ContinueConversation()
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.continueConversation, NetPacket.Reliability.reliable);

            NetworkManager.instance.host.SendPacketToAll(netPacket);
        }

        /// <summary>
        /// Only the voter's id is sent; it has no option value.
        /// </summary>
        public static void VoteToProceed(NetPlayer player)
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.voteToProceed, NetPacket.Reliability.reliable);

            netPacket.Write(player.id);
            
            NetworkManager.instance.host.SendPacketToAll(netPacket);
        }

        /// <summary>
        /// The current dialogue mode is narrowed to a byte.
        /// </summary>
        public static void DialogueModeChanged()
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.dialogueModeChanged, NetPacket.Reliability.reliable);

            netPacket.Write((byte) SettingsManager.instance.dialogueMode);

            NetworkManager.instance.host.SendPacketToAllExceptLocal(netPacket);
        }

        /// <summary>
        /// Carries no payload and goes only to the affected player.
        /// </summary>
        public static void DialogueVotingRightsRevoked(NetPlayer player)
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.dialogueVotingRightsRevoked, NetPacket.Reliability.reliable);

            NetworkManager.instance.host.SendPacket(player, netPacket);
        }

        /// <summary>
        /// The element is identified by its room's roomID plus its own id; the line text and
        /// confirmation flag follow.
        /// </summary>
        public static void ObjectSayLine(RoomEventElement element, string line, bool confirmation = false)
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.objectSayLine, NetPacket.Reliability.reliable);

            netPacket.Write(element.room.roomID);
            netPacket.Write(element.id);
            netPacket.Write(line);
            netPacket.Write(confirmation);

            NetworkManager.instance.host.SendPacketToAllExceptLocal(netPacket);
        }

        /// <summary>
        /// Only the player id is sent. EventRewardsChosen has the same layout under a different
        /// packet type.
        /// </summary>
        public static void RewardsChosen(NetPlayer player)
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.rewardsChosen, NetPacket.Reliability.reliable);

            netPacket.Write(player.id);

            NetworkManager.instance.host.SendPacketToAll(netPacket);
        }

        public static void EventRewardsChosen(NetPlayer player)
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.eventRewardsChosen, NetPacket.Reliability.reliable);
            
            netPacket.Write(player.id);

            NetworkManager.instance.host.SendPacketToAll(netPacket);
        }

        /// <summary>
        /// Two flags, the toggle state and whether the call was accepted, in that order.
        /// </summary>
        public static void ToggleDistressSignal(bool toggle, bool callAccepted)
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.toggleDistressSignal, NetPacket.Reliability.reliable);

            netPacket.Write(toggle);
            netPacket.Write(callAccepted);

            NetworkManager.instance.host.SendPacketToAllExceptLocal(netPacket);
        }

        public static void IgnoreDistressEvent()
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.ignoreDistressEvent, NetPacket.Reliability.reliable);

            NetworkManager.instance.host.SendPacketToAllExceptLocal(netPacket);
        }

        public static void AcceptDistressEvent()
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.acceptDistressEvent, NetPacket.Reliability.reliable);

            NetworkManager.instance.host.SendPacketToAllExceptLocal(netPacket);
        }

        /// <summary>
        /// The level is narrowed to a byte; the ship record follows the event name and seed.
        /// </summary>
        public static void ResolveDistress(string eventName, int seed, int level, ShipData ship)
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.resolveDistress, NetPacket.Reliability.reliable);

            netPacket.Write(eventName);
            netPacket.Write(seed);
            netPacket.Write((byte) level);
            NetUtils.WriteShipToPacket(netPacket, ship);

            NetworkManager.instance.host.SendPacketToAllExceptLocal(netPacket);
        }

        /// <summary>
        /// Writes the accepted flag first. When no ship event is active the packet is never sent,
        /// and the player receives nothing.
        /// </summary>
        public static void DistressInProgress(NetPlayer player)
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.distressInProgress, NetPacket.Reliability.reliable);

            netPacket.Write(DistressHandler.instance.accepted);
            ShipEvent shipEvent = GameManager.instance.shipEvent;
            if (shipEvent != null)
            {
                netPacket.Write(shipEvent.name);
                // Seed and danger level come from the current map, not from the ship event.
                netPacket.Write(MapManager.instance.map.seed);
                netPacket.Write((byte) MapManager.instance.map.dangerLevel);
                NetUtils.WriteShipToPacket(netPacket, GameManager.instance.currentShip);

                NetworkManager.instance.host.SendPacket(player, netPacket);
            }
        }

        public static void SetDistressType(DistressType type)
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.setDistressType, NetPacket.Reliability.reliable);

            netPacket.Write((byte) type);

            NetworkManager.instance.host.SendPacketToAllExceptLocal(netPacket);
        }

        /// <summary>
        /// The color is written after the player's id.
        /// </summary>
        public static void UpdateTeamColor(NetPlayer player, Color color)
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.updateTeamColor, NetPacket.Reliability.reliable);

            netPacket.Write(player.id);
            netPacket.Write(color);

            NetworkManager.instance.host.SendPacketToAll(netPacket);
        }

        /// <summary>
        /// Only the target player is told about the request, by the requester's id.
        /// </summary>
        public static void RequestTrade(NetPlayer requester, NetPlayer target)
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.requestTrade, NetPacket.Reliability.reliable);

            netPacket.Write(requester.id);
            NetworkManager.instance.host.SendPacket(target, netPacket);
        }

        /// <summary>
        /// Goes to the players for whom trade.IsPartOfTrade returns true.
        /// </summary>
        public static void BeginTrade(Trade trade)
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.beginTrade, NetPacket.Reliability.reliable);

            netPacket.Write(trade.player1.id);
            netPacket.Write(trade.player2.id);

            NetworkManager.instance.host.SendPacketToAll(netPacket, (NetPlayer plr) => trade.IsPartOfTrade(plr));
        }

        /// <summary>
        /// This overload ends the trade for a single player; the reason is narrowed to a byte.
        /// </summary>
        public static void EndTrade(NetPlayer player, TradeResult reason)
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.endTrade, NetPacket.Reliability.reliable);

            netPacket.Write((byte) reason);

            NetworkManager.instance.host.SendPacket(player, netPacket);
        }

        /// <summary>
        /// This overload sends the same reason to every player in the trade.
        /// </summary>
        public static void EndTrade(Trade trade, TradeResult reason)
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.endTrade, NetPacket.Reliability.reliable);

            netPacket.Write((byte) reason);
            NetworkManager.instance.host.SendPacketToAll(netPacket, (NetPlayer plr) => trade.IsPartOfTrade(plr));
        }

        /// <summary>
        /// Each Modify method sends one new value to a single target player; the player it concerns
        /// is not written.
        /// </summary>
        public static void ModifyTradeCredits(NetPlayer target, int credits)
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.modifyTradeCredits, NetPacket.Reliability.reliable);

            netPacket.Write(credits);

            NetworkManager.instance.host.SendPacket(target, netPacket);
        }

        public static void ModifyTradeMatter(NetPlayer target, int matter)
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.modifyTradeMatter, NetPacket.Reliability.reliable);

            netPacket.Write(matter);

            NetworkManager.instance.host.SendPacket(target, netPacket);
        }

        public static void ModifyTradeFuel(NetPlayer target, int fuel)
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.modifyTradeFuel, NetPacket.Reliability.reliable);

            netPacket.Write(fuel);

            NetworkManager.instance.host.SendPacket(target, netPacket);
        }

        /// <summary>
        /// The item record comes before its slot byte.
        /// </summary>
        public static void AddTradeItem(NetPlayer target, InventoryItem item, byte slot)
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.addTradeItem, NetPacket.Reliability.reliable);

            NetUtils.WriteInventoryItemToPacket(netPacket, item);
            netPacket.Write(slot);

            NetworkManager.instance.host.SendPacket(target, netPacket);
        }

        public static void MoveTradeItem(NetPlayer target, byte oldSlot, byte newSlot)
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.moveTradeItem, NetPacket.Reliability.reliable);

            netPacket.Write(oldSlot);
            netPacket.Write(newSlot);

            NetworkManager.instance.host.SendPacket(target, netPacket);
        }

        public static void RemoveTradeItem(NetPlayer target, byte slot)
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.removeTradeItem, NetPacket.Reliability.reliable);

            netPacket.Write(slot);

            NetworkManager.instance.host.SendPacket(target, netPacket);
        }

        public static void ReadyForTrade(NetPlayer target, bool ready)
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.readyForTrade, NetPacket.Reliability.reliable);

            netPacket.Write(ready);

            NetworkManager.instance.host.SendPacket(target, netPacket);
        }

        /// <summary>
        /// Each player's packet carries what the other side offered. For example, if player2 put up
        /// 100 credits and 2 items, player1's packet reads 100 credits and item count 2, followed
        /// by those items.
        /// </summary>
        public static void CompleteTrade(Trade trade)
        {
            NetPacket player1Packet = NetPacket.Create(PacketGroup.gameState, GameStatePacket.completeTrade, NetPacket.Reliability.reliable);

            List<InventoryItem> player1TradeItems = trade.GetItems(trade.player2);
            player1Packet.Write(trade.GetCredits(trade.player2));
            player1Packet.Write(trade.GetMatter(trade.player2));
            player1Packet.Write(trade.GetFuel(trade.player2));
            player1Packet.Write((byte) player1TradeItems.Count);
            foreach (InventoryItem item in player1TradeItems)
            {
                NetUtils.WriteInventoryItemToPacket(player1Packet, item);
            }

            NetPacket player2Packet = NetPacket.Create(PacketGroup.gameState, GameStatePacket.completeTrade, NetPacket.Reliability.reliable);

            List<InventoryItem> player2TradeItems = trade.GetItems(trade.player1);
            player2Packet.Write(trade.GetCredits(trade.player1));
            player2Packet.Write(trade.GetMatter(trade.player1));
            player2Packet.Write(trade.GetFuel(trade.player1));
            player2Packet.Write((byte) player2TradeItems.Count);
            foreach (InventoryItem item in player2TradeItems)
            {
                NetUtils.WriteInventoryItemToPacket(player2Packet, item);
            }

            NetworkManager.instance.host.SendPacket(trade.player1, player1Packet);
            NetworkManager.instance.host.SendPacket(trade.player2, player2Packet);
        }

        /// <summary>
        /// Two separate empty packets are created, one per trader, and each is sent to its own
        /// player.
        /// </summary>
        public static void CanCompleteTrade(Trade trade)
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.canAcceptTrade, NetPacket.Reliability.reliable);
            NetPacket netPacket2 = NetPacket.Create(PacketGroup.gameState, GameStatePacket.canAcceptTrade, NetPacket.Reliability.reliable);

            NetworkManager.instance.host.SendPacket(trade.player1, netPacket);
            NetworkManager.instance.host.SendPacket(trade.player2, netPacket2);
        }

        /// <summary>
        /// Carries no payload; it goes to every player except the local one.
        /// </summary>
        public static void StartCredits()
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.startCredits, NetPacket.Reliability.reliable);

            NetworkManager.instance.host.SendPacketToAllExceptLocal(netPacket);
        }

        /// <summary>
        /// The hotspot is identified by its room's roomID and its hotspotID.
        /// </summary>
        public static void HotspotScanned(ScannerHotspot hotspot)
        {
            NetPacket netPacket = NetPacket.Create(PacketGroup.gameState, GameStatePacket.hotspotScanned, NetPacket.Reliability.reliable);

            netPacket.Write(hotspot.room.roomID);
            netPacket.Write(hotspot.hotspotID);

            NetworkManager.instance.host.SendPacketToAllExceptLocal(netPacket);
        }
    }
}
