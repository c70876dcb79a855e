/*
 * Builds host-to-client core packets for ping replies, connection results, the player roster and
 * disconnects. Each method creates a packet in the core group, writes fields in a fixed order that
 * the client must read back in the same order, and sends it through the NetworkManager host. Ping
 * and pong are sent unreliably and immediately; all the others use the default reliability.
 */
using System.Collections.Generic;

namespace HostSend
{
	public static class Core
	{
		public static void Ping(NetPlayer player, byte index)
		{
			NetPacket packet = NetPacket.Create(PacketGroup.core, CorePacket.ping, NetPacket.Reliability.unreliableImmediate);
			packet.Write(index);
			MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacket(player, packet);
		}

		/// <summary>
		/// Sends the received index back along with the host's current time and fixed time.
		/// </summary>
		public static void Pong(NetPlayer player, byte index)
		{
			NetPacket packet = NetPacket.Create(PacketGroup.core, CorePacket.pong, NetPacket.Reliability.unreliableImmediate);
			packet.Write(index);
			packet.Write(NetTime.time);
			packet.Write(NetTime.fixedTime);
			MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacket(player, packet);
		}

		public static void ConnectionFailed(NetPlayer player, ConnectionFailure reason)
		{
			NetPacket packet = NetPacket.Create(PacketGroup.core, CorePacket.connectionFailed);
			packet.Write((byte)reason);
			MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacket(player, packet);
		}

		/// <summary>
		/// The new player gets their own id, then a byte count of joined players, then a record for
		/// each joined player. Each record holds the numeric id, player id, team name, team color
		/// and whether readyForTeleport has been reached.
		/// </summary>
		public static void ConnectionAccepted(NetPlayer player)
		{
			NetPacket packet = NetPacket.Create(PacketGroup.core, CorePacket.connectionAccepted);
			packet.Write(player.id);
			List<NetPlayer> players = MonoSingletonMultiScene<NetworkManager>.instance.host.playerList.FindAll(pl => pl.joined);
			packet.Write((byte)players.Count);
			foreach (NetPlayer other in players)
			{
				packet.Write(other.numericSteamID);
				packet.Write(other.id);
				packet.Write(other.teamName);
				packet.Write(other.teamColor);
				packet.Write(other.HasReachedState(NetPlayer.State.readyForTeleport));
			}
			MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacket(player, packet);
		}

		/// <summary>
		/// Announces a new player with the same fields as a roster record, minus the ready flag, to
		/// all players except the local one.
		/// </summary>
		public static void PlayerJoined(NetPlayer player)
		{
			NetPacket packet = NetPacket.Create(PacketGroup.core, CorePacket.playerJoined);
			packet.Write(player.numericSteamID);
			packet.Write(player.id);
			packet.Write(player.teamName);
			packet.Write(player.teamColor);
			MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
		}

		public static void LoadMultiplayerGame(NetPlayer player)
		{
			NetPacket packet = NetPacket.Create(PacketGroup.core, CorePacket.loadMultiplayerGame);
			MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacket(player, packet);
		}

		/// <summary>
		/// Tells all players except the local one that the player with this id is disconnecting.
		/// </summary>
		public static void DisconnectPlayer(NetPlayer player)
		{
			NetPacket packet = NetPacket.Create(PacketGroup.core, CorePacket.disconnectPlayer);
			packet.Write(player.id);
			MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
		}
	}
}
