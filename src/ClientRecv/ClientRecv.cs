/*
 * Decodes incoming client packets in two steps: Packets.Parse reads a group byte and hands the
 * packet to that group's Parse, which reads a type byte and calls a private handler that reads the
 * remaining fields in a fixed order. Because fields are read one after another with no offsets,
 * each handler must read them in exactly the order the sender wrote them. The handlers act on
 * shared singletons, such as the NetworkManager's client and peer, the chat window and the system
 * message display. Through them they update player records, answer and time pings, sync the
 * network clock, and show chat, signals or system messages. A group or type byte that matches no
 * case is ignored, and the rest of the packet is left unread.
 */
using System;
using UnityEngine;

namespace ClientRecv
{
    public static class Packets
    {
        /// <summary>
        /// The group byte comes first in every packet; the group's own Parse then reads the next
        /// byte as the packet type.
        /// </summary>
        public static void Parse(NetPacket p)
        {
            PacketGroup group   = (PacketGroup)p.ReadByte();

            switch (group)
            {
                case PacketGroup.core:      Core.Parse(p);          break;
                case PacketGroup.misc:      Misc.Parse(p);          break;
                case PacketGroup.gameState: GameState.Parse(p);     break;
                case PacketGroup.worldSync: WorldSync.Parse(p);     break;
                case PacketGroup.entitySync:EntitySync.Parse(p);    break;
                case PacketGroup.netDebug:  NetDebug.Parse(p);      break;
            }
        }
    }

    public static class Core
    {
        public static void Parse(NetPacket p)
        {
            // The second header byte picks the core handler; an unlisted value does nothing.
            CorePacket type = (CorePacket)p.ReadByte();

            switch (type)
            {
                case CorePacket.ping:                   Ping(p);                    break;
                case CorePacket.pong:                   Pong(p);                    break;
                case CorePacket.connectionAccepted:     ConnectionAccepted(p);      break;
                case CorePacket.connectionFailed:       ConnectionFailed(p);        break;
                case CorePacket.playerJoined:           PlayerJoined(p);            break;
                case CorePacket.loadMultiplayerGame:    LoadMultiplayerGame(p);     break;
                case CorePacket.disconnectPlayer:       DisconnectPlayer(p);        break;
            }
        }

        private static void Ping(NetPacket p)
        {
            // The same identifier is sent straight back, so the other side can match this reply to
            // its request.
            byte identifier     = p.ReadByte();
            ClientSend.Core.Pong(identifier);
        }

        private static void Pong(NetPacket p)
        {
            byte identifier     = p.ReadByte();
            float serverTime    = p.ReadFloat();
            float currentFrame  = p.ReadFloat();

            // Replies are recorded against the client's host player. HandlePingResponse runs
            // before the comparison, so the check below sees that player's ping state after this
            // reply has been handled.
            NetPlayer pingPlayer = MonoSingletonMultiScene<NetworkManager>.instance.client.hostPlayer;
            pingPlayer.HandlePingResponse(identifier);

            // The clock is resynced only from replies faster than the running average, and half
            // the round trip is passed as the one-way delay. For example, ping 80 with average 100
            // syncs using 40, while ping 120 changes nothing.
            if (pingPlayer.ping < pingPlayer.averagePing)
            {
                NetTime.SetNetworkTime(serverTime, currentFrame, pingPlayer.ping/2);
            }
        }

        private static void ConnectionAccepted(NetPacket p) 
        {
            // Success is reported before the body is read; the first byte is this client's own
            // network ID.
            MonoSingletonMultiScene<NetworkManager>.instance.OnClientConnectionSucceeded();

            byte localPlayerID = p.ReadByte();
            MonoSingletonMultiScene<NetworkManager>.instance.client.SetNetworkID(MonoSingletonMultiScene<NetworkManager>.instance.client.localPlayer, localPlayerID);
            MonoSingletonMultiScene<NetworkManager>.instance.client.localPlayer.SetJoined(true);

            byte playerCount = p.ReadByte();

            // Each of the playerCount entries holds five fields in this order. All five are read
            // even when the player is not found, so the next entry starts at the right place.
            for (int i = 0; i < playerCount; i++) 
            {
                ulong steamID       = p.ReadULong();
                byte playerID       = p.ReadByte();
                string teamName     = p.ReadString();
                Color teamColor     = p.ReadColor();
                bool readyForTeleport = p.ReadBool();

                // Every listed player, not only the host, is matched by its 64-bit ID against
                // records the client already holds; unknown IDs are skipped rather than created.
                NetPlayer hostPlayer = MonoSingletonMultiScene<NetworkManager>.instance.client.FindPlayer(steamID);
                if (hostPlayer != null) 
                {
                    MonoSingletonMultiScene<NetworkManager>.instance.client.SetNetworkID(hostPlayer, playerID);
                    hostPlayer.SetJoined(true);
                    hostPlayer.SetTeamName(teamName);
                    hostPlayer.SetTeamColor(teamColor);
                    hostPlayer.SetState(NetPlayer.State.readyForTeleport, readyForTeleport);
                }
            }
        }

        private static void PlayerJoined(NetPacket p)
        {
            ulong steamID   = p.ReadULong();
            byte playerID   = p.ReadByte();
            string teamName = p.ReadString();
            Color teamColor = p.ReadColor();

            // The layout matches one ConnectionAccepted entry without the ready flag. A player the
            // client does not already know is dropped, and OnPlayerJoin runs only after the ID,
            // joined flag and team data are set.
            NetPlayer existingPlayer = MonoSingletonMultiScene<NetworkManager>.instance.client.FindPlayer(steamID);
            if (existingPlayer != null)
            {
                MonoSingletonMultiScene<NetworkManager>.instance.client.SetNetworkID(existingPlayer, playerID);

                existingPlayer.SetJoined(true);
                existingPlayer.SetTeamName(teamName);
                existingPlayer.SetTeamColor(teamColor);

                MonoSingletonMultiScene<NetworkManager>.instance.client.OnPlayerJoin(existingPlayer);
            }
        }

