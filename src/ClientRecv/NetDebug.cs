/*
 * Handles debug packets at a client: the first byte picks the message, and an out-of-sync notice
 * from the host is shown as an error before the main menu scene is loaded.
 */
using UnityEngine;

namespace ClientRecv
{
    public class NetDebug
    {
        public static void Parse(NetPacket p)
        {
            // Debug types other than playerOutOfSync are ignored once their type byte has been
            // read.
            switch (((DebugPacket)p.ReadByte()))
            {
                case DebugPacket.playerOutOfSync:
                    PlayerOutOfSync(p);
                    break;
            }
        }

        private static void PlayerOutOfSync(NetPacket p)
        {
            string message = p.ReadString();
            MonoSingletonMultiScene<NetworkManager>.instance.HandleGenericError(message);
            Application.LoadLevel("testmainmenu");
        }
    }
}
