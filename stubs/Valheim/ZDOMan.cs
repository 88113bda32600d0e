// Stand-in for the game: makes the saved objects of this peer, owned by its session, which every
// peer here shares.

public class ZDOMan
{
    public static ZDOMan instance = new ZDOMan();
    private static long _session = 1L;
    private uint _next;

    public static long GetSessionID() => _session;

    public ZDO CreateNewZDO(int prefab)
    {
        var zdo = new ZDO(new ZDOID(_session, ++_next), prefab);
        zdo.SetOwner(_session);
        return zdo;
    }

    /// <summary>Sends an object to one peer; every peer here shares these objects, so there is nothing to send.</summary>
    public void ForceSendZDO(long peer, ZDOID id)
    {
    }
}
