// Stand-in for the Unity engine: UnityEngine.UI.Scrollbar; it holds its direction, handle, value and size.
namespace UnityEngine.UI
{
    /// <summary>
    /// Unlike Unity's, this Scrollbar only clamps and stores value and size, with no handle update
    /// or onValueChanged.
    /// </summary>
    public class Scrollbar : Selectable
    {
        public enum Direction
        {
            LeftToRight,
            RightToLeft,
            BottomToTop,
            TopToBottom
        }

        private RectTransform m_HandleRect;
        private Direction m_Direction = Direction.LeftToRight;
        private float m_Value;
        private float m_Size = 0.2f;

        public RectTransform handleRect
        {
            get { return m_HandleRect; }
            set { m_HandleRect = value; }
        }

        public Direction direction
        {
            get { return m_Direction; }
            set { m_Direction = value; }
        }

        public float value
        {
            get { return m_Value; }
            set { m_Value = Mathf.Clamp01(value); }
        }

        public float size
        {
            get { return m_Size; }
            set { m_Size = Mathf.Clamp01(value); }
        }
    }
}
