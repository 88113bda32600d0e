// Stand-in for the game: the on-screen message area; it keeps the messages shown so a run can read them.
using System.Collections.Generic;
using UnityEngine;

public class MessageHud : MonoBehaviour
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2
    }

    public static MessageHud instance;

    /// <summary>Every message shown, oldest first.</summary>
    public readonly List<string> m_shown = new List<string>();

    /// <summary>The text of the last message shown, or null.</summary>
    public string m_lastMessage;

    public MessageType m_lastType;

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

    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null)
    {
        string shown = Localization.instance != null ? Localization.instance.Localize(text) : text;
        if (amount > 1)
        {
            shown += " x" + amount;
        }
        m_lastMessage = shown;
        m_lastType = type;
        m_shown.Add(shown);
    }
}
