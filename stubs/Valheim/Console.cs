// Stand-in for the game: the developer console window.
using UnityEngine;

public class Console : MonoBehaviour
{
    public static Console instance;

    public GameObject m_chatWindow;

    private void Awake()
    {
        instance = this;
    }

    public static bool IsVisible()
    {
        return instance != null && instance.m_chatWindow != null && instance.m_chatWindow.activeInHierarchy;
    }
}
