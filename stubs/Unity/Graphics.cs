// Stand-in for the Unity engine: Graphics.Blit, copying (nearest-sampled) pixels from a texture
// into a render texture with a scale and offset in texture coordinates.
namespace UnityEngine
{
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset)
        {
            Texture2D src = source as Texture2D;
            RenderTexture srcRt = source as RenderTexture;
            Color32[] pixels = (object)src != null ? src.m_pixels : (object)srcRt != null ? srcRt.m_pixels : null;
            if (pixels == null)
            {
                return;
            }
            int sw = source.width;
            int sh = source.height;
            for (int y = 0; y < dest.height; y++)
            {
                for (int x = 0; x < dest.width; x++)
                {
                    float u = offset.x + (x + 0.5f) / dest.width * scale.x;
                    float v = offset.y + (y + 0.5f) / dest.height * scale.y;
                    int sx = Mathf.Clamp((int)(u * sw), 0, sw - 1);
                    int sy = Mathf.Clamp((int)(v * sh), 0, sh - 1);
                    dest.m_pixels[y * dest.width + x] = pixels[sy * sw + sx];
                }
            }
        }
    }
}
