/*
 * Lets the local player's crafting and building count and spend materials held in base chests.
 * Count builds a per-use snapshot of eligible chests, nearest first, with item totals by name and
 * quality, and reuses it for half a second per player. Prefixes set _looking around the game's
 * requirement checks, so count, has-item and get-item queries on the player's bag also see the
 * snapshot. They set _taking around crafting, placing and consuming, so removals the bag can't
 * cover come from chests. Each patch saves the previous state and restores it in a finalizer.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace LorsaVel.TIMS;

internal static class Supplies {

	/// <summary>
	/// Snapshot for one use: the player it was built for, chests nearest first, totals keyed by
	/// name and then quality, and the Time.time it was built, or -1 when stale.
	/// </summary>
	private sealed class Stock {
		public Player? For;
		public List<BaseChest> Chests = [];
		public readonly Dictionary<string, Dictionary<int, int>> Counts = new();
		public float When = -1f;
	}

	/// <summary>
	/// Only these three uses have a snapshot, so Count and the helpers built on it apply to craft,
	/// build and load alone.
	/// </summary>
	private static readonly Dictionary<Use, Stock> Stocks = new() {
		{ Use.Craft, new Stock() },
		{ Use.Build, new Stock() },
		{ Use.Load, new Stock() },
	};

	/// <summary>
	/// Names still missing from the bag when a craft or placement starts; ItemCheated looks only at
	/// these.
	/// </summary>
	private static Dictionary<string, int> Short = new();

	private const float Fresh = 0.5f;

	/// <summary>
	/// A saved 1 means on and 2 means off. A 0 means never set, which defaults to on for craft,
	/// build, load and pickup unless the chest travels.
	/// </summary>
	public static bool IsUsed(Container chest, ZDO save, Use use) {
		int saved = save.GetInt(Key(use));
		return saved != 0 ? saved == 1
			: use != Use.Refill && use != Use.Pull && use != Use.Void && !BaseChests.Travels(chest);
	}

	public static void SetUsed(ZDO save, Use use, bool used) {
		// Writing 1 or 2, never 0, marks the choice as explicit, and the snapshots are dropped
		// because the chest set may change.
		save.Set(Key(use), used ? 1 : 2);
		Forget();
	}

	private static string Key(Use use) => use switch {
		Use.Craft => "TIMS_craft",
		Use.Build => "TIMS_build",
		Use.Load => "TIMS_load",
		Use.Pickup => "TIMS_pickup",
		Use.Refill => "TIMS_refill",
		Use.Pull => "TIMS_pull",
		_ => "TIMS_void",
	};

	public static List<BaseChest> ChestsFor(Use use) {
		Forget();
		return Count(use).Chests;
	}

	public static void Forget() {
		foreach (Stock stock in Stocks.Values)
			stock.When = -1f;
	}

	private static Stock Count(Use use) {
		Stock stock = Stocks[use];
		Player? self = Player.m_localPlayer;
		if (stock.For == self && stock.When >= 0f && Time.time - stock.When < Fresh)
			return stock;
		stock.For = self;
		stock.When = Time.time;
		stock.Counts.Clear();
		stock.Chests = [];
		// When only owned chests count, busy state is not checked; otherwise chests another client
		// is using are left out. Distance order makes every later walk favor the nearest chest.
		stock.Chests = BaseChests.Find(self, Base.At(self.transform.position))
			.Where(chest => IsUsed(chest.Container, chest.Save, use) && (_onlyOurs ? chest.Container.IsOwner() : !IsBusy(chest)))
			.OrderBy(chest => chest.Distance)
			.ToList();
		foreach (BaseChest chest in stock.Chests) {
			if (_onlyOurs)
				BaseChests.Reload(chest.Container);
			foreach (ItemDrop.ItemData item in chest.Inventory.GetAllItems()) {
				if (item.m_worldLevel < Game.m_worldLevel)
					continue;
				if (!stock.Counts.TryGetValue(item.m_shared.m_name, out Dictionary<int, int>? byQuality))
					stock.Counts[item.m_shared.m_name] = byQuality = new Dictionary<int, int>();
				byQuality.TryGetValue(item.m_quality, out int have);
				// Stacks add up per name and quality. For example, 5 and 3 of one item at quality
				// 1 in two chests give 8 under quality 1.
				byQuality[item.m_quality] = have + item.m_stack;
			}
		}
		return stock;
	}

	/// <summary>
	/// A chest we own is never busy; otherwise it is busy when its in-use flag is 1 or its wagon
	/// reports use.
	/// </summary>
	public static bool IsBusy(BaseChest chest)
		=> !chest.Container.IsOwner() && (chest.Save.GetInt(ZDOVars.s_inUse) == 1 ||
			(chest.Container.m_wagon != null && chest.Container.m_wagon.InUse()));

	private static int InChests(Use use, string? name, int quality) {
		if (name == null || !Count(use).Counts.TryGetValue(name, out Dictionary<int, int>? byQuality))
			return 0;
		// A negative quality sums every quality: {1: 8, 2: 2} gives 10 for -1, 2 for quality 2 and
		// 0 for quality 3.
		return quality >= 0 ? byQuality.TryGetValue(quality, out int exact) ? exact : 0 : byQuality.Values.Sum();
	}

	private static IEnumerable<ItemDrop.ItemData> Matching(BaseChest chest, string name, int quality)
		=> chest.Inventory.GetAllItems().Where(item => item.m_shared.m_name == name && (quality < 0 || item.m_quality == quality) && item.m_worldLevel >= Game.m_worldLevel);

	/// <summary>
	/// Draws only from owned chests, lowest quality first across all of them. For example, needing
	/// 7 with stacks of 5 at quality 1 and 4 at quality 2 takes 5 and then 2. A failed removal
	/// leaves the amount unchanged, any remainder is logged, and the snapshot is dropped because
	/// contents changed.
	/// </summary>
	private static void Take(Use use, string name, int amount, int quality) {
		foreach (var entry in Count(use).Chests.Where(chest => chest.Container != null && chest.Container.IsOwner())
			.SelectMany(chest => Matching(chest, name, quality).Select(item => new { chest, item })).OrderBy(entry => entry.item.m_quality).ToList()) {
			if (amount <= 0)
				break;
			int take = Mathf.Min(amount, entry.item.m_stack);
			if (entry.chest.Inventory.RemoveItem(entry.item, take))
				amount -= take;
		}
		if (amount > 0)
			TimsPlugin.Log.LogWarning($"Came up {amount} short taking {name} from chests");
		Forget();
	}

	/// <summary>
	/// Each gap is the requirement's amount at this quality times the count, minus what the bag
	/// holds. For example, 3 per craft, 2 crafts and 4 carried give 2. Only positive gaps are kept.
	/// </summary>
	private static Dictionary<string, int> Missing(Player player, Piece.Requirement[] needs, int quality, int times) {
		Dictionary<string, int> gap = new();
		foreach (Piece.Requirement need in needs) {
			if (need.m_resItem == null)
				continue;
			string name = need.m_resItem.m_itemData.m_shared.m_name;
			int want = need.GetAmount(quality) * times - player.GetInventory().CountItems(name);
			if (want > 0)
				gap[name] = want;
		}
		return gap;
	}

	/// <summary>
	/// For each missing name, calls BaseChests.Ask on chests holding any of it, nearest first,
	/// until their stacks cover the gap; later chests are skipped. Stacks of any quality count, in
	/// owned and unowned chests alike.
	/// </summary>
	private static void Prepare(Use use, Player player, Piece.Requirement[] needs, int quality, int times) {
		List<BaseChest> chests = Count(use).Chests;
		foreach (KeyValuePair<string, int> need in Missing(player, needs, quality, times)) {
			int left = need.Value;
			foreach (BaseChest chest in chests) {
				int have = left > 0 && chest.Container != null ? Matching(chest, need.Key, -1).Sum(item => item.m_stack) : 0;
				if (have > 0) {
					BaseChests.Ask(chest.Container);
					left -= have;
				}
			}
		}
	}

	[HarmonyPatch(typeof(Player), "HaveRequirementItems")]
	private static class Player_HaveRequirementItems {
		/// <summary>
		/// Discovery checks are left alone; other checks by the local player see chest stock under
		/// the craft use.
		/// </summary>
		private static void Prefix(Player __instance, bool discover, out Use? __state) {
			__state = _looking;
			if (!discover && __instance == Player.m_localPlayer && TimsPlugin.CraftFromChests.Value)
				_looking = Use.Craft;
		}

		/// <summary>
		/// Finalizers run even when the original throws, so the previous value comes back either
		/// way.
		/// </summary>
		private static void Finalizer(Use? __state) => _looking = __state;
	}

	[HarmonyPatch(typeof(Player), "GetFirstRequiredItem")]
	private static class Player_GetFirstRequiredItem {
		private static void Prefix(Player __instance, out Use? __state) {
			__state = _looking;
			if (__instance == Player.m_localPlayer && TimsPlugin.CraftFromChests.Value)
				_looking = Use.Craft;
		}

		private static void Finalizer(Use? __state) => _looking = __state;
	}

	[HarmonyPatch(typeof(Player), "HaveRequirements", typeof(Piece), typeof(Player.RequirementMode))]
	private static class Player_HaveRequirements {
		private static void Prefix(Player __instance, Player.RequirementMode mode, out Use? __state) {
			__state = _looking;
			// Every mode except IsKnown sees chest stock under the build use.
			if (mode != Player.RequirementMode.IsKnown && __instance == Player.m_localPlayer && TimsPlugin.BuildFromChests.Value)
				_looking = Use.Build;
		}

		private static void Finalizer(Use? __state) => _looking = __state;
	}

	[HarmonyPatch(typeof(InventoryGui), "SetupRequirement")]
	private static class InventoryGui_SetupRequirement {
		private static void Prefix(Player player, out Use? __state) {
			__state = _looking;
			bool crafting = InventoryGui.IsVisible();
			if (player != null && player == Player.m_localPlayer &&
				(crafting ? TimsPlugin.CraftFromChests : TimsPlugin.BuildFromChests).Value)
				_looking = crafting ? Use.Craft : Use.Build;
		}

		/// <summary>
		/// This runs before the finalizer, so _looking is still set and the bag count below
		/// includes chest totals through the CountItems patch. That count, capped at 999+, is put
		/// in front of the existing text as a have/ prefix. Wrapping and clipping are turned off so
		/// the longer text stays on one line.
		/// </summary>
		private static void Postfix(Transform elementRoot, Piece.Requirement req, Player player, bool __result) {
			if (_looking is not { } looking || !__result || req.m_resItem == null || Count(looking).Chests.Count == 0)
				return;
			TMPro.TMP_Text amount = elementRoot.Find("res_amount").GetComponent<TMPro.TMP_Text>();
			int have = player.GetInventory().CountItems(req.m_resItem.m_itemData.m_shared.m_name);
			amount.textWrappingMode = TMPro.TextWrappingModes.NoWrap;
			amount.overflowMode = TMPro.TextOverflowModes.Overflow;
			amount.text = (have > 999 ? "999+" : have.ToString()) + "/" + amount.text;
		}

		private static void Finalizer(Use? __state) => _looking = __state;
	}

	[HarmonyPatch(typeof(Inventory), "CountItems")]
	private static class Inventory_CountItems {
		private static void Postfix(Inventory __instance, string name, int quality, ref int __result) {
			if (_looking != null && IsBag(__instance))
				__result += InChests(_looking.Value, name, quality);
		}
	}

	[HarmonyPatch(typeof(Inventory), "HaveItem", typeof(string), typeof(bool))]
	private static class Inventory_HaveItem {
		private static void Postfix(Inventory __instance, string name, ref bool __result) {
			if (_looking != null && !__result && IsBag(__instance))
				__result = InChests(_looking.Value, name, -1) > 0;
		}
	}

	[HarmonyPatch(typeof(Inventory), "GetItem", typeof(string), typeof(int), typeof(bool))]
	private static class Inventory_GetItem {
		private static void Postfix(Inventory __instance, string name, int quality, bool isPrefabName, ref ItemDrop.ItemData __result) {
			// Prefab-name lookups are skipped because the snapshot is keyed by shared item name.
			// The result is the first matching item in the nearest chest holding one.
			if (_looking != null && __result == null && !isPrefabName && IsBag(__instance) && InChests(_looking.Value, name, quality) > 0)
				__result = Count(_looking.Value).Chests.Where(chest => chest.Container != null)
					.SelectMany(chest => Matching(chest, name, quality)).FirstOrDefault();
		}
	}

	[HarmonyPatch(typeof(Inventory), "ItemCheated", typeof(Piece.Requirement[]), typeof(int), typeof(bool))]
	private static class Inventory_ItemCheated {
		private static void Postfix(Inventory __instance, ref bool __result) {
			// While taking, a cheated item under any missing name in a reachable chest marks the
			// requirement as cheated.
			if (_taking != null && !__result && IsBag(__instance))
				__result = Count(_taking.Value).Chests.Where(chest => chest.Container != null)
					.Any(chest => Short.Keys.Any(name => Matching(chest, name, -1).Any(item => item.m_cheated)));
		}
	}

	[HarmonyPatch(typeof(Inventory), "RemoveItem", typeof(string), typeof(int), typeof(int), typeof(bool))]
	private static class Inventory_RemoveItem {
		/// <summary>
		/// Lets the original remove only what the bag holds and takes the rest from chests. For
		/// example, removing 10 with 6 in the bag takes 4 from chests and passes 6 on.
		/// </summary>
		private static void Prefix(Inventory __instance, string name, ref int amount, int itemQuality, bool worldLevelBased) {
			if (_taking == null || !IsBag(__instance))
				return;
			int have = __instance.CountItems(name, itemQuality, worldLevelBased);
			if (have < amount) {
				Take(_taking.Value, name, amount - have, itemQuality);
				amount = have;
			}
		}
	}

	[HarmonyPatch(typeof(InventoryGui), "OnCraftPressed")]
	private static class InventoryGui_OnCraftPressed {
		private static void Postfix(InventoryGui __instance, Recipe ___m_craftRecipe, ItemDrop.ItemData ___m_craftUpgradeItem, bool ___m_multiCrafting, float ___m_craftTimer) {
			Player player = Player.m_localPlayer;
			// Runs only when the craft timer is zero or more, asking chests that hold the
			// shortfall before DoCrafting consumes it.
			if (TimsPlugin.CraftFromChests.Value && player != null && ___m_craftRecipe != null && ___m_craftTimer >= 0f)
				Prepare(Use.Craft, player, ___m_craftRecipe.m_resources, Quality(___m_craftUpgradeItem), ___m_multiCrafting ? __instance.m_multiCraftAmount : 1);
		}
	}

	[HarmonyPatch(typeof(InventoryGui), "DoCrafting")]
	private static class InventoryGui_DoCrafting {
		private static bool Prefix(InventoryGui __instance, Player player, Recipe ___m_craftRecipe, ItemDrop.ItemData ___m_craftUpgradeItem, bool ___m_multiCrafting, out Use? __state) {
			__state = null;
			if (!TimsPlugin.CraftFromChests.Value || player != Player.m_localPlayer || ___m_craftRecipe == null ||
				player.NoCostCheat() || ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoCraftCost))
				return true;
			int quality = Quality(___m_craftUpgradeItem);
			int times = ___m_multiCrafting ? __instance.m_multiCraftAmount : 1;
			// The first check counts only owned chests, since Take draws only from those. If it
			// fails but a check with all chests passes, the materials sit in a chest someone else
			// holds, and the craft is skipped.
			CountOurs(true);
			if (!player.HaveRequirements(___m_craftRecipe, false, quality, times)) {
				CountOurs(false);
				if (player.HaveRequirements(___m_craftRecipe, false, quality, times))
					TellUnreachable(player);
				return false;
			}
			// Short and _taking stay set while the original runs, so ItemCheated and RemoveItem
			// work against the craft chests.
			Short = Missing(player, ___m_craftRecipe.m_resources, quality, times);
			_taking = __state = Use.Craft;
			return true;
		}

		private static void Finalizer(Use? __state) {
			if (__state != null) {
				_taking = null;
				CountOurs(false);
			}
		}
	}

	[HarmonyPatch(typeof(Player), "TryPlacePiece")]
	private static class Player_TryPlacePiece {
		private static bool Prefix(Player __instance, Piece piece, ref bool __result, out Use? __state) {
			__state = null;
			if (!TimsPlugin.BuildFromChests.Value || __instance != Player.m_localPlayer || IsFree(__instance, piece))
				return true;
			// Placements use quality 0 and a count of one; with nothing missing, the bag alone
			// pays.
			Short = Missing(__instance, piece.m_resources, 0, 1);
			if (Short.Count == 0)
				return true;
			CountOurs(true);
			// As with crafting, only owned chests count; when all chests would pay, the materials
			// sit in a chest someone else holds and the placement is refused with __result false.
			// Otherwise the game's own check refuses it.
			if (!__instance.HaveRequirements(piece, Player.RequirementMode.CanBuild)) {
				CountOurs(false);
				if (!__instance.HaveRequirements(piece, Player.RequirementMode.CanBuild))
					return true;
				TellUnreachable(__instance);
				__result = false;
				return false;
			}
			_taking = __state = Use.Build;
			return true;
		}

		private static void Finalizer(Use? __state) {
			if (__state != null) {
				_taking = null;
				CountOurs(false);
			}
		}
	}

	[HarmonyPatch(typeof(Player), "ConsumeResources")]
	private static class Player_ConsumeResources {
		private static void Prefix(Player __instance, out Use? __state) {
			__state = _taking;
			// An outer _taking, such as the one TryPlacePiece sets, is kept; otherwise the local
			// player's consumption draws from build chests.
			if (_taking == null && __instance == Player.m_localPlayer && TimsPlugin.BuildFromChests.Value)
				_taking = Use.Build;
		}

		private static void Finalizer(Use? __state) => _taking = __state;
	}

	/// <summary>
	/// Runs at most once per half second. While a piece with a cost is selected in place mode, it
	/// asks chests for what the bag lacks for one placement.
	/// </summary>
	public static void PrepareToBuild() {
		Player player = Player.m_localPlayer;
		if (Time.time < _nextAsk || player == null || !TimsPlugin.BuildFromChests.Value ||
			!player.InPlaceMode())
			return;
		_nextAsk = Time.time + Fresh;
		Piece selected = player.GetSelectedPiece();
		if (selected != null && !IsFree(player, selected))
			Prepare(Use.Build, player, selected.m_resources, 0, 1);
	}

	private static bool IsFree(Player player, Piece piece)
		=> player.NoCostCheat() || ZoneSystem.instance.GetGlobalKey(piece.FreeBuildKey());

	private static void CountOurs(bool onlyOurs) {
		_onlyOurs = onlyOurs;
		Forget();
	}

	private static bool IsBag(Inventory inventory) => Player.m_localPlayer != null && Player.m_localPlayer.GetInventory() == inventory;

	private static void TellUnreachable(Player player)
		=> player.Message(MessageHud.MessageType.Center, "A chest with the materials is in use", 0, null);

	/// <summary>
	/// A new item uses quality 1; upgrading a quality 2 item needs the quality 3 requirements.
	/// </summary>
	private static int Quality(ItemDrop.ItemData? upgraded) => upgraded is { } item ? item.m_quality + 1 : 1;

	/// <summary>
	/// When true, Count keeps only owned chests and reloads each one before counting.
	/// </summary>
	private static bool _onlyOurs;

	private static float _nextAsk;

	/// <summary>
	/// Use whose chest totals are added to bag queries; null outside the patched checks.
	/// </summary>
	private static Use? _looking;

	/// <summary>
	/// Use whose chests cover removals the bag can't; set only while crafting, placing or
	/// consuming.
	/// </summary>
	private static Use? _taking;
}
