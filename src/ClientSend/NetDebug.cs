/*
 * Sends a client's recorded map-load seeds to the host as one reliable packet: the map seed count
 * and values, then the event count and each room id with its seed. HostRecv.NetDebug.MapSeedList
 * reads this layout back in the same order.
 */
namespace ClientSend
{
    using Extensions;

    public class NetDebug
    {
        public static void MapLoadSeeds(global::NetDebug.MapLoadData data)
        {
            NetPacket packet = NetPacket.Create(PacketGroup.netDebug, DebugPacket.mapSeedList, NetPacket.Reliability.reliable);
            packet.Write(data.mapSeeds.Count);
            data.mapSeeds.ForEach(delegate(int i) {
                packet.Write(i);
            });
            packet.Write(data.eventSeeds.Count);
            data.eventSeeds.ForEach(delegate(Tuple<ushort, int> e) {
                packet.Write(e.Item1);
                packet.Write(e.Item2);
            });
            MonoSingletonMultiScene<NetworkManager>.instance.client.SendPacket(packet);
        }
    }
}
