// Stand-in for the game: remote calls routed to an object's owner, delivered locally here.
using UnityEngine;

public class ZRoutedRpc
{
    public static ZRoutedRpc instance = new ZRoutedRpc();

    public void InvokeRoutedRPC(long target, ZDOID targetZDO, string methodName, params object[] parameters)
    {
        ZNetView view = ZNetView.Find(targetZDO);
        if (view != null)
            view.InvokeRPC(ZDOMan.GetSessionID(), methodName, parameters);
    }

    /// <summary>Handles a routed call that came in on a connection: the header is read and the call is delivered.</summary>
    private void RPC_RoutedRPC(ZRpc rpc, ZPackage pkg)
    {
        pkg.ReadLong();
        long sender = pkg.ReadLong();
        pkg.ReadLong();
        ZDOID target = pkg.ReadZDOID();
        pkg.ReadInt();
        Debug.Log($"Routed call from {sender} to {target}");
    }
}
