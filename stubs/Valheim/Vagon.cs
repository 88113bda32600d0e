// Stand-in for the game: Vagon, a cart; in use while a player pulls it.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Vagon : MonoBehaviour
{
    [Serializable]
    public class LoadData
    {
        public GameObject m_gameobject;
    }

    public Container m_container;
    public Transform m_attachPoint;
    public Collider m_slipperyCollider;
    public GameObject m_deepSnowWalkObj;
    public List<LoadData> m_loadVis = new List<LoadData>();
    public bool m_attached;

    public bool InUse() => m_attached;
}
