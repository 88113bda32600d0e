// Stand-in for the game: a small fill bar (item durability on a slot).
using UnityEngine;

public class GuiBar : MonoBehaviour
{
    private float m_value = 1f;

    public void SetValue(float value)
    {
        m_value = Mathf.Clamp01(value);
    }

    public float GetValue()
    {
        return m_value;
    }
}
