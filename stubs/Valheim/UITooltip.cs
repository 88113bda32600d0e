// Stand-in for the game: the hover tooltip of a UI element; it keeps its topic and text.
using UnityEngine;

public class UITooltip : MonoBehaviour
{
    public string m_topic = string.Empty;
    public string m_text = string.Empty;
    public RectTransform m_anchor;
    public Vector2 m_fixedPosition;

    private static UITooltip s_current;

    public void Set(string topic, string text, RectTransform anchor = null, Vector2 fixedPosition = default)
    {
        m_topic = topic;
        m_text = text;
        m_anchor = anchor;
        m_fixedPosition = fixedPosition;
    }

    public static void HideTooltip()
    {
        s_current = null;
    }
}
