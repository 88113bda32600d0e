// Stand-in for the game: DropTable, weighted item drops of a chest, tree, rock or spawner.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class DropTable
{
    [Serializable]
    public struct DropData
    {
        public GameObject m_item;
        public float m_weight;
    }

    public List<DropData> m_drops = new List<DropData>();
    public float m_dropChance = 1f;
}
