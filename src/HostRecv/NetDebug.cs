/*
 * Handles debug packets at the host; a seed list is decoded in the layout ClientSend.NetDebug
 * writes and handed, with its sender, to the NetDebug singleton for comparison.
 */
using Extensions;

namespace HostRecv
{
    public class NetDebug
    {
        public static void Parse(NetPlayer player, NetPacket p)
        {
            switch (((DebugPacket)p.ReadByte()))
            {
                case DebugPacket.mapSeedList:
                    MapSeedList(player, p);
                    break;
            }
        }

        private static void MapSeedList(NetPlayer player, NetPacket p)
        {
            global::NetDebug.MapLoadData data = new global::NetDebug.MapLoadData();
            // Each section is prefixed by its element count.
            int count = p.ReadInt();
            for (int i = 0; i < count; i++)
            {
                data.mapSeeds.Add(p.ReadInt());
            }
            count = p.ReadInt();
            for (int j = 0; j < count; j++)
            {
                // C# evaluates arguments left to right, so the ushort room id is read before the
                // int seed, matching the write order.
                data.eventSeeds.Add(new Tuple<ushort, int>(p.ReadUShort(), p.ReadInt()));
            }
            Singleton<global::NetDebug>.instance.ProcessMapSeeds(player, data);
        }
    }
}
