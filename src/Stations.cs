/*
 * Tracks loaded production stations and stores, per chest, which station kinds it feeds or
 * collects from. Harmony postfixes on each station type's Awake or Start add the instance to a
 * shared list, and Loaded prunes destroyed entries before handing out a copy. Choices are saved on
 * the chest's ZDO as newline-joined, ordinally sorted prefab names. ChoicesFor merges that saved
 * set with nearby matching stations to build the icon list shown for a chest.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace LorsaVel.TIMS;

internal static class Stations {

	public const string Players = "Player";

	private const char Line = '\n';

	private static readonly List<Component> All = [];

	public static List<Component> Loaded() {
		// Unity's overloaded bool treats destroyed components as false, so they are dropped here;
		// the returned copy keeps later registrations from changing a list a caller is
		// enumerating.
		All.RemoveAll(station => !station);
		return All.ToList();
	}

	public static ZNetView ViewOf(Component station) {
		ZNetView? view = station.GetComponentInParent<ZNetView>();
		return view && view.IsValid() ? view : null;
	}

	public static string? KindOf(Component station)
		=> ViewOf(station) is { } view ? Utils.GetPrefabName(view.gameObject) : null;

	private static string Key(Use use) => use == Use.Pull ? "TIMS_pulls" : "TIMS_supplies";

	/// <summary>
	/// Empty pieces are dropped, so a blank value gives an empty set.
	/// </summary>
	public static HashSet<string> Chosen(ZDO save, Use use)
		=> [.. save.GetString(Key(use)).Split(Line).Where(kind => kind.Length > 0)];

	public static void Choose(ZDO save, Use use, string kind, bool chosen) {
		HashSet<string> names = Chosen(save, use);
		if (chosen)
			names.Add(kind);
		else
			names.Remove(kind);
		// Sorting makes the stored text depend only on the set: choosing b and then a still stores
		// a, newline, b.
		save.Set(Key(use), string.Join($"{Line}", [.. names.OrderBy(name => name, System.StringComparer.Ordinal)]));
	}

	/// <summary>
	/// Starts from the saved kinds, so chosen entries stay listed even when no such station is
	/// loaded. It then adds each loaded station kind that the chest's base roof covers, or that is
	/// in range when the chest travels. The station must also be on the same side of an interior
	/// boundary, and make or take at least one item the chest filter accepts.
	/// </summary>
	public static List<Node> ChoicesFor(Container chest, ZDO save, Use use) {
		Vector3 contents = chest.transform.position;
		List<CraftingStation> roofs = Base.At(contents);
		bool carried = BaseChests.Travels(chest);
		ChestFilter filter = ChestFilter.Load(save);
		HashSet<string> names = Chosen(save, use);
		foreach (Component station in Loaded()) {
			Vector3 allowed = station.transform.position;
			if (KindOf(station) is string name && !names.Contains(name) &&
				(Base.Covers(roofs, allowed) || (carried && BaseChests.IsInRange(contents, allowed))) &&
				Character.InInterior(contents) == Character.InInterior(allowed) &&
				(use == Use.Pull ? AutoPull.ProductsOf(station) : StationLoader.SuppliesOf(station))
					.Any(item => IsAccepted(filter, item)))
				names.Add(name);
		}
		// Kinds whose prefab lacks a Piece or an icon are dropped from the list but remain in the
		// ZDO.
		List<Node> nodes = names.Select(kind => new {
			Kind = kind,
			Piece = PieceOf(kind),
		}).Where(built => built.Piece != null && built.Piece.m_icon != null)
			.Select(built => new Node {
				Key = built.Kind,
				Name = Localization.instance.Localize(built.Piece.m_name),
				Icon = built.Piece.m_icon,
			}).OrderBy(node => node.Name, System.StringComparer.CurrentCultureIgnoreCase).ToList();
		// Refill lists get a fixed Players entry first, ahead of the name-sorted stations.
		if (use == Use.Refill)
			nodes.Insert(0, new Node { Key = Players, Name = "Players", Icon = Ui.Art("player.png") });
		return nodes;
	}

	public static bool Cooks(string kind, ZDO save) {
		GameObject? prefab = ZNetScene.instance.GetPrefab(kind);
		CookingStation? cooking = prefab != null ? prefab.GetComponentInChildren<CookingStation>(true) : null;
		ChestFilter filter = ChestFilter.Load(save);
		return cooking != null && cooking.m_conversion.Any(made => made.m_from != null && IsAccepted(filter, made.m_from));
	}

	private static Piece? PieceOf(string kind) {
		var prefab = ZNetScene.instance.GetPrefab(kind);
		return prefab != null ? prefab.GetComponent<Piece>() : null;
	}

	/// <summary>
	/// An empty filter accepts everything; otherwise the item must resolve by its object name in
	/// the current item tree and pass the filter with its categories.
	/// </summary>
	private static bool IsAccepted(ChestFilter filter, ItemDrop item) {
		ItemTree tree = ItemTree.Current;
		if (!filter.IsEmpty) {
			Node? found = tree.Find(item.gameObject.name);
			return found != null && filter.Takes(found, tree.Categories);
		}
		return true;
	}

	[HarmonyPatch]
	private static class Station_Awake {

		private static IEnumerable<System.Reflection.MethodBase> TargetMethods() {
			yield return AccessTools.Method(typeof(Smelter), "Awake");
			yield return AccessTools.Method(typeof(CookingStation), "Awake");
			yield return AccessTools.Method(typeof(Fireplace), "Awake");
			yield return AccessTools.Method(typeof(Fermenter), "Awake");
			yield return AccessTools.Method(typeof(Turret), "Awake");
			yield return AccessTools.Method(typeof(Beehive), "Awake");
			yield return AccessTools.Method(typeof(SapCollector), "Awake");
			yield return AccessTools.Method(typeof(ShieldGenerator), "Start");
			yield return AccessTools.Method(typeof(WispSpawner), "Start");
		}

		private static void Postfix(object __instance) => All.Add((Component)__instance);
	}
}
