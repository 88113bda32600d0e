using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace LorsaVel.TIMS;

/// <summary>
/// Hands a private chest's ownership over to the player whose station pulls from it, so the station
/// can take items from a chest it holds.
/// </summary>
internal static class Deliveries
{
    /// <summary>What a chest's owner is asked on, so a station can hand it over.</summary>
    private const string Request = "TIMS_RequestDelivery";

    /// <summary>How long after asking the chest is still waited for.</summary>
    private const float Patience = 8;

    /// <summary>How long before a chest may be asked for again.</summary>
    private const float Retry = 60;

    /// <summary>When each chest was last asked for.</summary>
    private static readonly Dictionary<Container, float> Asked = new Dictionary<Container, float>();

    /// <summary>The player a chest is kept for, 0 when anyone may use it.</summary>
    public static long OwnerOf(Container chest)
    {
        Piece piece = chest.m_privacy == Container.PrivacySetting.Private ? chest.GetComponent<Piece>() : null;

        return piece != null ? piece.GetCreator() : 0;
    }

    /// <summary>
    /// Takes the chest when nobody holds it, or else asks its holder for it, and says whether it is
    /// worth waiting for.
    /// </summary>
    public static bool Ask(Container chest)
    {
        Asked.Keys.Where(known => known == null).ToList().ForEach(gone => Asked.Remove(gone));

        ZDO zdo = ChestRules.Save(chest);

        if (zdo == null)
        {
            return false;
        }

        if (!zdo.HasOwner())
        {
            zdo.SetOwner(ZDOMan.GetSessionID());
            return true;
        }

        if (Asked.TryGetValue(chest, out float asked) && Time.time - asked < Retry)
        {
            return Time.time - asked < Patience;
        }

        Asked[chest] = Time.time;
        ZRoutedRpc.instance.InvokeRoutedRPC(zdo.GetOwner(), zdo.m_uid, Request);

        return true;
    }

    /// <summary>Sends the chest's ZDO to the asking player and lets go of it, unless it is busy or needed here.</summary>
    private static void HandOver(Container chest, long asker)
    {
        ZDO zdo = chest != null ? ChestRules.Save(chest) : null;

        if (zdo == null || !zdo.IsOwner() || chest.IsInUse() ||
            (chest.m_wagon != null && chest.m_wagon.InUse()) ||
            OwnerOf(chest) == 0 || !TimsPlugin.AutoPull.Value || !Supplies.IsUsed(chest, zdo, Use.Pull))
        {
            return;
        }

        ZDOMan.instance.ForceSendZDO(asker, zdo.m_uid);
        zdo.SetOwner(asker);
    }

    [HarmonyPatch(typeof(Container), "Awake")]
    private static class Container_Awake
    {
        private static void Postfix(Container __instance, ZNetView ___m_nview)
        {
            if (___m_nview != null && ___m_nview.GetZDO() != null && __instance.m_privacy == Container.PrivacySetting.Private)
            {
                ___m_nview.Register(Request, (long asker) => HandOver(__instance, asker));
            }
        }
    }
}
