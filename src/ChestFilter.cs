/*
 * Holds a chest's choices as node keys mapped to yes or no, and answers for any node from the
 * nearest choice at or above it. Set and ClearAll change the choices. Count writes each node's On
 * and Total, which Set and Summary read straight after. Parse and Load build a filter from saved
 * text, and changes last only once Save writes it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorsaVel.TIMS
{
    // A chest's filter lives in the chest's own saved data, so it copies
    // along with the chest.
    //
    // A key may name a whole category, a group under it, one entry or one
    // item. A node with no choice of its own follows the nearest one above
    // it. When every line under a node is ticked, or none is, the node's own
    // choice replaces those beneath it.
    //
    // A chest which takes everything is stored as no entries at all. Entry
    // keys written in an older shape are renewed as the filter is read.
    internal class ChestFilter
    {
        private const string ZdoKey = "TIMS_accepts";
        private const char Part = '\t';
        private const char Line = '\n';

        /// <summary>
        /// A key is a one-letter kind followed by its parts joined by tabs, so Renew can keep
        /// whatever follows an entry key's last tab.
        /// </summary>
        public static string CategoryKey(string category) { return "c" + Part + category; }
        public static string GroupKey(string category, string group) { return "g" + Part + category + Part + group; }
        public static string EntryKey(string entry) { return "e" + Part + entry; }
        public static string ItemKey(string prefab) { return "i" + Part + prefab; }

        // An entry key keeps only its last part.
        public static string Renew(string key)
        {
            // An entry key that already holds one part comes back unchanged, and keys of any other
            // kind are left untouched.
            return key.StartsWith("e" + Part, StringComparison.Ordinal)
                ? EntryKey(key.Substring(key.LastIndexOf(Part) + 1))
                : key;
        }

        /// <summary>
        /// A key missing here follows its parent; true means wanted and false means refused.
        /// </summary>
        private readonly Dictionary<string, bool> _choices = new Dictionary<string, bool>();

        public static ChestFilter Load(ZDO zdo)
        {
            return Parse(zdo.GetString(ZdoKey, ""));
        }

        public static ChestFilter Parse(string saved)
        {
            var filter = new ChestFilter();
            foreach (string line in saved.Split(Line))
            {
                // A line is a sign followed by a key, so lines under two characters are skipped.
                // Only '+' accepts, and when two lines renew to the same key the later one is
                // kept.
                if (line.Length > 1)
                {
                    filter._choices[Renew(line.Substring(1))] = line[0] == '+';
                }
            }

            return filter;
        }

        public void Save(ZDO zdo)
        {
            zdo.Set(ZdoKey, ToString());
        }

        public override string ToString()
        {
            // Sorting by ordinal key means equal filters always give equal text, whatever order
            // the dictionary holds.
            return string.Join(
                Line.ToString(),
                _choices.OrderBy(c => c.Key, StringComparer.Ordinal)
                    .Select(c => (c.Value ? "+" : "-") + c.Key).ToArray());
        }

        // One ticked or not, with everything beneath it following, then each
        // node above it which is now all or nothing.
        public void Set(Node node, bool accept)
        {
            // Storing a choice only where the inherited answer differs keeps the map small.
            // Unticking a group under a wanted category stores false for it, and ticking it again
            // just removes that entry.
            Forget(node);
            if (Accepts(node) != accept)
            {
                _choices[node.Key] = accept;
            }

            for (Node above = node.Parent; above != null; above = above.Parent)
            {
                Count(above);

                // For example, a category has three lines and two are wanted. Ticking the third
                // gives On and Total of 3, so the lines' own choices are replaced by the
                // category's true, unless it already inherits that. A node without lines has Total
                // 0 and collapses to refused.
                if (above.On == 0 || above.On == above.Total)
                {
                    // Whatever was saved beneath it is gone: it is all or nothing now.
                    bool all = above.On != 0;
                    Forget(above);
                    if (Accepts(above) != all)
                    {
                        _choices[above.Key] = all;
                    }
                }
            }
        }

        // Take every tick back off: no filter at all.
        public void ClearAll()
        {
            _choices.Clear();
        }

        // How many lines beneath a node are wanted, and how many there are.
        public void Count(Node node)
        {
            if (node.IsLine)
            {
                node.Total = 1;
                node.On = Accepts(node) ? 1 : 0;
                return;
            }

            node.Total = 0;
            node.On = 0;
            foreach (Node child in node.Children)
            {
                Count(child);
                node.Total += child.Total;
                node.On += child.On;
            }
        }

        // What the chest takes, naming the highest nodes which are wholly
        // wanted, at most the given number of them.
        public string Summary(List<Node> categories, int most)
        {
            var parts = new List<string>();
            foreach (Node category in categories)
            {
                Count(category);
                Describe(category, parts);
            }

            // With most at 2 and parts A, B, C and D this gives "A, B and 2 more"; when nothing is
            // wanted it gives null.
            return parts.Count == 0
                ? null
                : string.Join(", ", parts.Take(most).ToArray()) +
                    (parts.Count > most ? " and " + (parts.Count - most) + " more" : string.Empty);
        }

        private static void Describe(Node node, List<string> parts)
        {
            if (node.On == 0)
            {
                return;
            }

            if (node.On == node.Total)
            {
                parts.Add(node.Name);
                return;
            }

            node.Children.ForEach(child => Describe(child, parts));
        }

        public bool IsTicked(Node node)
        {
            return Accepts(node);
        }

        public bool IsEmpty
        {
            get { return _choices.Count == 0; }
        }

        public bool Takes(Node place, List<Node> categories)
        {
            // An empty filter refuses every node in Accepts, so no category has a wanted line and
            // the chest takes everything.
            return place == null || Accepts(place) || !categories.Any(AcceptsAny);
        }

        // How well a chest suits something: a filter which wants it comes
        // first, then one which does not hold it; a chest without a filter
        // only counts where it already holds the thing, and a filter which
        // does not want it does not count at all.
        public int? SortRank(Node place, List<Node> categories, bool holds)
        {
            if (categories.Any(AcceptsAny))
            {
                // Traced: a place the filter wants gives 0 when it is held and 1 when it is not.
                // No place but held gives 2, and anything else gives null.
                return place != null && Accepts(place) ? (holds ? 0 : 1) : (place == null && holds ? 2 : (int?)null);
            }

            return holds ? 2 : (int?)null;
        }

        // Whether any line beneath the node is wanted.
        private bool AcceptsAny(Node node)
        {
            return node.IsLine ? Accepts(node) : node.Children.Any(AcceptsAny);
        }

        private bool Accepts(Node node)
        {
            // When nothing is chosen at or above the node, the answer is no.
            for (; node != null; node = node.Parent)
            {
                bool accepts;
                if (_choices.TryGetValue(node.Key, out accepts))
                {
                    return accepts;
                }
            }

            return false;
        }

        private void Forget(Node node)
        {
            // Removing the descendants as well lets the whole subtree inherit again.
            _choices.Remove(node.Key);
            foreach (Node child in node.Children)
            {
                Forget(child);
            }
        }
    }
}
