/*
 * Builds the tree of every item in the game's object database, sorted by ItemCategories rules
 * together with overrides read from a categories text, and caches the result. Current reuses the
 * cached tree until ReadGame sees a changed database, item count or language, or until the
 * categories text changes. With builds a tree without storing it as the current one. Build puts
 * each visible item on a line under its category and optional group, then hangs hidden items on a
 * group or category, gathers loose lines into an Other group, adds the places it was given, and
 * sorts. The static fields are shared by every tree and every caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Jotunn.Utils;
using UnityEngine;

namespace LorsaVel.TIMS
{
    // <summary>
    //      The things, as the tree the setup dialog and the chest search show
    // </summary>
    /// <remarks>
    //      Built from the game's object database, and built again when the
    //      database, its item count or the language changes.
    // </remarks>
	internal class ItemTree
	{
		/// <summary>
		/// This is the name of the group that gathers lines sorted straight into a category. Its
		/// key is made from the category name like any other group's key.
		/// </summary>
		private const string Rest = "Other";

		// <summary>
		//      The categories at the top of the tree
		// </summary>
		public readonly List<Node> Categories = new List<Node>();
		
		// <summary>
		//      The model of every thing shown in the tree
		// </summary>
		public readonly List<GameObject> Models = new List<GameObject>();

		// <summary>
		//      The node every thing is sorted into, by prefab name
		// </summary>
		private readonly Dictionary<string, Node> _places = new Dictionary<string, Node>();

		// <summary>
		//      The tree the game has now, and what it was read from, so the
		//      same one is not built for the same game again
		// </summary>
		private static ItemTree _current;
		/// <summary>
		/// These hold what ReadGame last read, and comparing against them shows whether the game's
		/// items or language have changed since.
		/// </summary>
		private static ItemCategories _rules;
		private static ObjectDB _db;
		private static int _itemCount;
		private static string _language;

		// <summary>
		//      Every node of the tree, by its key
		// </summary>
		private Dictionary<string, Node> _nodes;

		// <summary>
		//      The categories the tree was made with, for knowing it is
		//      still the right one
		// </summary>
		private string _moved;

		// <summary>
		//      The tree of the things the game has now
		// </summary>
		public static ItemTree Current
		{
			get
			{
				Stopwatch about = Stopwatch.StartNew();
				// ReadGame comes first in the condition, so it runs on every read and is never
				// skipped by short-circuiting. When it reports a change, or when the categories
				// text differs from the one the cache was built with, a new tree is built.
				if (!ReadGame() && _current != null && _current._moved == CategoryFile.Text)
				{
					return _current;
				}
				_current = With(CategoryFile.Text);
				TimsPlugin.Log.LogInfo($"Sorted {_current.Models.Count} items into {_current.Categories.Count} categories in {about.ElapsedMilliseconds} ms.");
				return _current;
			}
		}

		// <summary>
		//      The tree of the things the game has now, in the categories the
		//      dialog is showing, so a change in it does not have to be
		//      applied before it is seen
		/// <param name="moved" > The categories text the tree is made
		//      with</param>
		/// <param name="places" > Categories and groups the tree has
		//      whether a thing sits in them or not, or null for none</param>
		/// <param name="order" > How the categories are being sorted, or
		//      null to take the order from the categories text</param>
		// </summary>
		public static ItemTree With(
			string moved,
			IEnumerable<KeyValuePair<string, string>> places = null,
			List<string> order = null)
		{
			// ReadGame ensures _rules exists and matches the game before anything calls Use on it.
			ReadGame();
			CategoryOverrides decided = new CategoryOverrides(moved);
			// One rules object serves every caller. With and PlaceOf each hand it their own
			// overrides just before reading from it.
			_rules.Use(decided);
			return Build(moved, places ?? new KeyValuePair<string, string>[0], order ?? decided.Order);
		}

		// <summary>
		//      A name without spaces and lowered, the way an order is looked
		//      up
		// </summary>
		public static string Squeeze(string name)
		{
			// Only spaces are removed, not other whitespace. For example, "Raw Meat" and "rawmeat"
			// both become "rawmeat".
			return name.Replace(" ", string.Empty).ToLowerInvariant();
		}

		// <summary>
		//      Sorts categories: the ones the order names first, then the
		//      game's own in their default order, then the rest, and by
		//      name among equals
		// </summary>
		public static void Arrange(List<Node> categories, List<string> order)
		{
			List<string> first = order.Select(Squeeze).ToList();
			categories.Sort((a, b) =>
			{
				// Order puts a category named in the order below zero, a game category at its
				// default index, and any other category at int.MaxValue. Ties fall through to
				// CompareNames. For example, with the order ["Food"], Food gets -1 and so comes
				// before every game category.
				int now = Order(a.Name, first).CompareTo(Order(b.Name, first));
				return now == 0 ? CompareNames(a, b) : now;
			});
		}
		
		// <summary>
		//      The categories and groups of the tree, in its order
		/// <returns>
		//      For each: the category, with the group in it or null
		/// </returns>
		/// </summary>
		public IEnumerable<KeyValuePair<string, string>> Places()
		{
			foreach (Node category in Categories)
			{
				yield return new KeyValuePair<string, string>(category.Name, null);
				// Lines are items, not places, so they are left out. An Other group that Build
				// added by itself (IsRest) is also left out, while a group that was already called
				// Other is kept.
				foreach (Node child in category.Children.Where(child => !child.IsLine && !child.IsRest))
				{
					yield return new KeyValuePair<string, string>(category.Name, child.Name);
				}
			}
		}

		// <summary>
		//      Where a thing is sorted with the given categories
		// </summary>
		public static ItemCategories.Result PlaceOf(CategoryOverrides moved, string prefab)
		{
			ReadGame();
			_rules.Use(moved);
			return _rules.Get(prefab);
		}

		// <summary>
		//      The things that sit on a line
		// </summary>
		public IEnumerable<string> ItemsOf(Node line)
		{
			// This scans every placed item and matches nodes by reference. Hidden items hung on a
			// group or category never appear for a line.
			return _places.Where(place => place.Value == line).Select(place => place.Key);
		}

		// <summary>
		//      The node a thing is sorted into
		// </summary>
		public Node Find(string prefab)
		{
			Node where;
			// The result is null for a prefab the tree does not hold, such as a hidden item whose
			// group and category never got a node.
			return _places.TryGetValue(prefab, out where) ? where : null;
		}
		
		// <summary>
		//      The line a key speaks of, when it is one
		// </summary>
		public Node FindLine(string key)
		{
			Node node;
			// The key passes through ChestFilter.Renew before the lookup. A key that finds a
			// category or group node gives null, not that node.
			return _nodes.TryGetValue(ChestFilter.Renew(key), out node) && node.IsLine ? node : null;
		}
		
		// <summary>
		//      Reads the game again when it changed, true when it did
		// </summary>
		private static bool ReadGame()
		{
			// A null _rules means nothing has been read yet. Comparing the ObjectDB reference
			// catches a replaced database, and comparing the item count catches items added to the
			// same database.
			if (_rules != null
				&& ObjectDB.instance == _db
				&& ObjectDB.instance.m_items.Count == _itemCount
				&& Localization.instance.GetSelectedLanguage() == _language)
			{
				return false;
			}
			_db = ObjectDB.instance;
			_itemCount = ObjectDB.instance.m_items.Count;
			_language = Localization.instance.GetSelectedLanguage();
			// The new rules start with empty overrides. Every reader sets its own overrides with
			// Use before reading.
			_rules = new ItemCategories(ObjectDB.instance, ZNetScene.instance, null, new CategoryOverrides(string.Empty), ModOf);
			// The cached tree was built from the old read, so it is dropped, and Current builds a
			// new one.
			_current = null;
			return true;
		}

		// <summary>
		//      The things sorted out into a tree
		/// <param name="order" > The categories the way they are to be set
		//      out, a category not in it sits where it goes by default</param>
		// </summary>
		private static ItemTree Build(string moved, IEnumerable<KeyValuePair<string, string>> places, List<string> order)
		{
			ItemTree tree = new ItemTree { _moved = moved };
			ItemCategories rules = _rules;
			// The local variable and tree._nodes are one dictionary, so nodes made through either
			// are seen by FindLine later.
			Dictionary<string, Node> nodes = tree._nodes = new Dictionary<string, Node>();
			List<string> hidden = new List<string>();
			foreach (ItemDrop drop in rules.Items)
			{
				// Hidden items are only collected here. They get no line, icon or model of their
				// own, and are placed after all visible items so that their group or category may
				// exist by then.
				if (rules.HiddenReason(drop.name) != null)
				{
					hidden.Add(drop.name);
					continue;
				}
				
				ItemCategories.Result sorted = rules.Get(drop.name);
				Node category = Find(nodes, null, tree.Categories, ChestFilter.CategoryKey(sorted.Category), sorted.Category);
				// With a group, category now points at the group node, so the line below is made
				// inside the group.
				if (sorted.Group != null)
				{
					category = Find(nodes, category, category.Children, ChestFilter.GroupKey(sorted.Category, sorted.Group), sorted.Group);
				}
				
				ItemDrop.ItemData.SharedData shared = drop.m_itemData.m_shared;
				// Items that share an entry share one line named after that entry. Any other item
				// gets a line of its own named by its localized display name.
				Node line = sorted.Entry != null
					? Find(nodes, category, category.Children, ChestFilter.EntryKey(sorted.Entry), sorted.Entry)
					: Find(
						nodes,
						category,
						category.Children,
						ChestFilter.ItemKey(drop.name),
						Localization.instance.Localize(shared.m_name));
				
				// The first item to reach a line gives it its icon and model, and later items on
				// the same entry leave them unchanged. This needs the item to have at least one
				// icon.
				if (line.Icon == null)
				{
					line.Icon = shared.m_icons[0];
					line.Model = drop.gameObject;
				}
				
				tree._places[drop.name] = line;
				// Models holds every visible item, including those that share a line with another
				// item.
				tree.Models.Add(drop.gameObject);
			}
			
			// <summary>
			//      A hidden thing is placed on its group, or else its
			//      category, when the tree has one
			// </summary>
			foreach (string prefab in hidden)
			{
				ItemCategories.Result sorted = rules.Get(prefab);
				Node line;
				// && binds tighter than ||, so the group node is tried first and the category node
				// second. If neither exists because no visible item made it, the hidden item is
				// left out of _places.
				if (sorted.Group != null && nodes.TryGetValue(ChestFilter.GroupKey(sorted.Category, sorted.Group), out line)
					|| nodes.TryGetValue(ChestFilter.CategoryKey(sorted.Category), out line))
				{
					tree._places[prefab] = line;
				}
			}
			
			// <summary>
			//      What is sorted directly into a category moves down into an
			//      Other group beside whatever has one of its own, so a
			//      category reads as a list of groups
			// </summary>
			foreach (Node category in tree.Categories)
			{
				List<Node> loose = category.Children.Where(child => child.IsLine).ToList();
				// A category with no loose lines, or with nothing but lines, is left alone. For
				// example, a category with two groups and three loose lines gets an Other group
				// that holds those three lines.
				if (loose.Count == 0 || loose.Count == category.Children.Count)
				{
					continue;
				}
				string key = ChestFilter.GroupKey(category.Name, Rest);
				// added is true only when no group called Other existed before. A real group with
				// that name keeps IsRest false, so Places still lists it.
				bool added = !nodes.ContainsKey(key);
				Node other = Find(nodes, category, category.Children, key, Rest);
				other.IsRest = added;
				foreach (Node line in loose)
				{
					category.Children.Remove(line);
					other.Children.Add(line);
					line.Parent = other;
					line.IsLoose = true;
				}
			}
			
			// <summary>
			//      The places given are there whether a thing sits in them or
			//      not
			// </summary>
			foreach (KeyValuePair<string, string> place in places)
			{
				// Given places are added after the Other step. An empty group given here therefore
				// does not push a category's loose lines into an Other group.
				Node category = Find(nodes, null, tree.Categories, ChestFilter.CategoryKey(place.Key), place.Key);
				if (place.Value != null)
				{
					Find(nodes, category, category.Children, ChestFilter.GroupKey(place.Key, place.Value), place.Value);
				}
			}
			
			// Arrange orders only the top level. The loop then sorts each node's children by biome
			// and name. Categories are in no node's Children, so the order Arrange set is kept.
			Arrange(tree.Categories, order);
			foreach (Node node in nodes.Values)
			{
				node.Children.Sort(CompareNames);
			}
			return tree;
		}

		// <summary>
		//      The node a key speaks of, made when there is none
		// </summary>
		/// <remarks>
		//      A new node is added to the siblings it belongs with.
		// </remarks>
		private static Node Find(
			Dictionary<string, Node> nodes,
			Node parent,
			List<Node> siblings,
			string key,
			string name)
		{
			// A key makes at most one node. A later call for the same key with a different name
			// keeps the first name and does not add the node to its siblings again.
			if (!nodes.TryGetValue(key, out Node node))
			{
				node = nodes[key] = new Node
				{
					Key = key,
					Name = name,
					Parent = parent,
				};
				siblings.Add(node);
			}
			return node;
		}
		
		// <summary>
		//      Where a category goes when sorted, the ones the order names
		//      first and then the rest the way they come in the game
		// </summary>
		/// <remarks>
		//      By the squeezed name, so spacing and case do not matter; a
		//      category neither names goes last.
		// </remarks>
		private static int Order(string category, List<string> first)
		{
			int where = first.IndexOf(Squeeze(category));
			if (where >= 0)
			{
				// Subtracting the order's count makes every ordered category negative, so all of
				// them sort before the game's categories, which sit at 0 and above.
				return where - first.Count;
			}
			int game = Array.IndexOf(ItemCategory.All, category);
			return game < 0 ? int.MaxValue : game;
		}

		// <summary>
		//      Where a node's name stands among the biomes, a line counting
		//      as having none
		// </summary>
		private static int Biome(Node node)
		{
			// A line is passed as null, so an item whose name matches a biome is not sorted as
			// that biome.
			return CreatureBiomes.Position(node.IsLine ? null : node.Name);
		}

		// <summary>
		//      Two nodes in the order they stand on: biome first, then by
		//      their names, then by their keys
		// </summary>
		private static int CompareNames(Node a, Node b)
		{
			int biome = Biome(a).CompareTo(Biome(b));
			if (biome != 0)
			{
				return biome;
			}
			int name = string.Compare(a.Name, b.Name, StringComparison.CurrentCultureIgnoreCase);
			// Names are compared ignoring case in the current culture. Keys break ties by ordinal
			// comparison, so the order is the same on every run.
			return name == 0 ? string.CompareOrdinal(a.Key, b.Key) : name;
		}

		// <summary>
		//      The mod a thing comes from, or empty
		// </summary>
		/// <remarks>
		//      Jotunn's record of it, by the prefab name.
		// </remarks>
		private static string ModOf(string prefab)
		{
			// A prefab that Jotunn has no record of, or one without a source mod, gives an empty
			// string.
			return ModQuery.GetPrefab(prefab)?.SourceMod?.Name ?? string.Empty;
		}
	}

	/// <summary>
	/// A category, group or line of the tree. Children holds the nodes below it, and Parent points
	/// back up. The Other step moves lines and also resets their Parent.
	/// </summary>
	internal class Node
	{
		public string Key;
		public string Name;
		public Sprite Icon;
		public GameObject Model;
		public Node Parent;
		public int On;
		public int Total;
		public bool IsRest;
		public bool IsLoose;
		public readonly List<Node> Children = new List<Node>();

		/// <summary>
		/// IsLine and IsEntry read only the first character of Key, so Key must not be empty. Which
		/// character a key starts with depends on the ChestFilter key it was made from.
		/// </summary>
		public bool IsLine => Key[0] == 'i' || Key[0] == 'e';

		public bool IsEntry => Key[0] == 'e';
	}
}
