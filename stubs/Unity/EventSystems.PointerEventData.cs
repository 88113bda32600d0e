// Stand-in for the Unity engine: UnityEngine.EventSystems.PointerEventData, what a pointer handler is
// told: which button, where the pointer is and where it was pressed.
namespace UnityEngine.EventSystems
{
    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public InputButton button { get; set; }

        // Screen position of the pointer now.
        public Vector2 position { get; set; }

        // Screen position where the button went down.
        public Vector2 pressPosition { get; set; }

        // Wheel movement, read by ScrollRect.OnScroll.
        public Vector2 scrollDelta { get; set; }

        // The camera of the canvas pressed on; null for a screen-space overlay canvas.
        public Camera pressEventCamera { get; set; }
    }
}
