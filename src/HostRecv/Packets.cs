/*
 * Entry point on the host for incoming client packets. Packets.Parse reads a group byte and hands
 * the packet to that group's parser. Each group parser reads a second byte that selects a handler,
 * and the handler reads the remaining fields in order. Core covers ping and pong, the join
 * handshake and relaying of client log messages. Misc covers chat, map signals and entering ship
 * build mode. A group or packet byte that matches no case falls through its switch, and the packet
 * is ignored.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace HostRecv {
    public static class Packets {
        public static void Parse(NetPlayer player, NetPacket p) {
            var pgroup = (PacketGroup)p.ReadByte();
            switch(pgroup) {
                //CORE
                case PacketGroup.core:
                    Core.Parse(player, p);
                    break;
                case PacketGroup.misc:
                    Misc.Parse(player, p);
                    break;
                case PacketGroup.gameState:
                    GameState.Parse(player, p);
                    break;
                case PacketGroup.worldSync:
                    WorldSync.Parse(player, p);
                    break;
                case PacketGroup.entitySync:
                    EntitySync.Parse(player, p);
                    break;
                case PacketGroup.netDebug:
                    NetDebug.Parse(player, p);
                    break;
            }
        }
    }

    public static class Core {
        public static void Parse(NetPlayer player, NetPacket p) {
            var packet = (CorePacket)p.ReadByte();
            switch(packet) {
                case CorePacket.ping:
                    Ping(player, p);
                    break;
                case CorePacket.pong:
                    Pong(player, p);
                    break;
                case CorePacket.clientData:
                    ClientData(player, p);
                    break;
                case CorePacket.logMessage:
                    LogMessage(player, p);
                    break;
                case CorePacket.logErrorMessage:
                    LogErrorMessage(player, p);
                    break;
            }
        }

        /// <summary>
        /// The tick byte is echoed unchanged in a pong to the same player.
        /// </summary>
        static void Ping(NetPlayer player, NetPacket p) {
            var tick = p.ReadByte();
            HostSend.Core.Pong(player, tick);
        }

        /// <summary>
        /// The tick from the client's pong is passed to the player's HandlePingResponse.
        /// </summary>
        static void Pong(NetPlayer player, NetPacket p) {
            var tick = p.ReadByte();
            player.HandlePingResponse(tick);
        }

        /// <summary>
        /// After reading the header fields, this rejects the player on the first failed check, in
        /// this order: netcode version, lobby password, build hash, data checksums. Only a player
        /// who passes all four gets a team name and colour and reaches OnPlayerJoin.
        /// </summary>
        static void ClientData(NetPlayer player, NetPacket p) {
            var buildHash = p.ReadUInt();
            var netcodeVersion = p.ReadUInt();
            var teamName = p.ReadString();
            var teamColor = p.ReadColor();
            var hasPassword = p.ReadBool();
            string password = null;
            // The password string is present only when the flag is set, so it must be read
            // conditionally to keep later fields aligned.
            if (hasPassword) {
                password = p.ReadString();
            }

            //wrong version
            if (netcodeVersion != 90u) {
                // Any version other than 90 is rejected. A lower value is reported as oldNetcode
                // and a higher one as newNetcode; for example, 89 gives oldNetcode and 91 gives
                // newNetcode.
                var reason = netcodeVersion < 90u ? ConnectionFailure.oldNetcode : ConnectionFailure.newNetcode;
                Logger.Write("Player " + player.name + " attempted to join with an incorrect game version (netcode version:" + netcodeVersion + ", host: " + 90 + ")");
                NetworkManager.instance.host.DisconnectPlayer(player, reason);
                return;
            }

            if (NetworkManager.instance.host.lobby.hasPassword) {
                // In a lobby with a password, both a missing password and a different one are
                // rejected. Lobbies without a password ignore what was sent.
                if (!hasPassword || password != NetworkManager.instance.host.lobby.password) {
                    var reason = ConnectionFailure.invalidPassword;
                    Logger.Write("Player " + player.name + " attempted to join with an incorrect password");
                    NetworkManager.instance.host.DisconnectPlayer(player, reason);
                    return;
                }
            }

            // Checksums are matched by position against the host's handlers, so their order
            // decides which handler each one is compared with. A mismatch is logged and the loop
            // carries on, so each differing handler is reported. A count greater than the host's
            // handler count marks a mismatch and stops the loop.
            var dataCount = p.ReadByte();
            bool dataMatch = true;
            for (int i = 0; i < dataCount; i++) {
                if (i >= GameDataManager.instance.handlers.Length) {
                    dataMatch = false;
                    break;
                }
                var checksum = p.ReadUInt();
                var dataHandler = GameDataManager.instance.handlers[i] as IDataHandler;
                if (checksum != dataHandler.checksum) {
                    Debug.LogError("Data mismatch detected for player " 
                        + player.name + " in " + dataHandler.GetType() + " (" + checksum + " - " + dataHandler.checksum + ")");
                    dataMatch = false;
                }
            }


            // The checksums are read before this check, but a build mismatch is reported ahead of
            // a data mismatch.
            if (buildHash != PixelPrivateers.BuildHash) {
                var reason = ConnectionFailure.mismatchingBuild;
                Logger.Write("Player " + player.name + " attempted to join with a mismatching build (host's build: " + PixelPrivateers.BuildHash + ", client's: " + buildHash + ")");
                NetworkManager.instance.host.DisconnectPlayer(player, reason);
                return;
            }

            if (!dataMatch) {
                var reason = ConnectionFailure.dataMismatch;
                Logger.Write("Player " + player.name + " attempted to join with outdated/corrupted data files");
                NetworkManager.instance.host.DisconnectPlayer(player, reason);
                return;
            }

            // The team name and colour are set before OnPlayerJoin, so they are already in place
            // when the join is processed.
            player.SetTeamName(teamName);
            player.SetTeamColor(teamColor);
            NetworkManager.instance.host.OnPlayerJoin(player);
        }

        static void LogMessage(NetPlayer player, NetPacket p) {
            var text = p.ReadString();
            Logger.Write(text, player);
        }

        static void LogErrorMessage(NetPlayer player, NetPacket p) {
            // The type byte is cast straight to Unity's LogType and logged together with the
            // client's message, stack trace and player.
            var type = p.ReadByte();
            var text = p.ReadString();
            var stack = p.ReadString();
            Logger.WriteError(text, stack, (LogType)type, player);
        }
    }

    public static class Misc {
        public static void Parse(NetPlayer player, NetPacket p) {
            var packet = (MiscPacket)p.ReadByte();
            switch (packet) {
                case MiscPacket.chat:
                    Chat(player, p);
                    break;
                case MiscPacket.chatInventoryItem:
                    ChatInventoryItem(player, p);
                    break;
                case MiscPacket.chatAction:
                    ChatAction(player, p);
                    break;
                case MiscPacket.chatCharacterSay:
                    ChatCharacterSay(player, p);
                    break;
                case MiscPacket.signal:
                    Signal(player, p);
                    break;
                case MiscPacket.enterShipBuilder:
                    EnterShipBuilder(player, p);
                    break;
            }
        }

        static void Chat(NetPlayer player, NetPacket p) {
            var msg = p.ReadString();
            // Null or empty messages are dropped. Any other message is relayed with the sending
            // player attached.
            if (!string.IsNullOrEmpty(msg)) {
                HostSend.Misc.Chat(player, msg);
            }
        }

        static void ChatInventoryItem(NetPlayer player, NetPacket p) {
            var item = NetUtils.ReadInventoryItemFromPacket(p);
            // An item that reads back as null is dropped without a reply.
            if(item != null) { 
                HostSend.Misc.ChatInventoryItem(player, item);
            }
        }

        static void ChatAction(NetPlayer player, NetPacket p) {
            var msg = p.ReadString();
            if (!string.IsNullOrEmpty(msg)) {
                HostSend.Misc.ChatAction(player, msg);
            }
        }

        static void ChatCharacterSay(NetPlayer player, NetPacket p) {
            // The packet is ignored while the player is building a ship. Otherwise the character
            // is read before the message, and the line is relayed only if the character exists, is
            // alive and is owned by the sender, and the message is not empty.
            if (player.buildingShip) {
                return;
            }
            var actor = p.ReadEntity() as Character;
            var msg = p.ReadString();
            if (!string.IsNullOrEmpty(msg) && actor != null && !actor.dead && actor.IsOwnedByPlayer(player)) {
                HostSend.Misc.ChatCharacterSay(player, actor, msg);
            }
        }

        static void Signal(NetPlayer player, NetPacket p) {
            // The signal is ignored while the player is building a ship. Otherwise the position is
            // relayed as read, with no checks.
            if (player.buildingShip) {
                return;
            }
            var position = p.ReadVector2();
            HostSend.Misc.Signal(player, position);
        }

        static void EnterShipBuilder(NetPlayer player, NetPacket p) {
            // The build-mode state is set first. TradeManager is notified only when its instance
            // exists.
            player.SetState(NetPlayer.State.inShipBuildMode, true);
            if(TradeManager.instance != null) {
                TradeManager.instance.OnPlayerEnterShipBuilder(player);
            }
        }
    }
}
