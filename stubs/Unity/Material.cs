// Stand-in for the Unity engine: Material, a shader with a texture and named values it holds.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private Dictionary<string, float> m_floats = new Dictionary<string, float>();
        private HashSet<string> m_keywords = new HashSet<string>();
        private Dictionary<string, string> m_tags = new Dictionary<string, string>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        /// <summary>
        /// Unlike Unity's copy constructor, this one does not copy mainTextureScale or
        /// mainTextureOffset, so the copy starts at scale one and offset zero.
        /// </summary>
        public Material(Material source)
        {
            shader = source.shader;
            mainTexture = source.mainTexture;
            color = source.color;
            renderQueue = source.renderQueue;
            name = source.name;
            m_floats = new Dictionary<string, float>(source.m_floats);
            m_keywords = new HashSet<string>(source.m_keywords);
            m_tags = new Dictionary<string, string>(source.m_tags);
        }

        public Shader shader { get; set; }
        public Texture mainTexture { get; set; }
        public Color color { get; set; } = Color.white;
        public int renderQueue { get; set; }
        public Vector2 mainTextureScale { get; set; } = Vector2.one;
        public Vector2 mainTextureOffset { get; set; }
        public string[] shaderKeywords => new List<string>(m_keywords).ToArray();

        public void SetFloat(string name, float value)
        {
            m_floats[name] = value;
        }

        public float GetFloat(string name)
        {
            float v;
            return m_floats.TryGetValue(name, out v) ? v : 0f;
        }

        public void EnableKeyword(string keyword)
        {
            m_keywords.Add(keyword);
        }

        public void SetOverrideTag(string tag, string val)
        {
            m_tags[tag] = val;
        }

    }
}
