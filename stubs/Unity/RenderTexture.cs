// Stand-in for the Unity engine: RenderTexture, a texture the GPU draws into; here it holds
// pixels that Graphics.Blit fills and Texture2D.ReadPixels reads.
namespace UnityEngine
{
    public sealed class RenderTexture : Texture
    {
        internal Color32[] m_pixels;

        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_width = width;
            m_height = height;
            m_pixels = new Color32[width * height];
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            return new RenderTexture(width, height, depthBuffer, format);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
        }
    }
}
