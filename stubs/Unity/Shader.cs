// Stand-in for the Unity engine: Shader, found by name; every name is found and supported.
namespace UnityEngine
{
    public sealed class Shader : Object
    {
        public bool isSupported
        {
            get { return true; }
        }

        public static Shader Find(string name)
        {
            Shader s = new Shader();
            s.name = name;
            return s;
        }
    }
}
