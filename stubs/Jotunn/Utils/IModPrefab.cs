// Replacement for Jotunn: IModPrefab, a prefab and the mod that added it.
using BepInEx;
using UnityEngine;

namespace Jotunn.Utils
{
    public interface IModPrefab
    {
        GameObject Prefab { get; }

        BepInPlugin SourceMod { get; }
    }
}
