// Stand-in for the game: the prefabs that can be spawned, and the destruction of networked objects.
using System.Collections.Generic;
using UnityEngine;

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();

    private void Awake()
    {
        instance = this;
    }

    public GameObject GetPrefab(string name) => m_prefabs.Find(prefab => prefab != null && prefab.name == name);

    public GameObject GetPrefab(int hash) => m_prefabs.Find(prefab => prefab != null && prefab.name.GetStableHashCode() == hash);

    /// <summary>Destroys an object; its view loses its saved data at once, before the object goes.</summary>
    public void Destroy(GameObject go)
    {
        go.GetComponent<ZNetView>()?.ResetZDO();
        Object.Destroy(go);
    }
}
