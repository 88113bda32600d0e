// Stand-in for the Unity engine: Camera, a behaviour at a transform; nothing is drawn.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public static Camera main
        {
            get { Camera[] all = Object.FindObjectsByType<Camera>(FindObjectsSortMode.None); return all.Length > 0 ? all[0] : null; }
        }

    }
}
