// Stand-in for the Unity engine: UnityEngine.UI.ScrollRect. It holds its settings, and a wheel turn
// (OnScroll) moves the content, clamped to the viewport when the movement type is Clamped, and
// reports the new normalized position through onValueChanged.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, IScrollHandler
    {
        public enum MovementType
        {
            Unrestricted,
            Elastic,
            Clamped
        }

        public enum ScrollbarVisibility
        {
            Permanent,
            AutoHide,
            AutoHideAndExpandViewport
        }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        private RectTransform m_Content;
        private RectTransform m_Viewport;
        private bool m_Horizontal = true;
        private bool m_Vertical = true;
        private MovementType m_MovementType = MovementType.Elastic;
        private bool m_Inertia = true;
        private float m_ScrollSensitivity = 1f;
        private Scrollbar m_VerticalScrollbar;
        private ScrollbarVisibility m_VerticalScrollbarVisibility;
        private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        public RectTransform content
        {
            get { return m_Content; }
            set { m_Content = value; }
        }

        public RectTransform viewport
        {
            get { return m_Viewport; }
            set { m_Viewport = value; }
        }

        public bool horizontal
        {
            get { return m_Horizontal; }
            set { m_Horizontal = value; }
        }

        public bool vertical
        {
            get { return m_Vertical; }
            set { m_Vertical = value; }
        }

        public MovementType movementType
        {
            get { return m_MovementType; }
            set { m_MovementType = value; }
        }

        public bool inertia
        {
            get { return m_Inertia; }
            set { m_Inertia = value; }
        }

        public float scrollSensitivity
        {
            get { return m_ScrollSensitivity; }
            set { m_ScrollSensitivity = value; }
        }

        public Scrollbar verticalScrollbar
        {
            get { return m_VerticalScrollbar; }
            set { m_VerticalScrollbar = value; }
        }

        public ScrollbarVisibility verticalScrollbarVisibility
        {
            get { return m_VerticalScrollbarVisibility; }
            set { m_VerticalScrollbarVisibility = value; }
        }

        public ScrollRectEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        private RectTransform ViewRect
        {
            get { return m_Viewport != null ? m_Viewport : (RectTransform)transform; }
        }

        // How far the content can move on each axis beyond where it fits (never negative).
        private Vector2 Reach
        {
            get
            {
                Rect view = ViewRect.rect;
                Rect inside = m_Content.rect;
                return new Vector2(Mathf.Max(0f, inside.width - view.width), Mathf.Max(0f, inside.height - view.height));
            }
        }

        // 0 to 1 on each axis: x is 0 at the left end, y is 1 at the top. The content is taken to
        // start at the viewport's top-left corner, as it does when both are anchored there.
        public Vector2 normalizedPosition
        {
            get
            {
                Vector2 reach = Reach;
                Vector2 at = m_Content.anchoredPosition;
                float x = reach.x > 0f ? -at.x / reach.x : 0f;
                float y = reach.y > 0f ? 1f - at.y / reach.y : 1f;
                return new Vector2(x, y);
            }
        }

        public virtual void OnScroll(PointerEventData data)
        {
            if (!isActiveAndEnabled || m_Content == null)
            {
                return;
            }

            Vector2 delta = data.scrollDelta;
            // A wheel turned up (positive y) moves the view towards the top of the content.
            delta.y *= -1f;
            if (m_Vertical && !m_Horizontal)
            {
                if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
                {
                    delta.y = delta.x;
                }
                delta.x = 0f;
            }
            if (m_Horizontal && !m_Vertical)
            {
                if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x))
                {
                    delta.x = delta.y;
                }
                delta.y = 0f;
            }

            Vector2 before = m_Content.anchoredPosition;
            Vector2 position = before + delta * m_ScrollSensitivity;
            if (m_MovementType == MovementType.Clamped)
            {
                Vector2 reach = Reach;
                position.x = Mathf.Clamp(position.x, -reach.x, 0f);
                position.y = Mathf.Clamp(position.y, 0f, reach.y);
            }
            if (position != before)
            {
                m_Content.anchoredPosition = position;
                m_OnValueChanged.Invoke(normalizedPosition);
            }
        }
    }
}
