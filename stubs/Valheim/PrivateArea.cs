// Stand-in for the game: a ward, which keeps players who are not permitted out of its area.
using System.Collections.Generic;
using UnityEngine;

public class PrivateArea : MonoBehaviour
{
    private static List<PrivateArea> m_allAreas = new List<PrivateArea>();
    public float m_radius = 10f;
    private ZNetView m_nview;
    private Piece m_piece;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_piece = GetComponent<Piece>();
        m_allAreas.Add(this);
    }

    private void OnDestroy()
    {
        m_allAreas.Remove(this);
    }

    public void SetEnabled(bool enabled) => m_nview.GetZDO().Set(ZDOVars.s_enabled, enabled);

    private bool IsEnabled() => m_nview != null && m_nview.IsValid() && m_nview.GetZDO().GetBool(ZDOVars.s_enabled);

    private bool IsInside(Vector3 point, float radius) => Utils.DistanceXZ(transform.position, point) < m_radius + radius;

    /// <summary>Adds a player to the ward's permitted list, kept on its saved data.</summary>
    public void AddPermitted(long playerID, string playerName)
    {
        ZDO zdo = m_nview.GetZDO();
        int count = zdo.GetInt(ZDOVars.s_permitted);
        zdo.Set("pu_id" + count, playerID);
        zdo.Set("pu_name" + count, playerName);
        zdo.Set(ZDOVars.s_permitted, count + 1);
    }

    private bool IsPermitted(long playerID)
    {
        ZDO zdo = m_nview.GetZDO();
        int count = zdo.GetInt(ZDOVars.s_permitted);
        for (int i = 0; i < count; i++)
        {
            if (zdo.GetLong("pu_id" + i) == playerID)
                return true;
        }
        return false;
    }

    /// <summary>Whether the local player may act at the point: every enabled ward over it must be theirs or permit them.</summary>
    public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false)
    {
        long player = Game.instance.GetPlayerProfile().GetPlayerID();
        foreach (PrivateArea area in m_allAreas)
        {
            if (area != null && area.IsEnabled() && area.IsInside(point, radius)
                && area.m_piece.GetCreator() != player && !area.IsPermitted(player))
                return false;
        }
        return true;
    }
}
