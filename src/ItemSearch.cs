/*
 * Ranks a list of name and place pairs against a search text and returns the indices of the pairs
 * that fit, best fit first. Find folds the search into words with Words, and Score folds each name
 * and place the same way before comparing them. A pair is kept only when every search word fits
 * somewhere in it. A first pass accepts only whole-word, prefix or substring fits. Only when that
 * pass returns nothing does a second pass also accept near spellings through IsClose, which
 * measures them with Distance. No state is kept between calls.
 */
using System.Collections.Generic;
using System.Linq;

namespace LorsaVel.TIMS
{
    // <summary>
    //      Finds the things whose name fits a search text, best first
    // </summary>
    // <remarks>
    //      The search text is folded and split the same way the names are.
    //      Each word of the search has to fit a word of the thing's name or
    //      of the place it is in, and a near spelling is only tried when
    //      nothing fits plainly.
    // </remarks>
	internal static class ItemSearch
	{
		/// <summary>
		/// Score returns this to rule a pair out, and Find's filter drops it. Real scores only add
		/// values from 0 to 8, so they never go below zero and cannot be mistaken for it.
		/// </summary>
		private const int NoMatch = -1;
		
		// <summary>
		//      The things whose name fits the search text, best fit first
		//      every word of the search has to be somewhere in the thing's
		//      name or the place it is in
		// </summary>
		public static List<int> Find(string search, IList<KeyValuePair<string, string>> lines)
		{
			string[] wanted = Words(search);
			// Text with no letters, digits or apostrophes gives no words. With zero words Score
			// would return 0 for every pair and everything would match, so such a search returns
			// nothing instead.
			if (wanted.Length == 0)
			{
				return new List<int>();
			}
			// Near spellings are tried only when nothing fits strictly, so they never mix in with
			// real fits. For example, "bronse" finds nothing at first, and the second pass fits it
			// to "bronze" with a score of 6.
			List<int> hits = Find(wanted, lines, false);
			return hits.Count > 0 ? hits : Find(wanted, lines, true);
		}

		// <summary>
		//      The things that fit, ordered by how well each fits
		// </summary>
		private static List<int> Find(string[] wanted, IList<KeyValuePair<string, string>> lines, bool misspelt)
		{
			// OrderBy is a stable sort, so pairs with equal scores keep the order they had in
			// lines.
			return Enumerable.Range(0, lines.Count)
				.Select(i => new { Index = i, Score = Score(wanted, lines[i].Key, lines[i].Value, misspelt) })
				.Where(match => match.Score != NoMatch)
				.OrderBy(match => match.Score)
				.Select(match => match.Index)
				.ToList();
		}
		
		// <summary>
		//      How well a thing's name and the place it is in fit the words
		// </summary>
		/// <param name="misspelt" >
		//      Also accept a word that is spelt near enough to one of the
		//      name or the place
		/// </param>
		/// <remarks>
		//      Zero is best. Per word of the search: a whole word of the name
		//      counts 0, the start of a word of the name 1, somewhere inside
		//      the name 2, the start of a word of the place 4, and with
		//      misspelt a near word of the name 6 or of the place 8. A word
		//      that fits nowhere rules the thing out.
		// </remarks>
		private static int Score(string[] wanted, string name, string place, bool misspelt)
		{
			string[] parts = Words(name);
			string[] region = Words(place);
			// The name's words joined without separators let a search word span a word break. For
			// "Iron Sword", the search word "ironsword" fits joined and scores 2.
			string joined = string.Concat(parts);
			int score = 0;
			foreach (string word in wanted)
			{
				// The first rule that fits decides, so each word takes its lowest score. For the
				// search "bronze sw" against "Bronze Sword": "bronze" is a whole word (0) and "sw"
				// starts "sword" (1), a total of 1. The place is only checked by word start, so
				// "weap" fits the place word "weapon" (4), but "apon" does not fit it.
				int here =
					parts.Any(w => w == word) ? 0 :
					parts.Any(w => w.StartsWith(word, System.StringComparison.Ordinal)) ? 1 :
					joined.Contains(word) ? 2 :
					region.Any(w => w.StartsWith(word, System.StringComparison.Ordinal)) ? 4 :
					misspelt && parts.Any(w => IsClose(word, w)) ? 6 :
					misspelt && region.Any(w => IsClose(word, w)) ? 8 :
					NoMatch;
				// Because one word that fits nowhere ends the scoring at once, a search of several
				// words acts as an AND.
				if (here == NoMatch)
				{
					return NoMatch;
				}
				score += here;
			}
			return score;
		}
		
