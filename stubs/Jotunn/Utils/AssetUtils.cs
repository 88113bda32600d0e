// Replacement for Jotunn: AssetUtils.LoadImage, decoding PNG (or other image) bytes with
// StbImageSharp into a texture of the engine stand-in, which takes the image's size.
using StbImageSharp;
using UnityEngine;

namespace Jotunn.Utils
{
    public static class AssetUtils
    {
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            if (tex == null || data == null || data.Length == 0)
            {
                return false;
            }
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
            }
            catch (System.Exception)
            {
                return false;
            }
            tex.LoadRgba(image.Width, image.Height, image.Data);
            return true;
        }
    }
}
