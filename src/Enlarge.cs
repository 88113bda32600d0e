/*
 * Scales a straight-alpha RGBA image up by a whole-number factor while keeping its outline crisp.
 * Colours are first premultiplied by alpha. Smooth then softens only the pixels on a transparency
 * edge, and two Catmull-Rom passes widen the rows and then stretch the columns. At the end alpha
 * is divided back out, and alpha is pushed through a steep curve between Outside and Inside so the
 * soft resampled edge turns hard.
 */
using System;
using UnityEngine;

namespace LorsaVel.TIMS
{
    internal static class Enlarge
    {
        /// <summary>
        /// Reads from as width*height pixels row by row and returns wide*tall pixels in the same
        /// layout. With times 1 the weights come out 0, 1, 0, 0, so only the edge smoothing and the
        /// alpha curve change the image.
        /// </summary>
        public static Color32[] By(int times, Color32[] from, int width, int height)
        {
            int wide = width * times;
            int tall = height * times;
            Vector4[] standing = new Vector4[from.Length];
            for (int at = 0; at < from.Length; at++)
            {
                // Premultiplying keeps the colour of transparent pixels out of the blends below.
                float cover = from[at].a / 255f;
                standing[at] = new Vector4(from[at].r * cover, from[at].g * cover, from[at].b * cover, cover);
            }
            Smooth(standing, width, height);
            Vector4[] across = new Vector4[wide * height];
            for (int x = 0; x < wide; x++)
            {
                Weigh(x, times, out int left, out float k0, out float k1, out float k2, out float k3);
                int a = Within(left - 1, width);
                int b = Within(left, width);
                int c = Within(left + 1, width);
                int d = Within(left + 2, width);
                for (int row = 0; row < height; row++)
                {
                    int rest = row * width;
                    across[row * wide + x] = standing[rest + a] * k0 + standing[rest + b] * k1 + standing[rest + c] * k2 + standing[rest + d] * k3;
                }
            }
            Color32[] result = new Color32[wide * tall];
            for (int y = 0; y < tall; y++)
            {
                Weigh(y, times, out int bottom, out float w0, out float w1, out float w2, out float w3);
                int p = Within(bottom - 1, height) * wide;
                int q = Within(bottom, height) * wide;
                int r = Within(bottom + 1, height) * wide;
                int s = Within(bottom + 2, height) * wide;
                for (int x = 0; x < wide; x++)
                {
                    Vector4 sum = across[p + x] * w0 + across[q + x] * w1 + across[r + x] * w2 + across[s + x] * w3;
                    // Dividing by alpha undoes the premultiply, and near-zero alpha divides by 1
                    // so the colour cannot blow up.
                    float hue = sum.w > 0.001f ? sum.w : 1f;
                    // Alpha at or below 0.3 becomes 0 and at or above 0.5 becomes 255, with a
                    // smoothstep between: 0.4 gives a fade of 0.5 and a byte of 128.
                    float fade = Math.Max(0f, Math.Min(1f, (sum.w - Outside) / (Inside - Outside)));
                    result[y * wide + x] = new Color32(Colour(sum.x / hue), Colour(sum.y / hue), Colour(sum.z / hue), Colour(fade * fade * (3f - 2f * fade) * 255f));
                }
            }
            return result;
        }

        private const float Outside = 0.3f;
        private const float Inside = 0.5f;

        /// <summary>
        /// Blends each pixel with a 1-2-1 by 1-2-1 kernel in sixteenths, reading from a copy so
        /// blended pixels do not feed their neighbours. Taps past the border count as fully
        /// transparent. The blend is written only where the nine alphas spread by more than
        /// Outside, so flat regions keep their detail.
        /// </summary>
        private static void Smooth(Vector4[] picture, int width, int height)
        {
            Vector4[] before = (Vector4[])picture.Clone();
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Vector4 smooth = Vector4.zero;
                    float low = 1f;
                    float high = 0f;
                    for (int tap = 0; tap < 9; tap++)
                    {
                        int along = tap % 3 - 1;
                        int across = tap / 3 - 1;
                        int column = x + along;
                        int row = y + across;
                        Vector4 subject = column < 0 || row < 0 || column >= width || row >= height ? Vector4.zero : before[row * width + column];
                        smooth += subject * ((2 - Math.Abs(along)) * (2 - Math.Abs(across)) / 16f);
                        low = Math.Min(low, subject.w);
                        high = Math.Max(high, subject.w);
                    }
                    if (high - low > Outside)
                    {
                        picture[y * width + x] = smooth;
                    }
                }
            }
        }

        // The Catmull-Rom weights.
        private static void Weigh(int at, int times, out int first, out float a, out float b, out float c, out float d)
        {
            // Maps an output pixel's centre back to source space. With times 4, output 5 gives
            // 0.875, so first is 0, k is 0.875, and the taps run from source -1 to 2.
            float from = (at + 0.5f) / times - 0.5f;
            first = (int)Math.Floor(from);
            float k = from - first;
            a = ((-0.5f * k + 1f) * k - 0.5f) * k;
            b = (1.5f * k - 2.5f) * k * k + 1f;
            c = ((-1.5f * k + 2f) * k + 0.5f) * k;
            d = (0.5f * k - 0.5f) * k * k;
        }

        /// <summary>
        /// Clamping repeats the edge pixels for taps that fall outside the image.
        /// </summary>
        private static int Within(int at, int size) => Math.Max(0, Math.Min(size - 1, at));

        /// <summary>
        /// Rounds and clamps, since Catmull-Rom weights can overshoot below 0 or above 255.
        /// </summary>
        private static byte Colour(float value) => (byte)Math.Max(0f, Math.Min(255f, value + 0.5f));
    }
}
