// Stand-in for the game: the network. It is the server unless the host makes it a client, and then
// the host names which of its peers is the server.
using System;
using System.Collections.Generic;
using UnityEngine;

public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    private static readonly DateTime Epoch = new DateTime(2000, 1, 1);
    private readonly List<ZNetPeer> m_peers = new List<ZNetPeer>();
    public readonly List<string> m_adminList = new List<string>();
    public bool m_isServer = true;
    public long m_serverPeerUid;

    private void Awake()
    {
        instance = this;
    }

    public bool IsServer() => m_isServer;
    public bool IsAdmin(string host) => m_adminList.Contains(host);
    public List<ZNetPeer> GetPeers() => m_peers;
    public ZNetPeer GetServerPeer() => m_isServer ? null : GetPeer(m_serverPeerUid);
    public ZNetPeer GetPeer(long uid) => m_peers.Find(peer => peer.m_uid == uid);
    public DateTime GetTime() => Epoch.AddSeconds(Time.time);
}
