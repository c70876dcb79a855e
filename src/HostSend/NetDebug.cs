/*
 * Broadcasts an out-of-sync message reliably to every player except the host itself.
 */
namespace HostSend
{
    public class NetDebug
    {
        public static void PlayerOutOfSync(string message)
        {
            NetPacket packet = NetPacket.Create(PacketGroup.netDebug, DebugPacket.playerOutOfSync, NetPacket.Reliability.reliable);
            packet.Write(message);
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
        }
    }
}
