/*
 * Builds a board's pixel colours as a wooden frame, a dark groove and a lighter middle. Each is
 * shaded by a repeatable hash, so the same pixel always gets the same grain. When a picture is
 * given, it is scaled, centred and blended over the wood. A dark outline is mixed into the wood
 * where the picture lies close but does not fully cover a pixel.
 */
using System;
using System.Linq;
using UnityEngine;

namespace LorsaVel.TIMS
{
	/// <summary>What decorates a board: a wooden frame and groove around a plain wooden middle.</summary>
	internal static class BoardPaint
	{
		public const float PerMeter = 640;

		/// <summary>
		/// Widths in pixels of the frame band, the groove band inside it, and each plank the grain
		/// is split into.
		/// </summary>
		private const int Frame = 11, Groove = 3, Block = 11;
		private const int Long = 5;
		private const float Outline = 2f;
		private const float OutlineStrength = 0.7f;
		private static readonly Color32 Line = new Color32(10, 7, 5, 255);

		// Twelve directions around a circle, used to look for the emblem near a point.
		private static readonly Vector2[] Around = Enumerable.Range(0, 12).Select(i => new Vector2((float)Math.Cos(i * Math.PI / 6), (float)Math.Sin(i * Math.PI / 6))).ToArray();

		/// <summary>Wood with a frame and a groove, with an emblem drawn on it when given.</summary>
		public static Color32[] Paint(int width, int height, Picture picture, float icon, float iconX, float iconY)
		{
			var paint = new Color32[width * height];

			// A frame around the edges, a groove inside it, and plain wood in the middle.
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					int across = Math.Min(x, width - 1 - x), along = Math.Min(y, height - 1 - y);
					int frame = Math.Min(across, along);
					bool turn = across < along;
					// across and along are the distances to the nearest side and to the nearest
					// top or bottom edge. When a side is closer, the coordinates swap, so the side
					// pieces get grain running up and down. Example: in a 100 by 50 board, pixel
					// (3, 20) has frame 3 and turn set.
					paint[y * width + x] = frame < Frame ? Wood(turn ? y : x, turn ? x : y, 128, 80, 42, 0.12f) :
						frame < Frame + Groove ? Wood(x, y, 38, 25, 16, 0.1f) : Wood(x, y, 74, 51, 33, 0.11f);
				}
			}

			if (picture != null)
				Add(paint, width, height, picture, icon, iconX, iconY);

