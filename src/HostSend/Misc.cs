/*
 * Builds chat and notice packets in the misc group for all players to receive. Each one starts
 * with the sender's id and is broadcast through the NetworkManager host. Character speech and map
 * signals are skipped while the sender is building a ship. System messages can leave out the host
 * and can have no sender.
 */
using UnityEngine;

namespace HostSend
{
	public static class Misc
	{
		public static void Chat(NetPlayer player, string message)
		{
			NetPacket packet = NetPacket.Create(PacketGroup.misc, MiscPacket.chat);
			packet.Write(player.id);
			packet.Write(message);
			MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAll(packet);
		}

		/// <summary>
		/// The item is written by NetUtils in its own format after the sender id.
		/// </summary>
		public static void ChatInventoryItem(NetPlayer player, InventoryItem item)
		{
			NetPacket packet = NetPacket.Create(PacketGroup.misc, MiscPacket.chatInventoryItem);
			packet.Write(player.id);
			NetUtils.WriteInventoryItemToPacket(packet, item);
			MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAll(packet);
		}

		public static void ChatAction(NetPlayer player, string message)
		{
			NetPacket packet = NetPacket.Create(PacketGroup.misc, MiscPacket.chatAction);
			packet.Write(player.id);
			packet.Write(message);
			MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAll(packet);
		}

		/// <summary>
		/// The speaking character is written after the sender id and before the text.
		/// </summary>
		public static void ChatCharacterSay(NetPlayer player, Character character, string message)
		{
			if (player.buildingShip) return;
			NetPacket packet = NetPacket.Create(PacketGroup.misc, MiscPacket.chatCharacterSay);
			packet.Write(player.id);
			packet.Write(character);
			packet.Write(message);
			MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAll(packet);
		}

		public static void Signal(NetPlayer player, Vector2 position)
		{
			if (player.buildingShip) return;
			NetPacket packet = NetPacket.Create(PacketGroup.misc, MiscPacket.signal);
			packet.Write(player.id);
			packet.Write(position);
			MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAll(packet);
		}

		public static void SystemMessage(NetPlayer player, bool sendToHost,
			SystemMessageDisplay.Message systemMessage, bool onlyInChatbox = false)
		{
			NetPacket packet = NetPacket.Create(PacketGroup.misc, MiscPacket.systemMessage);
			// A null player is sent as id 255.
			packet.Write(player != null ? player.id : (byte)255);
			packet.Write((byte)systemMessage);
			packet.Write(onlyInChatbox);
			// With sendToHost, the local host gets the message as well; otherwise it goes to
			// everyone except the local player.
			if (sendToHost)
				MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAll(packet);
			else MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
		}
	}
}
