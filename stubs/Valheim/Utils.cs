// Stand-in for the game: small helpers the add-on calls.
using UnityEngine;

public static class Utils
{
    /// <summary>The prefab's name: an instance's name without the "(Clone)" that copying adds.</summary>
    public static string GetPrefabName(GameObject gameObject) => GetPrefabName(gameObject.name);

    public static string GetPrefabName(string name)
    {
        int clone = name.IndexOf("(Clone)", System.StringComparison.Ordinal);
        return clone >= 0 ? name.Substring(0, clone) : name;
    }

    public static float DistanceXZ(Vector3 a, Vector3 b)
    {
        float x = a.x - b.x, z = a.z - b.z;
        return Mathf.Sqrt(x * x + z * z);
    }

    public static Camera GetMainCamera() => Camera.main;
}