		// <summary>
		//      The words in a piece of text
		// </summary>
		/// <remarks>
		//      Letters, digits and apostrophes make a word; the apostrophes
		//      are then dropped, the word is lowered and made singular.
		// </remarks>
		private static string[] Words(string text)
		{
			List<string> words = new List<string>();
			int start = -1;
			// end runs one past the last character, so the check at the end closes a word that
			// reaches the end of the text.
			for (int end = 0; end <= text.Length; end++)
			{
				// An apostrophe keeps a word together. For example, "Troll's" becomes "trolls" and
				// then "troll".
				bool inWord = end < text.Length && (char.IsLetterOrDigit(text[end]) || text[end] == '\'');
				if (inWord && start < 0)
				{
					start = end;
				}
				else if (!inWord && start >= 0)
				{
					string word = Singular(text.Substring(start, end - start).Replace("'", string.Empty).ToLowerInvariant());
					// A word made only of apostrophes is empty once they are dropped, and it is
					// skipped.
					if (word.Length > 0)
					{
						words.Add(word);
					}
					start = -1;
				}
			}
			return words.ToArray();
		}
		
		// <summary>
		//      A word without its s at the end, when it has one
		// </summary>
		/// <remarks>
		//      A word of three letters or fewer is left as it is, and so is a
		//      word ending in ss.
		// </remarks>
		private static string Singular(string word)
		{
			// Both the search and the names pass through this, so "arrow" and "arrows" fold to the
			// same word. "Glass" stays as it is because it ends in ss, and "gas" stays because it
			// has only three letters.
			return word.Length > 3 && word.EndsWith("s", System.StringComparison.Ordinal) && !word.EndsWith("ss", System.StringComparison.Ordinal)
				? word.Substring(0, word.Length - 1)
				: word;
		}

		// <summary>
		//      Whether a word is the same thing written slightly differently
		// </summary>
		/// <remarks>
		//      Close enough is one step off the start of the word at four to
		//      six letters, two at seven and over; shorter words never are.
		// </remarks>
		private static bool IsClose(string wanted, string word)
		{
			int off = wanted.Length < 4 ? 0 : wanted.Length < 7 ? 1 : 2;
			// A word shorter than the shortest prefix tried cannot be close, so it is rejected
			// before any distance is worked out.
			if (off == 0 || word.Length < wanted.Length - off)
			{
				return false;
			}
			// Only prefixes of the name's word are compared, with lengths within off of the search
			// word's length. That lets a misspelt start of a longer word fit. For example,
			// "sheild" (off 1) is compared with the first 5 and 6 letters of "shield", and the
			// 6-letter prefix is one swap away.
			for (int len = wanted.Length - off; len <= System.Math.Min(word.Length, wanted.Length + off); len++)
			{
				if (Distance(wanted, word.Substring(0, len)) <= off)
				{
					return true;
				}
			}
			return false;
		}

		// <summary>
		//      The steps between two words, an adjacent switch counting once
		// </summary>
		private static int Distance(string a, string b)
		{
			// d[i, j] is the number of steps between the first i letters of a and the first j
			// letters of b. The first column and the first row are the cost of deleting or
			// inserting all of them.
			int[,] d = new int[a.Length + 1, b.Length + 1];
			for (int i = 0; i <= a.Length; i++)
			{
				d[i, 0] = i;
			}
			for (int j = 0; j <= b.Length; j++)
			{
				d[0, j] = j;
			}
			for (int i = 1; i <= a.Length; i++)
			{
				for (int j = 1; j <= b.Length; j++)
				{
					int cost = d[i - 1, j - 1] + (a[i - 1] == b[j - 1] ? 0 : 1);
					d[i, j] = System.Math.Min(cost, System.Math.Min(d[i - 1, j], d[i, j - 1]) + 1);
					// Two neighbouring letters swapped cost one step instead of two. For example,
					// "ei" against "ie" gives 1.
					if (i > 1 && j > 1 && a[i - 1] == b[j - 2] && a[i - 2] == b[j - 1])
					{
						d[i, j] = System.Math.Min(d[i, j], d[i - 2, j - 2] + 1);
					}
				}
			}
			return d[a.Length, b.Length];
		}
	}
}
