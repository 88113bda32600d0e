/*
 * Get keeps one result for each Node.Key. On a miss it calls Grow, which copies the sprite's
 * region of its texture into a temporary render texture, reads that back into pixels, enlarges
 * small icons through Enlarge.By and then trims them with Trim. A Picture holds the pixels one row
 * after another, together with the width and height.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LorsaVel.TIMS;

// Item icons read back from the graphics card, enlarged when they are small and trimmed of the
// empty border round them.

internal class Picture
{
  public Color32[] Pixels;
  public int Width;
  public int Height;
}

internal static class SharpIcons
{
  private const int Enlarged = 4;

  /// <summary>
  /// Stores null results as well. Nothing here ever empties it.
  /// </summary>
  private static readonly Dictionary<string, Picture> Made = new();

  public static Picture Get(Node line)
  {
    if (!Made.TryGetValue(line.Key, out var picture))
    {
      try
      {
        // A node with no icon gives null without reading anything.
        picture = line.Icon ? Grow(line.Icon) : null;
      }
      catch (Exception error)
      {
        TimsPlugin.Log.LogWarning($"Could not read the icon of {line.Name}: {error.Message}");
      }

      // Remembered even when there is none or it could not be read, so a broken icon is tried
      // once rather than in every window the item appears in.
      Made[line.Key] = picture;
    }

    return picture;
  }

  // Copies the icon's part of its texture into a texture of its own size, reads that back and
  // enlarges it when it is no more than 128 pixels a side.
  private static Picture Grow(Sprite icon)
  {
    var bounds = icon.textureRect;
    var width = Mathf.RoundToInt(bounds.width);
    var height = Mathf.RoundToInt(bounds.height);
    var source = icon.texture;

    // Saved and put back in finally, because ReadPixels reads whichever render texture is active.
    var previous = RenderTexture.active;
    var small = RenderTexture.GetTemporary(width, height, 0, RenderTextureFormat.ARGB32);
    var read = new Texture2D(width, height, TextureFormat.RGBA32, false);

    Color32[] pixels;

    try
    {
      // The whole texture is handed over, never just the icon: the coordinates here are in the
      // texture's, which is not the icon's when several share one sheet.
      Graphics.Blit(source, small, new Vector2(bounds.width / source.width, bounds.height / source.height),
        new Vector2(bounds.x / source.width, bounds.y / source.height));

      RenderTexture.active = small;
      read.ReadPixels(new Rect(0f, 0f, width, height), 0, 0);
      pixels = read.GetPixels32();
    }
    finally
    {
      RenderTexture.active = previous;
      RenderTexture.ReleaseTemporary(small);
      UnityEngine.Object.Destroy(read);
    }

    // Icons up to 128 pixels on their longer side are enlarged four times, so 64×64 becomes
    // 256×256. A 200×100 icon keeps its size.
    var factor = Math.Max(width, height) > 128 ? 1 : Enlarged;
    return Trim(factor > 1 ? Enlarge.By(factor, pixels, width, height) : pixels,
      width * factor, height * factor);
  }

  // Cuts away the border of pixels that are all but transparent; null when nothing is left.
  internal static Picture Trim(Color32[] pixels, int width, int height)
  {
    // The bounds start reversed, so the first visible pixel sets all four of them. If right is
    // still below left, no pixel was found.
    var left = width;
    var right = -1;
    var lowest = height;
    var highest = -1;

    for (var i = 0; i < pixels.Length; i++)
    {
      // An alpha of 10 or less out of 255 counts as empty.
      if (pixels[i].a <= 10)
        continue;

      // The column is i % width and the row is i / width. In a 10-wide image, i = 23 is column 3
      // of row 2.
      left = Math.Min(left, i % width);
      right = Math.Max(right, i % width);
      lowest = Math.Min(lowest, i / width);
      highest = Math.Max(highest, i / width);
    }

    if (right < left)
      return null;

    var picture = new Picture { Width = right - left + 1, Height = highest - lowest + 1 };
    picture.Pixels = new Color32[picture.Width * picture.Height];

    for (var row = 0; row < picture.Height; row++)
      Array.Copy(pixels, (lowest + row) * width + left, picture.Pixels, row * picture.Width, picture.Width);

    return picture;
  }
}