			return paint;
		}

		/// <summary>Draws a picture whose longer side spans the given size, centred on the given point, with a dark outline.</summary>
		private static void Add(Color32[] paint, int width, int height, Picture picture, float size, float middleX, float middleY)
		{
			// pixels is picture pixels per board pixel: a 128 by 64 picture at size 32 gives 4, so
			// it covers 32 by 16 board pixels and left sits 16 left of the middle.
			float pixels = Math.Max(picture.Width, picture.Height) / size;
			float left = middleX - picture.Width / pixels / 2, bottom = middleY - picture.Height / pixels / 2;

			// top is the last column drawn; the box reaches Outline pixels past the picture on
			// each side and is clamped to the board.
			int top = Math.Min(width - 1, (int)Math.Ceiling(left + picture.Width / pixels + Outline));
			for (int y = Math.Min(height - 1, (int)Math.Ceiling(bottom + picture.Height / pixels + Outline)), x; y >= Math.Max(0, (int)Math.Floor(bottom - Outline)); y--)
			{
				for (x = Math.Max(0, (int)Math.Floor(left - Outline)); x <= top; x++)
				{
					float red = 0, green = 0, blue = 0, solid = 0;
					// Four samples on a two by two grid inside the pixel smooth the picture's
					// edges; the minus 0.5 lines up with picture pixel centres.
					for (int i = 0; i < 4; i++)
						Look(picture, (x + 0.25f + (i & 1) * 0.5f - left) * pixels - 0.5f, (y + 0.25f + (i >> 1) * 0.5f - bottom) * pixels - 0.5f, ref red, ref green, ref blue, ref solid);

					// Look returns colour already weighted by alpha, so clear is the share of wood
					// still showing: 0 when all four samples are opaque, 1 when none are.
					float clear = 1 - solid / 4;
					// The outline is looked for only where wood shows, Outline board pixels away
					// from the pixel centre, converted into picture pixels.
					float near = clear > 0 ? Near(picture, (x + 0.5f - left) * pixels - 0.5f, (y + 0.5f - bottom) * pixels - 0.5f, Outline * pixels) : 0;
					var wood = Between(paint[y * width + x], Line, near * OutlineStrength);

					paint[y * width + x] = new Color32(Colour(wood.r * clear + red / 4), Colour(wood.g * clear + green / 4), Colour(wood.b * clear + blue / 4), 255);
				}
			}
		}

		/// <summary>How solid the emblem is at the given distance around a point, from 0 to 1.</summary>
		private static float Near(Picture picture, float x, float y, float away)
		{
			float most = 0;
			foreach (var around in Around)
			{
				int left = (int)Math.Floor(x + around.x * away), low = (int)Math.Floor(y + around.y * away);
				// Allowing -1 lets a point just left of or below the picture blend in the first
				// column or row, since Solid gives zero outside.
				if (left >= -1 && low >= -1 && left < picture.Width && low < picture.Height)
				{
					float across = x + around.x * away - left, along = y + around.y * away - low;
					float top = Solid(picture, left, low) * (1 - across) + Solid(picture, left + 1, low) * across;
					float bottom = Solid(picture, left, low + 1) * (1 - across) + Solid(picture, left + 1, low + 1) * across;
					most = Math.Max(most, top * (1 - along) + bottom * along);
					// Once one direction is fully opaque, no other can give more.
					if (most > 254)
						break;
				}
			}

			return most / 255;
		}

		/// <summary>The emblem's opacity at a pixel, zero outside the emblem.</summary>
		private static int Solid(Picture picture, int x, int y) => x >= 0 && y >= 0 && x < picture.Width && y < picture.Height ? picture.Pixels[y * picture.Width + x].a : 0;
		private static Color32 Between(Color32 from, Color32 to, float share)
			=> new Color32(Colour(from.r + (to.r - from.r) * share), Colour(from.g + (to.g - from.g) * share), Colour(from.b + (to.b - from.b) * share), 255);

		/// <summary>Adds the emblem's colour at a point, blended from the four nearest pixels.</summary>
		private static void Look(Picture picture, float x, float y, ref float red, ref float green, ref float blue, ref float solid)
		{
			int left = (int)Math.Floor(x), low = (int)Math.Floor(y);
			for (int i = 0; i < 4; i++)
			{
				int across = left + (i & 1), along = low + (i >> 1);
				if (across >= 0 && along >= 0 && across < picture.Width && along < picture.Height)
				{
					var pixel = picture.Pixels[along * picture.Width + across];
					// The bilinear weight is multiplied by alpha, so transparent pixels add
					// nothing and the four weights add up to at most 1.
					float weight = (1 - Math.Abs(x - across)) * (1 - Math.Abs(y - along)) * pixel.a / 255;
					red += pixel.r * weight;
					green += pixel.g * weight;
					blue += pixel.b * weight;
					solid += weight;
				}
			}
		}

		/// <summary>
		/// Rounds to nearest and clamps, so 127.6 becomes 128 and any negative value becomes 0.
		/// </summary>
		private static byte Colour(float value) => (byte)Math.Max(0, Math.Min(255, value + 0.5f));

		/// <summary>The grain of the wood at a place, varying from board to board.</summary>
		private static Color32 Wood(int along, int across, float red, float green, float blue, float rough)
		{
			int board = across / Block;
			// Grain changes every 55 pixels along a plank, shifted by up to 150 per plank so the
			// changes don't line up; marks change once per Block.
			float grain = Chance((along + (int)(Chance(board, 7) * 150)) / 55, board);
			float mark = Chance(along / Block, board + 1000);
			// grain and mark lie in 0 to 1, so light stays within 1 plus or minus rough. At rough
			// 0.12 a frame pixel's red ranges from 112 to 143, and grain and mark of 0.5 leave the
			// base colour.
			float light = 1 + rough * (grain * 1.4f + mark * 0.6f - 1);
			return new Color32((byte)(red * light), (byte)(green * light), (byte)(blue * light), 255);
		}

		/// <summary>A place's luck, the same each time it is asked for.</summary>
		private static float Chance(int x, int y)
		{
			unchecked
			{
				// unchecked lets the products wrap, so any pair of integers gives a fixed value;
				// the low 16 bits divided by 65535 give 0 to 1.
				int value = x * 374761393 + y * 668265263;
				value = (value ^ (int)((uint)value >> 13)) * 1274126177;
				return (float)((uint)(value ^ (int)((uint)value >> 16)) & 65535) / 65535;
			}
		}
	}
}
