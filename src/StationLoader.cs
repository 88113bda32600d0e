/*
 * Fills a game station from the local player's inventory and nearby chests on an alternate use
 * press, and tops up owned stations from chests marked for refilling. FeedsOf reads a station's
 * saved state into Feed records that say where items go, how many still fit and which items are
 * accepted. Choose splits that room into Portions across the sources. A press is caught by the
 * Player.Interact patch, which starts the Fill coroutine; Fill asks for the chests it needs,
 * waits, rereads the feed and hands each portion over through the station's own UseItem in Give.
 * While Give runs, _from and _item make the inventory patches take items from the chest instead of
 * the player, and the RPC and effect patches mute repeated and refill effects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace LorsaVel.TIMS
{
	internal static class StationLoader
	{
		/// <summary>
		/// One way into a station. Room is how many more units fit, Place gives an accepted item's
		/// position in the station's list or -1 if it is refused, and Send adds one unit over the
		/// network without an interaction.
		/// </summary>
		private class Feed
		{
			public Interactable Into;
			public int Room;
			public Func<ItemDrop.ItemData, int> Place;
			/// <summary>
			/// When set, all chosen items must share one prefab, starting from Kind if the station
			/// already holds something.
			/// </summary>
			public bool OneKind;
			public string Kind;
			public IEnumerable<ItemDrop> Takes = new ItemDrop[0];
			public Action<ZNetView, ItemDrop.ItemData> Send;
			/// <summary>
			/// Marks cooker food, which TopUp adds only while the cooker is hot.
			/// </summary>
			public bool IsFood;
		}

		/// <summary>
		/// An amount taken from one source for one feed; a null Chest means the player's own
		/// inventory.
		/// </summary>
		private class Portion
		{
			public Feed Feed;
			public BaseChest Chest;
			public ItemDrop.ItemData Item;
			public int Count;
		}

		/// <summary>
		/// Bound to a private Humanoid method, so it is called as a delegate rather than directly.
		/// </summary>
		private static readonly Action<Humanoid, GameObject> Reach =
			AccessTools.MethodDelegate<Action<Humanoid, GameObject>>(
				AccessTools.Method(typeof(Humanoid), "DoInteractAnimation"), null, true);

		private static readonly Func<CookingStation, bool> IsFireLit =
			AccessTools.MethodDelegate<Func<CookingStation, bool>>(
				AccessTools.Method(typeof(CookingStation), "IsFireLit"), null, true);

		/// <summary>
		/// Seconds used both to wait for asked-for chests and to hold off a repeat press after
		/// sending to another owner.
		/// </summary>
		private const float SettleTime = 2f;
		/// <summary>
		/// The player whose Fill is running, so a second press cannot start another fill for that
		/// player while this one runs.
		/// </summary>
		private static Player _loading;
		/// <summary>
		/// The target last filled while another client owned it, paired with the time of that fill.
		/// </summary>
		private static Interactable _sentTo;
		private static float _sentWhen;
		/// <summary>
		/// The chest inventory Give takes from; it stays null when the player's own inventory is
		/// the source, so the inventory patches leave those removals alone.
		/// </summary>
		private static Inventory _from;
		private static ItemDrop.ItemData _item;
		/// <summary>
		/// Set while an addition RPC runs that should create no effects.
		/// </summary>
		private static bool _quiet;
		/// <summary>
		/// Set for the whole of a TopUp so that every addition it sends is quiet.
		/// </summary>
		private static bool _silent;

		// The station behind what the player points at: a smelter, cooking station or shield through one of
		// its switches, a cooking station without a food switch, a fireplace, a fermenter or a turret.
		private static Component StationOf(Interactable target)
		{
			if (target is Switch switcher)
			{
				Smelter smelter = switcher.GetComponentInParent<Smelter>();
				if (smelter != null)
					return switcher == smelter.m_addOreSwitch || switcher == smelter.m_addWoodSwitch ? (Component)smelter : null;
				CookingStation cooker = switcher.GetComponentInParent<CookingStation>();
				if (cooker != null)
					return switcher == cooker.m_addFoodSwitch || switcher == cooker.m_addFuelSwitch ? (Component)cooker : null;
				ShieldGenerator generator = switcher.GetComponentInParent<ShieldGenerator>();
				return generator != null && switcher == generator.m_addFuelSwitch ? (Component)generator : null;
			}

			if (target is CookingStation station)
				return station.m_addFoodSwitch == null ? station : null;

			if (target is Fireplace || target is Fermenter || target is Turret)
				return (Component)target;

			return null;
		}

		// Every item this station can be fed with, over all its ways of being fed.
		public static List<ItemDrop> SuppliesOf(Component station)
		{
			// Empty when the station has no network view, so callers see it as taking nothing.
			ZNetView view = Stations.ViewOf(station);
			if (view == null)
				return new List<ItemDrop>();

			return FeedsOf(station, view.GetZDO()).SelectMany(feed => feed.Takes).Where(item => item != null).ToList();
		}

		// The way of feeding the station through the given target, if any.
		private static Feed FeedAt(Interactable target, Component station, ZDO save)
		{
			return FeedsOf(station, save).FirstOrDefault(feed => feed.Into == target);
		}

		// The ways a station is fed, as its saved state stands: its fuel first, then its contents.
		private static List<Feed> FeedsOf(Component station, ZDO save)
		{
			List<Feed> feeds = new List<Feed>();
			// Reads zero when no fuel has been saved yet.
			float fuel = save.GetFloat(ZDOVars.s_fuel);

			if (station is Smelter smelter)
			{
				if (smelter.m_addWoodSwitch != null && smelter.m_fuelItem != null)
					feeds.Add(Fuel(smelter.m_addWoodSwitch, smelter.m_maxFuel, fuel, smelter.m_fuelItem));

				if (smelter.m_addOreSwitch != null)
				{
					// Room counts queued ore against the smelter's limit, and Place follows the
					// conversion list, so ore earlier in that list is chosen first.
					feeds.Add(new Feed
					{
						Into = smelter.m_addOreSwitch,
						Room = smelter.m_maxOre - save.GetInt(ZDOVars.s_queued, 0),
						Place = item => smelter.m_conversion.FindIndex(made => IsPrefab(made.m_from, item)),
						Takes = smelter.m_conversion.Select(made => made.m_from),
						Send = (view, item) => view.InvokeRPC("RPC_AddOre", new object[]
						{
							item.m_dropPrefab.name,
							item.m_cheated
						})
					});
				}
			}
			else if (station is CookingStation cooker)
			{
				if (cooker.m_addFuelSwitch != null && cooker.m_useFuel && cooker.m_fuelItem != null)
					feeds.Add(Fuel(cooker.m_addFuelSwitch, cooker.m_maxFuel, fuel, cooker.m_fuelItem));

				// Room is the number of slots whose saved string is empty; items on the
				// incompatible list get -1 from Place and are left out of Takes.
				feeds.Add(new Feed
				{
					Into = cooker.m_addFoodSwitch == null ? (Interactable)cooker : cooker.m_addFoodSwitch,
					Room = Enumerable.Range(0, cooker.m_slots.Length).Count(slot => save.GetString("slot" + slot, "") == ""),
					Place = item => cooker.m_incompatibleItems.Any(wrong => IsNamed(wrong.m_item, item)) ? -1 : cooker.m_conversion.FindIndex(made => IsPrefab(made.m_from, item)),
					Takes = cooker.m_conversion.Select(made => made.m_from).Where(item => item != null && !cooker.m_incompatibleItems.Any(wrong => IsNamed(wrong.m_item, item.m_itemData))),
					Send = (view, item) => view.InvokeRPC("RPC_AddItem", new object[]
					{
						item.m_dropPrefab.name,
						item.m_cheated
					}),
					IsFood = true
				});
			}
			else if (station is ShieldGenerator generator)
			{
				// Unlike the others, a shield with no saved fuel counts from its default fuel.
				feeds.Add(Fuel(generator.m_addFuelSwitch, generator.m_maxFuel,
					save.GetFloat(ZDOVars.s_fuel, generator.m_defaultFuel), generator.m_fuelItems.ToArray()));
			}
			else if (station is Fireplace fire)
			{
				// Ceil counts a partly burnt unit as a whole one: 7.3 of 10 gives Floor(10 - 8) =
				// 2 units of room.
				if (fire.m_canRefill && !fire.m_infiniteFuel && fire.m_fuelItem != null)
					feeds.Add(Fuel(fire, fire.m_maxFuel, Mathf.Ceil(fuel), fire.m_fuelItem));
			}
			else if (station is Fermenter barrel)
			{
				if (Wards.Allow(barrel.transform.position))
				{
					// A barrel takes one item only while its saved content is zero; its RPC is
					// sent the prefab name's stable hash instead of the name.
					feeds.Add(new Feed
					{
						Into = barrel,
						Room = save.GetInt(ZDOVars.s_content, 0) == 0 ? 1 : 0,
						Place = item => barrel.m_conversion.FindIndex(made => IsPrefab(made.m_from, item)),
						Takes = barrel.m_conversion.Select(made => made.m_from),
						Send = (view, item) => view.InvokeRPC("RPC_AddItem", new object[]
						{
							item.m_dropPrefab.name.GetStableHashCode(),
							item.m_cheated
						})
					});
				}
			}
			else if (station is Turret turret)
			{
				if (Wards.Allow(turret.transform.position))
				{
					// Room is the free ammo count, and a loaded turret fixes Kind to the ammo
					// already in it.
					feeds.Add(new Feed
					{
						Into = turret,
						Room = turret.m_maxAmmo - turret.GetAmmo(),
						Place = item => turret.m_allowedAmmo.FindIndex(ammo => IsPrefab(ammo.m_ammo, item)),
						Takes = turret.m_allowedAmmo.Select(ammo => ammo.m_ammo),
						Send = (view, item) => view.InvokeRPC("RPC_AddAmmo", new object[] { item.m_dropPrefab.name }),
						OneKind = true,
						Kind = turret.GetAmmo() > 0 ? turret.GetAmmoType() : null
					});
				}
			}

			return feeds;
		}

		// A fuel supply, filled one unit at a time up to the most it holds.
		private static Feed Fuel(Interactable into, float most, float fuel, params ItemDrop[] fuels)
		{
			// Floor leaves room only for whole units: a limit of 20 with 12.5 fuel gives 7.
			return new Feed
			{
				Into = into,
				Room = Mathf.FloorToInt(most - fuel),
				Place = item => Array.FindIndex(fuels, burns => IsNamed(burns, item)),
				Takes = fuels,
				Send = (view, item) => view.InvokeRPC("RPC_AddFuel", Array.Empty<object>())
			};
		}

		// Matches an item to a kind by its shared name.
		private static bool IsNamed(ItemDrop kind, ItemDrop.ItemData item)
		{
			return kind != null && kind.m_itemData.m_shared.m_name == item.m_shared.m_name;
		}

		// Matches an item to a kind by its prefab name.
		private static bool IsPrefab(ItemDrop kind, ItemDrop.ItemData item)
		{
			return kind != null && item.m_dropPrefab != null && kind.gameObject.name == item.m_dropPrefab.name;
		}

		// What this feed could take, from the player's inventory first, then from the chests, in the
		// station's own order, up to its room. Equipped items are skipped.
		private static List<Portion> Choose(Inventory bag, Feed feed, List<BaseChest> chests)
		{
			List<Portion> chosen = new List<Portion>();
			if (feed == null)
				return chosen;

			List<Portion> found = new List<Portion>();
			// A null entry stands for the player's bag and comes before the chests; with no bag,
			// only chests are searched.
			foreach (BaseChest chest in (bag == null ? new BaseChest[0] : new BaseChest[] { null }).Concat(chests))
			{
				foreach (ItemDrop.ItemData item in (chest == null ? bag : chest.Inventory).GetAllItems())
				{
					// Items below the current world level and items the feed refuses are not
					// counted.
					if (!item.m_equipped && item.m_worldLevel >= Game.m_worldLevel && feed.Place(item) >= 0)
						found.Add(new Portion { Chest = chest, Item = item });
				}
			}

			int room = feed.Room;
			string kind = feed.Kind;
			// OrderBy keeps its input order for ties, so the bag comes before every chest, then
			// lower Place values, then the order in which they were found.
			foreach (Portion portion in found.OrderBy(portion => portion.Chest != null ? 1 : 0)
				.ThenBy(portion => feed.Place(portion.Item)))
			{
				if (room <= 0)
					break;

				// The first item kept fixes the kind, and later items of other prefabs are skipped
				// rather than ending the loop.
				if (feed.OneKind)
				{
					if (kind != null && kind != portion.Item.m_dropPrefab.name)
						continue;
					kind = portion.Item.m_dropPrefab.name;
				}

				portion.Feed = feed;
				// Each portion takes what is left of the room: room 5 with 3 in the bag and 10 in
				// a chest gives portions of 3 and 2.
				portion.Count = Mathf.Min(room, portion.Item.m_stack);
				room -= portion.Count;
				chosen.Add(portion);
			}
			return chosen;
		}

		/// <summary>
		/// Runs over several frames: chooses once to learn which chests it needs, waits for them,
		/// then chooses again from the fresh station state and gives each portion.
		/// </summary>
		private static IEnumerator Fill(Player player, Interactable target, Component station, ZNetView view)
		{
			_loading = player;
			try
			{
				List<BaseChest> stores = TimsPlugin.LoadFromChests.Value ? Supplies.ChestsFor(Use.Load) : new List<BaseChest>();
				// A null feed yields no portions, so no chests are asked for.
				List<BaseChest> needed = Choose(player.GetInventory(), FeedAt(target, station, view.GetZDO()), stores)
					.Where(portion => portion.Chest != null).Select(portion => portion.Chest).Distinct().ToList();
				needed.ForEach(chest => BaseChests.Ask(chest.Container));

				// Wait a moment for the chests that are asked for; those still out are skipped.
				float until = Time.time + SettleTime;
				while (Time.time < until && needed.Any(chest => BaseChests.IsWaiting(chest.Container)))
					yield return null;

				// The station may be gone by now, or a sort may be holding the items.
				if (station == null || !view.IsValid() || QuickSort.IsHolding())
					yield break;

				// Chests still waiting after the pause drop out; the count difference later picks
				// the in-use message.
				List<BaseChest> chests = needed.Where(chest => BaseChests.IsReady(chest.Container)).ToList();
				chests.ForEach(chest => BaseChests.Reload(chest.Container));

				// Claimed before the feed is reread, so the additions can be applied by this
				// client if no one owns the station.
				if (!view.HasOwner())
					view.ClaimOwnership();

				// Reread as it stands now, so what is put in is measured by what it can still hold.
				StationLoader.Feed feed = FeedAt(target, station, view.GetZDO());
				Dictionary<string, int> added = new Dictionary<string, int>();
				// Chests that dropped out are not in the list, so this second choice may find less
				// than the first.
				foreach (Portion portion in Choose(player.GetInventory(), feed, chests))
				{
					int moved = Give(player, station, portion);
					if (moved > 0)
					{
						string name = portion.Item.m_shared.m_name;
						// Totals are grouped by shared name, so two stacks of one item show as a
						// single entry.
						added.TryGetValue(name, out int was);
						added[name] = was + moved;
					}
				}

				// Called whether or not anything was added.
				Supplies.Forget();

				if (added.Count > 0)
				{
					// Another owner applies the additions later, so a repeat press is held off for a moment.
					if (!view.IsOwner())
					{
						_sentTo = target;
						_sentWhen = Time.time;
					}

					Reach(player, station.gameObject);
					player.Message(MessageHud.MessageType.Center,
						"$msg_added " + string.Join(", ", added.Select(item => item.Key + " x" + item.Value)));
				}
				else if (chests.Count < needed.Count)
				{
					player.Message(MessageHud.MessageType.Center, "A chest with the materials is in use");
				}
				else
				{
					player.Message(MessageHud.MessageType.Center, "Nothing to fill it with");
				}
			}
			finally
			{
				// Cleared on exit, so a later press is no longer blocked by the running-fill
				// check.
				_loading = null;
			}
		}

		// Feeds a station we own from the nearby chests set to refill its kind. Food goes in only while
		// the cooker is hot, and a barrel only while it is sheltered.
		public static void TopUp(Component station, Surroundings around)
		{
			ZNetView view = station == null ? null : Stations.ViewOf(station);
			Vector3 spot = station == null ? Vector3.zero : station.transform.position;
			if (view == null || !view.IsOwner() || !Wards.Allow(spot))
				return;

			// The saved state is reread for every feed; food is skipped while the cooker has no
			// lit fire it needs or no fuel it uses.
			List<Feed> feeds = FeedsOf(station, view.GetZDO()).Where(feed => feed.Room > 0 &&
				(!feed.IsFood || IsHot((CookingStation)station, view.GetZDO()))).ToList();
			if (feeds.Count == 0 || (station is Fermenter plot && !IsSheltered(plot)))
				return;

			string kind = Stations.KindOf(station);
			// Only chests set to refill this kind of station, and only those the ward lets items
			// out of toward it.
			List<BaseChest> chests = around.Nearest(spot).Where(chest =>
				Stations.Chosen(chest.Save, Use.Refill).Contains(kind) && Wards.LetOut(chest.Container.transform.position, station)).ToList();

			// Refills play none of the stations' effects.
			_silent = true;
			try
			{
				// The list is built before anything is removed, so all feeds are chosen against
				// the chests as they stood.
				foreach (Portion portion in feeds.SelectMany(feed => Choose(null, feed, chests)).ToList())
				{
					// A chest owned elsewhere is asked for and skipped now, and may be used on a
					// later top-up.
					if (!portion.Chest.Container.IsOwner())
					{
						BaseChests.Ask(portion.Chest.Container);
						continue;
					}

					// Items are sent only after they are taken out, so a failed removal sends
					// none.
					if (!portion.Chest.Inventory.RemoveItem(portion.Item, portion.Count))
						continue;
					for (int n = 0; n < portion.Count; n++)
						portion.Feed.Send(view, portion.Item);
				}
			}
			finally
			{
				_silent = false;
			}
		}

		/// <summary>
		/// True when each need the cooker has is met: a lit fire if it requires one and fuel above
		/// zero if it uses fuel.
		/// </summary>
		private static bool IsHot(CookingStation cooker, ZDO save)
		{
			return (!cooker.m_requireFire || IsFireLit(cooker)) && (!cooker.m_useFuel || save.GetFloat(ZDOVars.s_fuel) > 0f);
		}

		// Hands the portion over one item at a time through the station's own use, and stops as soon
		// as the station takes no more.
		private static int Give(Player player, Component station, Portion portion)
		{
			Inventory inventory = portion.Chest == null ? player.GetInventory() : portion.Chest.Inventory;
			int moved = 0;
			try
			{
				// Set before UseItem so the station's own removal from the player's inventory is
				// rerouted to the chest.
				_from = portion.Chest == null ? null : inventory;
				_item = portion.Item;
				while (moved < portion.Count)
				{
					int was = portion.Item.m_stack;
					portion.Feed.Into.UseItem(player, portion.Item);
					// If the item is still held and its stack did not shrink, the station refused
					// it; a stack used up and removed counts as taken.
					if (inventory.ContainsItem(portion.Item) && portion.Item.m_stack >= was)
						break;
					moved++;

					// Food put into a cooker raises its skill as it does when added by hand.
					if (station is CookingStation cooker && portion.Feed.Into != cooker.m_addFuelSwitch && cooker.m_skill != Skills.SkillType.None)
						player.RaiseSkill(cooker.m_skill, 0.4f);
				}
			}
			finally
			{
				_from = null;
				_item = null;
			}
			return moved;
		}

		// Only with a roof overhead and enough cover around.
		private static bool IsSheltered(Fermenter barrel)
		{
			// Cover is read from the barrel's roof check point; with a roof, 0.7 is the least
			// cover that counts.
			Cover.GetCoverForPoint(barrel.m_roofCheckPoint.position, out float cover, out bool underRoof, 0.5f);
			return underRoof && cover >= 0.7f;
		}

		/// <summary>
		/// The station's use looks in the local player's inventory; this is true only during Give
		/// from a chest, and only for that inventory.
		/// </summary>
		private static bool IsGiving(Inventory inventory)
		{
			return _from != null && Player.m_localPlayer != null && Player.m_localPlayer.GetInventory() == inventory;
		}

		[HarmonyPatch(typeof(Player), "Interact")]
		private static class Player_Interact
		{
			private static bool Prefix(Player __instance, GameObject go, bool hold, bool alt)
			{
				// Returning true lets the game's own interaction run; only the local player's
				// alternate press, outside an attack or dodge, is handled.
				if (!alt || __instance != Player.m_localPlayer || __instance.InAttack() || __instance.InDodge())
					return true;

				Interactable target = go.GetComponentInParent<Interactable>();
				Component station = target == null ? null : StationOf(target);
				ZNetView view = station == null ? null : Stations.ViewOf(station);
				if (view == null || !Wards.Allow(station.transform.position))
					return true;

				Feed feed = FeedAt(target, station, view.GetZDO());
				if (feed == null)
					return true;

				// A held key, a fill still running, or a press right after one sent to another owner does nothing.
				if (hold || _loading == __instance || (_sentTo == target && Time.time - _sentWhen < SettleTime))
					return false;

				// Nothing fits: a cooker or barrel is left to the game, which takes out what is done.
				if (feed.Room <= 0)
				{
					// Other stations that are full get a message and the press goes no further.
					if (station is CookingStation || station is Fermenter)
						return true;
					__instance.Message(MessageHud.MessageType.Center, "$msg_itsfull");
					return false;
				}

				// Food needs a lit fire.
				if (station is CookingStation cooker && target != cooker.m_addFuelSwitch && cooker.m_requireFire && !IsFireLit(cooker))
				{
					__instance.Message(MessageHud.MessageType.Center, "$msg_needfire");
					return false;
				}

				// An unsheltered barrel is left to the game.
				if (station is Fermenter plot && !IsSheltered(plot))
					return true;

				// Returning false keeps the game from also using the station on this press.
				__instance.StartCoroutine(Fill(__instance, target, station, view));
				return false;
			}
		}

		[HarmonyPatch(typeof(Inventory), nameof(Inventory.HaveItem), typeof(string), typeof(bool))]
		private static class Inventory_HaveItem
		{
			private static void Postfix(Inventory __instance, string name, ref bool __result)
			{
				// Tells the station the player has the item being given even though it sits in a
				// chest.
				if (!__result && IsGiving(__instance))
					__result = _item.m_shared.m_name == name;
			}
		}

		[HarmonyPatch(typeof(Inventory), nameof(Inventory.RemoveItem), typeof(string), typeof(int), typeof(int), typeof(bool))]
		private static class Inventory_RemoveItemByName
		{
			private static bool Prefix(Inventory __instance, string name, int amount)
			{
				if (!IsGiving(__instance) || _item.m_shared.m_name != name)
					return true;

				// The name and amount are turned into a removal of the item being given from the
				// chest, and the player's inventory is left unchanged.
				_from.RemoveItem(_item, amount);
				return false;
			}
		}

		[HarmonyPatch(typeof(Inventory), nameof(Inventory.RemoveItem), typeof(ItemDrop.ItemData), typeof(int))]
		private static class Inventory_RemoveItem
		{
			private static bool Prefix(Inventory __instance, ItemDrop.ItemData item, int amount, ref bool __result)
			{
				if (!IsGiving(__instance) || item != _item)
					return true;

				// The chest's result is passed back, so the station sees whether the removal
				// worked.
				__result = _from.RemoveItem(item, amount);
				return false;
			}
		}

		[HarmonyPatch(typeof(Inventory), nameof(Inventory.RemoveOneItem))]
		private static class Inventory_RemoveOneItem
		{
			private static bool Prefix(Inventory __instance, ItemDrop.ItemData item, ref bool __result)
			{
				if (!IsGiving(__instance) || item != _item)
					return true;

				// Same rerouting for stations that take one item at a time.
				__result = _from.RemoveOneItem(item);
				return false;
			}
		}

		/// <summary>
		/// The station instance, RPC and frame of the last addition seen, used to spot a repeat
		/// within one frame.
		/// </summary>
		private static int _heardFrame = -1;
		private static object _heard;
		private static MethodBase _heardAdding;

		// Additions to a station play their effects once: a repeat of the same addition to the same station
		// in the same frame is quiet, and so is every refill.
		[HarmonyPatch]
		private static class Station_Added
		{
			static IEnumerable<MethodBase> TargetMethods()
			{
				yield return AccessTools.Method(typeof(Smelter), "RPC_AddOre");
				yield return AccessTools.Method(typeof(Smelter), "RPC_AddFuel");
				yield return AccessTools.Method(typeof(CookingStation), "RPC_AddFuel");
				yield return AccessTools.Method(typeof(CookingStation), "RPC_AddItem");
				yield return AccessTools.Method(typeof(Fireplace), "RPC_AddFuel");
				yield return AccessTools.Method(typeof(ShieldGenerator), "RPC_AddFuel");
				yield return AccessTools.Method(typeof(Turret), "RPC_AddAmmo");
				yield return AccessTools.Method(typeof(Fermenter), "RPC_AddItem");
			}

			static void Prefix(object __instance, MethodBase __originalMethod)
			{
				// Give's loop can apply several additions to one station in the same frame, so
				// only the first of them plays effects.
				_quiet = _silent || (_heardFrame == Time.frameCount && _heard == __instance && _heardAdding == __originalMethod);
				_heard = __instance;
				_heardAdding = __originalMethod;
				_heardFrame = Time.frameCount;
			}

			static void Finalizer()
			{
				// Runs even if the RPC throws, so later effects are not muted by a leftover flag.
				_quiet = false;
			}
		}

		// No effects are created while an addition is quiet.
		[HarmonyPatch(typeof(EffectList), nameof(EffectList.Create))]
		private static class EffectList_Create
		{
			static bool Prefix(ref GameObject[] __result)
			{
				// An empty array is returned in place of the created effects, and the original is
				// skipped.
				if (_quiet)
					__result = new GameObject[0];
				return !_quiet;
			}
		}

		// Adds the fill key to the hover text of a station that has room.
		[HarmonyPatch]
		private static class Station_GetHoverText
		{
			static IEnumerable<MethodBase> TargetMethods()
			{
				yield return AccessTools.Method(typeof(Switch), "GetHoverText");
				yield return AccessTools.Method(typeof(CookingStation), "GetHoverText");
				yield return AccessTools.Method(typeof(Fireplace), "GetHoverText");
				yield return AccessTools.Method(typeof(Fermenter), "GetHoverText");
				yield return AccessTools.Method(typeof(Turret), "GetHoverText");
			}

			static void Postfix(object __instance, ref string __result)
			{
				Interactable target = (Interactable)__instance;
				// An empty hover text means the game shows nothing for this target, and no fill
				// hint is added.
				Component station = string.IsNullOrEmpty(__result) ? null : StationOf(target);
				ZNetView view = station == null ? null : Stations.ViewOf(station);
				if (view == null || !Wards.Allow(station.transform.position) || (FeedAt(target, station, view.GetZDO())?.Room ?? 0) <= 0)
					return;

				// Gamepad players with non-classic controls are shown the gamepad alt keys, and
				// everyone else the alt place key.
				string keys = ZInput.IsNonClassicFunctionality() && ZInput.IsGamepadActive() ? "$KEY_AltKeys" : "$KEY_AltPlace";
				__result += Localization.instance.Localize("\n[<color=yellow><b>" + keys + " + $KEY_Use</b></color>] Fill");
			}
		}
	}
}
