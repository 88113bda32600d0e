// Stand-in for the game: forwards pointer presses on a UI element to callbacks.
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class UIInputHandler : MonoBehaviour, IPointerClickHandler
{
    public Action<UIInputHandler> m_onLeftClick;
    public Action<UIInputHandler> m_onLeftDown;
    public Action<UIInputHandler> m_onRightClick;

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData != null && eventData.button == PointerEventData.InputButton.Right)
        {
            m_onRightClick?.Invoke(this);
            return;
        }
        m_onLeftDown?.Invoke(this);
        m_onLeftClick?.Invoke(this);
    }
}
