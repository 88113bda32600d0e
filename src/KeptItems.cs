/*
 * Marks items lying on the ground as kept in their ZDO, so code that destroys items leaves them
 * alone. While a player-placed piece drops its contents, a prefix opens a list, ItemDrop's Awake
 * adds each newly created item to it, and a finalizer marks the items that still exist and closes
 * the list. Around auto stacking, kept neighbours of the same kind are noted first, and if any of
 * them vanish, the item they merged into is marked. IsKept combines the mark with the item's
 * picked-up flag and AutoPickup's own record.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace LorsaVel.TIMS
{
    // <summary>
    //      Which things on the ground count as kept, so they are left alone
    // </summary>
    /// <remarks>
    //      A thing counts as kept when it was picked up before, when it was
    //      dropped by auto pickup, or when it carries the mark. The mark is
    //      set on what falls out of a piece a player placed, and on a thing
    //      that merged kept things into itself.
    // </remarks>
	internal static class KeptItems
	{
		/// <summary>
		/// The mark is stored in the item's ZDO, so it stays with the item instead of living only
		/// in memory.
		/// </summary>
		private const string KeptKey = "TIMS_kept";

		// <summary>
		//      How far around a thing others of its kind are looked for
		// </summary>
		private const float StackRange = 4f;

		// <summary>
		//      The things coming into being while a placed piece drops what
		//      it holds, or null when none is
		// </summary>
		private static List<ItemDrop> _falling;

		// <summary>
		//      Whether a thing counts as kept
		// </summary>
		public static bool IsKept(ItemDrop drop, ZDO save)
		{
			// The item's own flag is checked first, and the ZDO and AutoPickup are asked only when
			// it is false.
			return drop.m_itemData.m_pickedUp || save.GetBool(KeptKey, false) || AutoPickup.WasDropped(save);
		}

		// <summary>
		//      The ways a piece drops what it holds or was built from
		// </summary>
		/// <remarks>
		//      Only for a piece placed by a player, and not while another
		//      is already being followed.
		// </remarks>
		[HarmonyPatch]
		private static class Building_Dropped
		{
			private static IEnumerable<MethodBase> TargetMethods()
			{
				// Type.EmptyTypes picks Container's overload that takes no parameters.
				yield return AccessTools.Method(typeof(Container), "DropAllItems", System.Type.EmptyTypes);
				yield return AccessTools.Method(typeof(CookingStation), "DropAllItems");
				yield return AccessTools.Method(typeof(Fermenter), "DropAllItems");
				yield return AccessTools.Method(typeof(Smelter), "DropAllItems");
				yield return AccessTools.Method(typeof(ArmorStand), "OnDestroyed");
				yield return AccessTools.Method(typeof(ItemStand), "OnDestroyed");
				yield return AccessTools.Method(typeof(Turret), "OnDestroyed");
				yield return AccessTools.Method(typeof(Piece), "DropResources");
			}

			/// <summary>
			/// __state is true only for the call that opened the list, so only that call closes it
			/// in the Finalizer.
			/// </summary>
			private static void Prefix(Component __instance, out bool __state)
			{
				// GetComponentInParent also looks at the object itself, so this covers both a
				// Piece on the same object and one above it.
				Piece piece = KeptItems._falling == null ? __instance.GetComponentInParent<Piece>() : null;
				__state = piece != null && piece.IsPlacedByPlayer();
				if (__state)
				{
					KeptItems._falling = new List<ItemDrop>();
				}
			}

			// <summary>
			//      Marks what was dropped and still exists
			// </summary>
			private static void Finalizer(bool __state)
			{
				if (!__state)
				{
					return;
				}
				List<ItemDrop> falling = KeptItems._falling;
				KeptItems._falling = null;
				// Items already destroyed compare equal to null in Unity, so they are skipped.
				foreach (ItemDrop drop in falling.Where(drop => drop != null))
				{
					Keep(drop.GetComponent<ZNetView>());
				}
			}
		}

		// <summary>
		//      Collects every thing that comes into being while a placed
		//      piece is dropping what it holds
		// </summary>
		[HarmonyPatch(typeof(ItemDrop), "Awake")]
		private static class ItemDrop_Awake
		{
			private static void Postfix(ItemDrop __instance)
			{
				// Awake runs for every item created anywhere, but an item is recorded only while a
				// list is open.
				_falling?.Add(__instance);
			}
		}

		// <summary>
		//      A thing that merges kept things into itself is kept too
		// </summary>
		/// <remarks>
		//      The kept ones of its kind nearby are noted first; when one of
		//      them is gone afterwards, it was merged in.
		// </remarks>
		[HarmonyPatch(typeof(ItemDrop), "AutoStackItems")]
		private static class ItemDrop_AutoStackItems
		{
			private static void Prefix(
				ItemDrop __instance,
				ZNetView ___m_nview,
				bool ___m_haveAutoStacked,
				out List<ZNetView> __state)
			{
				__state = null;
				ItemDrop.ItemData item = __instance.m_itemData;
				// Nothing is noted when the item has already stacked, is full, has no valid view,
				// or is kept already, because a merge could not make it newly kept.
				if (___m_haveAutoStacked || item.m_stack >= item.m_shared.m_maxStackSize || ___m_nview == null || !___m_nview.IsValid() || IsKept(__instance, ___m_nview.GetZDO()))
				{
					return;
				}
				// This gathers kept items of the same shared name within StackRange, on the item
				// layer and with a rigidbody.
				__state = Physics.OverlapSphere(__instance.transform.position, StackRange, LayerMask.GetMask("item"))
					.Where(hit => hit.attachedRigidbody != null)
					.Select(hit => hit.attachedRigidbody.GetComponent<ItemDrop>())
					.Where(other => other != null && other != __instance && other.m_itemData.m_shared.m_name == item.m_shared.m_name)
					.Select(other => new { Drop = other, View = other.GetComponent<ZNetView>() })
					.Where(other => other.View != null && other.View.IsValid() && IsKept(other.Drop, other.View.GetZDO()))
					.Select(other => other.View)
					.ToList();
			}

			private static void Postfix(ZNetView ___m_nview, List<ZNetView> __state)
			{
				// A noted neighbour that is null or invalid after the call is taken as merged in.
				// Any neighbour destroyed during the call counts the same way.
				if (__state != null && __state.Any(other => other == null || !other.IsValid()))
				{
					Keep(___m_nview);
				}
			}
		}

		// <summary>
		//      Marks a thing as kept
		// </summary>
		private static void Keep(ZNetView view)
		{
			if (view != null && view.IsValid())
			{
				view.GetZDO().Set(KeptKey, true);
			}
		}
	}
}
