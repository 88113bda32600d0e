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
}
