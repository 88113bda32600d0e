// Stand-in for the game: Vagon, a cart; in use while a player pulls it.
using UnityEngine;

public class Vagon : MonoBehaviour
{
    public Container m_container;
    public bool m_attached;

    public bool InUse() => m_attached;
}
