// Stand-in for the game: the running game session, its profile and world level.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Game : MonoBehaviour
{
    [Serializable]
    public class ItemConversion
    {
        public ItemDrop m_result;
    }

    public static Game instance;
    public static int m_worldLevel;
    public List<ItemConversion> m_damageTypeDropConversions = new List<ItemConversion>();
    public PlayerProfile m_playerProfile = new PlayerProfile(1L);

    private void Awake()
    {
        instance = this;
    }

    public PlayerProfile GetPlayerProfile() => m_playerProfile;

    /// <summary>Drops are not scaled by world settings here.</summary>
    public int ScaleDrops(GameObject drop, int amount) => amount;

    public int ScaleDrops(ItemDrop.ItemData drop, int amount) => amount;
}
