/*
 * Fits an emblem and a name onto a board's face and returns their sizes, the offsets of their
 * middles from the layout's middle, and the whole size with margins. Text size comes from the
 * caller's measure delegate, given the room it may fill. With no delegate, only a square emblem is
 * laid out.
 */
using System;
using UnityEngine;

namespace LorsaVel.TIMS
{
	/// <summary>Where a board's emblem and name go on its stretch of wood.</summary>
	internal struct BoardLayout
	{
		/// <summary>How big the whole layout is, margins included.</summary>
		public Vector2 Size;
		/// <summary>How tall the emblem is, and where its middle goes.</summary>
		public float Icon;
		public Vector2 IconAt;
		/// <summary>How big the name is, and where its middle goes.</summary>
		public Vector2 Name;
		public Vector2 NameAt;

		/// <summary>Arranges the emblem and the name on a stretch of wood, measuring fitted text with a delegate.</summary>
		public static BoardLayout Arrange(float across, float tall, bool hasIcon, Func<Vector2, Vector2> measure)
		{
			float available = Math.Min(across * 0.88f, 1.4f), high = Math.Min(tall * 0.86f, 0.7f);
			// Usable room is capped at 1.4 by 0.7, and the border is 12% of the smaller side, at
			// most 0.045. Example: 2 by 1 gives 1.4 by 0.7, border 0.045 and inner 1.31 by 0.61.
			float border = Math.Min(0.045f, Math.Min(available, high) * 0.12f);
			var inner = new Vector2(available - border * 2, high - border * 2);
			var margin = new Vector2(border * 2, border * 2);

			if (measure == null)
			{
				float fit = Math.Min(Math.Min(inner.x, inner.y), 0.5f);
				return new BoardLayout { Icon = fit * 0.85f, Size = new Vector2(fit, fit) + margin };
			}

			if (!hasIcon)
			{
				var name = measure(inner);
				return new BoardLayout { Name = name, Size = new Vector2(Math.Max(name.x, inner.x * 0.55f), name.y) + margin };
			}

			// On a wide board, beside each other; otherwise the emblem above the name.
			if (available > high * 1.5f)
			{
				// In that example 1.4 > 1.05 puts the two side by side: icon 0.4, gap 0.054, name
				// measured in 0.856 by 0.61. The emblem's middle sits at the left end and the
				// name's at the right.
				float gap = border * 1.2f;
				float icon = Math.Min(Math.Min(inner.y, inner.x * 0.35f), 0.4f);
				var name = measure(new Vector2(inner.x - icon - gap, inner.y));
				float width = icon + gap + name.x;
				return new BoardLayout { Icon = icon, IconAt = new Vector2((icon - width) / 2, 0), Name = name, NameAt = new Vector2((width - name.x) / 2, 0), Size = new Vector2(width, Math.Max(icon, name.y)) + margin };
			}

			// Stacked, the name gets 34% of the height left after the gap and the emblem the rest,
			// no wider than inner; their middles sit at opposite ends of the stack.
			float between = border * 0.6f;
			var letters = measure(new Vector2(inner.x, (inner.y - between) * 0.34f));
			float height = Math.Min(Math.Min(inner.x, inner.y - between - letters.y), 0.5f);
			float stack = letters.y + between + height;
			return new BoardLayout { Icon = height, IconAt = new Vector2(0, (height - stack) / 2), Name = letters, NameAt = new Vector2(0, (stack - letters.y) / 2), Size = new Vector2(Math.Max(Math.Max(height, letters.x), Math.Min(inner.x, stack)), stack) + margin };
		}
	}
}
