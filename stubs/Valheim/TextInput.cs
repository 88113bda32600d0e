// Stand-in for the game: the text entry dialog (sign texts and the like).
using UnityEngine;

public class TextInput : MonoBehaviour
{
    public static TextInput instance;

    public GameObject m_panel;

    private void Awake()
    {
        instance = this;
    }

    public static bool IsVisible()
    {
        return instance != null && instance.m_panel != null && instance.m_panel.activeInHierarchy;
    }
}
