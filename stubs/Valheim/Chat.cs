// Stand-in for the game: the chat window; its focus says whether the player is typing.
using UnityEngine;

public class Chat : MonoBehaviour
{
    public static Chat instance;

    /// <summary>Whether the chat input is open; a run can set it.</summary>
    public bool m_focused;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public bool HasFocus()
    {
        return m_focused;
    }
}
