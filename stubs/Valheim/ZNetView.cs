// Stand-in for the game: ties an object to its saved data and delivers its remote calls locally.
using System;
using System.Collections.Generic;
using UnityEngine;

public class ZNetView : MonoBehaviour
{
    private static readonly Dictionary<ZDOID, ZNetView> ByZdo = new Dictionary<ZDOID, ZNetView>();
    private readonly Dictionary<string, Delegate> _rpcs = new Dictionary<string, Delegate>();
    private ZDO m_zdo;

    private void Awake()
    {
        m_zdo = ZDOMan.instance.CreateNewZDO(Utils.GetPrefabName(gameObject).GetStableHashCode());
        ByZdo[m_zdo.m_uid] = this;
    }

    private void OnDestroy() => ResetZDO();

    /// <summary>Drops the object's saved data at once, as destroying it through the scene does.</summary>
    public void ResetZDO()
    {
        if (m_zdo != null)
            ByZdo.Remove(m_zdo.m_uid);
        m_zdo = null;
    }

    public static ZNetView Find(ZDOID id) => ByZdo.TryGetValue(id, out ZNetView view) && view != null ? view : null;

    public ZDO GetZDO() => m_zdo;
    public bool IsValid() => m_zdo != null;
    public bool IsOwner() => m_zdo != null && m_zdo.IsOwner();

    public bool HasOwner() => m_zdo != null && m_zdo.GetOwner() != 0;
    public void ClaimOwnership() => m_zdo?.SetOwner(ZDOMan.GetSessionID());

    public void Register(string name, Action<long> handler) => _rpcs[name] = handler;
    public void Register<T>(string name, Action<long, T> handler) => _rpcs[name] = handler;
    public void Register<T, U>(string name, Action<long, T, U> handler) => _rpcs[name] = handler;

    public void InvokeRPC(string method, params object[] parameters) => InvokeRPC(ZDOMan.GetSessionID(), method, parameters);

    /// <summary>
    /// Unlike the game, where the first number names the peer the call is routed to, this stub runs
    /// the handler registered under that name at once and passes the number to it as the sender.
    /// </summary>
    public void InvokeRPC(long sender, string method, params object[] parameters)
    {
        if (!_rpcs.TryGetValue(method, out Delegate handler))
            return;
        var arguments = new object[parameters.Length + 1];
        arguments[0] = sender;
        Array.Copy(parameters, 0, arguments, 1, parameters.Length);
        handler.DynamicInvoke(arguments);
    }
}
