// Stand-in for the game: CraftingStation, a workbench; every one loaded is kept in a private static
// list, and its build range marks the area it covers.
using System.Collections.Generic;
using UnityEngine;

public class CraftingStation : MonoBehaviour
{
    private static List<CraftingStation> m_allStations = new List<CraftingStation>();

    public string m_name = "";
    public GameObject m_areaMarker;
    public float m_rangeBuild = 10f;
    public float m_useDistance = 2f;

    private void Awake()
    {
        m_allStations.Add(this);
    }

    private void OnDestroy()
    {
        m_allStations.Remove(this);
    }

    public float GetStationBuildRange()
    {
        return m_rangeBuild;
    }

    /// <summary>
    /// No extensions are modelled, so every station is at its base level.
    /// </summary>
    public int GetLevel()
    {
        return 1;
    }

    public bool InUseDistance(Humanoid human)
    {
        return Vector3.Distance(human.transform.position, transform.position) < m_useDistance;
    }

    public static CraftingStation HaveBuildStationInRange(string name, Vector3 point)
    {
        foreach (CraftingStation station in m_allStations)
        {
            if (station != null && station.m_name == name && Vector3.Distance(station.transform.position, point) < station.GetStationBuildRange())
            {
                return station;
            }
        }
        return null;
    }

    public static CraftingStation FindClosestStationInRange(string name, Vector3 point, float range)
    {
        CraftingStation closest = null;
        float best = float.MaxValue;
        foreach (CraftingStation station in m_allStations)
        {
            if (station == null || station.m_name != name)
            {
                continue;
            }
            float distance = Vector3.Distance(station.transform.position, point);
            if (distance < range && distance < best)
            {
                closest = station;
                best = distance;
            }
        }
        return closest;
    }
}
