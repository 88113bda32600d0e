// Stand-in for the Unity engine: UnityEngine.SceneManagement. The plug-in only imports the
// namespace; one scene, nothing to manage.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
    }
}