        private static void ConnectionFailed(NetPacket p)
        {
            byte reason     = p.ReadByte();

            // The single reason byte is handed on as a ConnectionFailure value.
            MonoSingletonMultiScene<NetworkManager>.instance.OnClientConnectionFailed((ConnectionFailure)reason);
        }

        private static void LoadMultiplayerGame(NetPacket p)
        {
            // This packet carries no fields after its type byte; the join panel carries out the
            // load.
            MonoSingleton<JoinGamePanelHandler>.instance.LoadMultiplayerGame();
        }

        private static void DisconnectPlayer(NetPacket p)
        {
            byte playerID = p.ReadByte();

            // The lookup goes through the peer by network ID, and an unknown ID is ignored.
            NetPlayer player = MonoSingletonMultiScene<NetworkManager>.instance.peer.FindPlayerByID(playerID);

            if (player != null)
            {
                MonoSingletonMultiScene<NetworkManager>.instance.peer.ForcePlayerDisconnect(player);
            }
        }
    }

    public static class Misc
    {
        public static void Parse(NetPacket p)
        {
            // The type byte selects the chat, signal or system message handler; an unlisted value
            // does nothing.
            MiscPacket type = (MiscPacket)p.ReadByte();

            switch (type)
            {
                case MiscPacket.chat:                   Chat(p);                    break;
                case MiscPacket.chatInventoryItem:      ChatInventoryItem(p);       break;
                case MiscPacket.chatAction:             ChatAction(p);              break;
                case MiscPacket.chatCharacterSay:       ChatCharacterSay(p);        break;
                case MiscPacket.signal:                 Signal(p);                  break;
                case MiscPacket.systemMessage:          SystemMessage(p);           break;
            }
        }

        private static void Chat(NetPacket p)
        {
            byte playerID   = p.ReadByte();
            string chat = p.ReadString();

            // Messages with an unknown sender ID or empty text are dropped. Nothing is shown when
            // no chat window exists in the current scene.
            NetPlayer player = MonoSingletonMultiScene<NetworkManager>.instance.peer.FindPlayerByID(playerID);

            if (player != null && !string.IsNullOrEmpty(chat))
            {
                if (MonoSingletonMultiScene<ChatWindow>.instance != null)
                {
                    MonoSingletonMultiScene<ChatWindow>.instance.AddChatMessage(player, chat);
                }
            }
        }

        private static void ChatInventoryItem(NetPacket p)
        {
            byte playerID       = p.ReadByte();

            // NetUtils reads the item fields from the packet. A null item or an unknown player
            // means nothing is added to chat.
            InventoryItem item  = NetUtils.ReadInventoryItemFromPacket(p);

            NetPlayer player    = MonoSingletonMultiScene<NetworkManager>.instance.peer.FindPlayerByID(playerID);

            if (item != null && player != null)
            {
                if (MonoSingletonMultiScene<ChatWindow>.instance != null)
                {
                    MonoSingletonMultiScene<ChatWindow>.instance.AddItemTagToChat(player, item);
                }
            }
        }

        private static void ChatAction(NetPacket p)
        {
            byte playerID   = p.ReadByte();
            string chat     = p.ReadString();

            NetPlayer player= MonoSingletonMultiScene<NetworkManager>.instance.peer.FindPlayerByID(playerID);

            if (player != null && !string.IsNullOrEmpty(chat))
            {
                if (MonoSingletonMultiScene<ChatWindow>.instance != null)
                {
                    // An action line is shown with no sender, as an asterisk, the player's name
                    // and the text; name Pilot and text waves gives "* Pilot waves".
                    MonoSingletonMultiScene<ChatWindow>.instance.AddChatMessage(null, "* " + player.name + " " + chat);
                }
            }
        }

        private static void ChatCharacterSay(NetPacket p)
        {
            byte playerID   = p.ReadByte();
            // The entity is cast to Character, so a missing entity or any other entity type gives
            // null and the line is skipped.
            Character character = p.ReadEntity() as Character;
            string line     = p.ReadString();

            if (character != null && !string.IsNullOrEmpty(line))
            {
                // The line is upper-cased before the character says it.
                character.SayLineActual(line.ToUpper(), false, false);
            }
        }

        private static void Signal(NetPacket p)
        {
            byte playerID   = p.ReadByte();
            Vector2 pos     = p.ReadVector2();

            // The ping effect spawns at the received 2D position, with z fixed at -5.
            UnityEngine.Object.Instantiate(MonoSingleton<EffectContainer>.instance.pingPrefab, new Vector3(pos.x, pos.y, -5), Quaternion.identity);
        }

        private static void SystemMessage(NetPacket p)
        {
            byte playerID                   = p.ReadByte();
            SystemMessageDisplay.Message m  = (SystemMessageDisplay.Message)p.ReadByte();
            bool pause                      = p.ReadBool();

            // The message is shown even when the lookup returns null, and that null player is
            // passed on.
            NetPlayer player = MonoSingletonMultiScene<NetworkManager>.instance.peer.FindPlayerByID(playerID);

            if (MonoSingletonMultiScene<SystemMessageDisplay>.instance != null)
            {
                MonoSingletonMultiScene<SystemMessageDisplay>.instance.ShowMessage(player, m, pause);
            }
        }
    }
}
