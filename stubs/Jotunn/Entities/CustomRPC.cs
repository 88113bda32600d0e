// Replacement for Jotunn: CustomRPC, a named mod message with one handler for the server side and
// one for the client side, each run as a coroutine. Packages are delivered locally: a package sent
// to the server (this process's own id when it is the server, the server peer's id when it is a
// client) goes to the server handler with this process's id as sender; a package sent to any other
// id goes to the client handler, with the server's id as sender. Each delivery reads a fresh copy.
using System.Collections;
using System.Collections.Generic;
using BepInEx;
using Jotunn.Managers;

namespace Jotunn.Entities
{
    public class CustomRPC
    {
        public delegate IEnumerator CoroutineHandler(long sender, ZPackage package);

        private readonly CoroutineHandler _onServerReceive;
        private readonly CoroutineHandler _onClientReceive;

        internal CustomRPC(BepInPlugin sourceMod, string name, CoroutineHandler serverReceive, CoroutineHandler clientReceive)
        {
            SourceMod = sourceMod;
            Name = name;
            _onServerReceive = serverReceive;
            _onClientReceive = clientReceive;
        }

        public BepInPlugin SourceMod { get; }

        public string Name { get; }

        public void SendPackage(long target, ZPackage package)
        {
            ZNet net = ZNet.instance;
            if (net == null || package == null)
            {
                return;
            }
            long own = ZDOMan.GetSessionID();
            ZNetPeer serverPeer = net.GetServerPeer();
            bool toServer = net.IsServer() ? target == own : serverPeer != null && target == serverPeer.m_uid;
            if (toServer)
            {
                Deliver(_onServerReceive, own, package);
            }
            else
            {
                Deliver(_onClientReceive, net.IsServer() ? own : serverPeer?.m_uid ?? 0L, package);
            }
        }

        public void SendPackage(List<ZNetPeer> peers, ZPackage package)
        {
            foreach (ZNetPeer peer in peers.ToArray())
            {
                SendPackage(peer.m_uid, package);
            }
        }

        private static void Deliver(CoroutineHandler handler, long sender, ZPackage package)
        {
            if (handler != null)
            {
                NetworkManager.Instance.Run(handler(sender, new ZPackage(package.GetArray())));
            }
        }
    }
}
