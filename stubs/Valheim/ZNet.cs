// Stand-in for the game: the network, here a server with no remote peers.
using System;
using System.Collections.Generic;
using UnityEngine;

public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    private static readonly DateTime Epoch = new DateTime(2000, 1, 1);
    private readonly List<ZNetPeer> m_peers = new List<ZNetPeer>();
    public readonly List<string> m_adminList = new List<string>();

    private void Awake()
    {
        instance = this;
    }

    public bool IsServer() => true;
    public bool IsDedicated() => false;
    public bool IsAdmin(string host) => m_adminList.Contains(host);
    public List<ZNetPeer> GetPeers() => m_peers;
    public ZNetPeer GetServerPeer() => null;
    public ZNetPeer GetPeer(long uid) => m_peers.Find(peer => peer.m_uid == uid);
    public DateTime GetTime() => Epoch.AddSeconds(Time.time);
    public double GetTimeSeconds() => Time.time;
}
