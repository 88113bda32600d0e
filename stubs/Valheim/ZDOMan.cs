// Stand-in for the game: the store of saved objects on this peer, which is its own server.
using System.Collections.Generic;
using UnityEngine;

public class ZDOMan
{
    public static ZDOMan instance = new ZDOMan();
    private static long _session = 1L;
    private readonly Dictionary<ZDOID, ZDO> _zdos = new Dictionary<ZDOID, ZDO>();
    private uint _next;

    public static long GetSessionID() => _session;

    public ZDO CreateNewZDO(Vector3 position, int prefab)
    {
        var zdo = new ZDO(new ZDOID(_session, ++_next), prefab, position);
        zdo.SetOwner(_session);
        _zdos[zdo.m_uid] = zdo;
        return zdo;
    }

    public ZDO GetZDO(ZDOID id) => _zdos.TryGetValue(id, out ZDO zdo) ? zdo : null;

    public void DestroyZDO(ZDO zdo) => _zdos.Remove(zdo.m_uid);

    /// <summary>Sends an object to one peer; every peer here shares this store, so there is nothing to send.</summary>
    public void ForceSendZDO(long peer, ZDOID id)
    {
    }
}
