// Stand-in for the Unity engine: RectTransform, a Transform with anchors, pivot and size inside
// its parent's rectangle. Plain maths: the rectangle follows from the parent's rectangle, the
// anchors and sizeDelta; localPosition follows from anchoredPosition.
using System;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        private Vector2 m_anchorMin = new Vector2(0.5f, 0.5f);
        private Vector2 m_anchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 m_pivot = new Vector2(0.5f, 0.5f);
        private Vector2 m_sizeDelta = new Vector2(100f, 100f);
        private Vector2 m_anchoredPosition = Vector2.zero;

        public enum Axis
        {
            Horizontal,
            Vertical
        }

        /// <summary>
        /// Unity passes this to SetInsetAndSizeFromParentEdge, which this stub does not have, so
        /// the enum is only declared.
        /// </summary>
        public enum Edge
        {
            Left,
            Right,
            Top,
            Bottom
        }

        public Vector2 anchorMin
        {
            get { return m_anchorMin; }
            set { m_anchorMin = value; }
        }

        public Vector2 anchorMax
        {
            get { return m_anchorMax; }
            set { m_anchorMax = value; }
        }

        public Vector2 pivot
        {
            get { return m_pivot; }
            set { m_pivot = value; }
        }

        public Vector2 sizeDelta
        {
            get { return m_sizeDelta; }
            set { m_sizeDelta = value; }
        }

        public Vector2 anchoredPosition
        {
            get { return m_anchoredPosition; }
            set { m_anchoredPosition = value; }
        }

        private Rect ParentRect()
        {
            RectTransform p = m_parent as RectTransform;
            return p != null ? p.rect : new Rect(0f, 0f, 0f, 0f);
        }

        /// The rectangle in local space, the pivot at the origin.
        public Rect rect
        {
            get
            {
                Rect pr = ParentRect();
                Vector2 size = Vector2.Scale(pr.size, m_anchorMax - m_anchorMin) + m_sizeDelta;
                return new Rect(-m_pivot.x * size.x, -m_pivot.y * size.y, size.x, size.y);
            }
        }

        /// Where anchoredPosition is measured from, in the parent's local space.
        private Vector2 AnchorReference()
        {
            Rect pr = ParentRect();
            Vector2 anchor = m_anchorMin + Vector2.Scale(m_anchorMax - m_anchorMin, m_pivot);
            return pr.min + Vector2.Scale(pr.size, anchor);
        }

        public override Vector3 localPosition
        {
            get
            {
                Vector2 p = AnchorReference() + m_anchoredPosition;
                return new Vector3(p.x, p.y, m_localPosition.z);
            }
            set
            {
                m_anchoredPosition = new Vector2(value.x, value.y) - AnchorReference();
                m_localPosition = new Vector3(0f, 0f, value.z);
            }
        }

        public Vector2 offsetMin
        {
            get { return m_anchoredPosition - Vector2.Scale(m_sizeDelta, m_pivot); }
            set
            {
                Vector2 change = value - offsetMin;
                m_sizeDelta -= change;
                m_anchoredPosition += Vector2.Scale(change, Vector2.one - m_pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return m_anchoredPosition + Vector2.Scale(m_sizeDelta, Vector2.one - m_pivot); }
            set
            {
                Vector2 change = value - offsetMax;
                m_sizeDelta += change;
                m_anchoredPosition += Vector2.Scale(change, m_pivot);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            Vector2 d = m_sizeDelta;
            d[i] = size - ParentRect().size[i] * (m_anchorMax[i] - m_anchorMin[i]);
            m_sizeDelta = d;
        }

    }
}
