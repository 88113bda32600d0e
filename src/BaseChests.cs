/*
 * Keeps a list of containers as they wake and picks the ones a player may draw from: those inside
 * the area the given benches cover, or in a cart or ship within range. A chest must also be on the
 * same side of an interior boundary as the search point and pass the access and ward checks.
 * Before items move, a caller sends Ask and then polls IsWaiting or IsReady. The response patch
 * writes each answer into the shared Asked table.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LorsaVel.TIMS
{
	internal static class BaseChests
	{
		private static readonly Func<Container, long, bool> CheckAccess = AccessTools.MethodDelegate<Func<Container, long, bool>>(AccessTools.Method(typeof(Container), "CheckAccess"));
		private static readonly Func<Container, bool> LoadContents = AccessTools.MethodDelegate<Func<Container, bool>>(AccessTools.Method(typeof(Container), "Load"));
		/// <summary>
		/// Destroyed containers compare equal to null in Unity, so each search drops them before it
		/// starts.
		/// </summary>
		private static readonly List<Container> All = new List<Container>();
		/// <summary>
		/// One entry per chest whose save owner has been asked; Granted stays null until the answer
		/// arrives.
		/// </summary>
		private static readonly Dictionary<Container, Request> Asked = new Dictionary<Container, Request>();
		public const float LongestWait = 2f;
		/// <summary>
		/// Seconds after which an unanswered request counts as lost, so Ask may send again and a
		/// late answer goes to the game's own handler.
		/// </summary>
		private const float Forgotten = 30f;

		private class Request
		{
			public float When;
			public bool? Granted;
		}

		[HarmonyPatch(typeof(Container), "Awake")]
		private static class Container_Awake
		{
			private static void Postfix(Container __instance)
			{
				All.Add(__instance);
			}
		}

		[HarmonyPatch(typeof(Container), "RPC_StackResponse")]
		private static class Container_RPC_StackResponse
		{
			/// <summary>
			/// Returning false skips the game's handler. Example: asked at 10 s and answered at 11
			/// s, the entry stays with Granted set for IsReady. Answered at 15 s, the entry is
			/// removed because it is past LongestWait, and the answer is still swallowed. Answered
			/// at 45 s, the entry is removed and the game handles the answer.
			/// </summary>
			private static bool Prefix(Container __instance, bool granted)
			{
				if (!Asked.TryGetValue(__instance, out var request) || request.Granted != null)
					return true;

				bool recent = Time.time - request.When < Forgotten;
				if (!recent || Time.time - request.When > LongestWait)
					Asked.Remove(__instance);

				request.Granted = granted;
				return !recent;
			}
		}

		public static List<BaseChest> Find(Player player, List<CraftingStation> benches)
		{
			Vector3 point = player.transform.position;
			return !Wards.Allow(point) ? new List<BaseChest>() : Find(player, benches, point);
		}

		public static List<BaseChest> Find(Player player, List<CraftingStation> benches, Vector3 from, bool delivering = false)
		{
			var playerId = Game.instance.GetPlayerProfile().GetPlayerID();

			All.RemoveAll(container => container == null);
			var result = new List<BaseChest>();

			foreach (var container in All)
			{
				var point = container.transform.position;

				// The interior test keeps an indoor search from reaching outdoor chests, and the
				// reverse; Other holds the delivery owner when MayUse needed one.
				if (ChestRules.Save(container) is ZDO save && container.GetInventory() != null && (Base.Covers(benches, point) || Travels(container) && IsInRange(point, from)) && Character.InInterior(point) == Character.InInterior(from) && MayUse(container, playerId, delivering, out var other))
					result.Add(new BaseChest { Container = container, Save = save, Distance = Vector3.Distance(from, point), Other = other });
			}

			return result;
		}

		public static List<BaseChest> FindTravelling(Player player, bool delivering = false)
		{
			long playerId = Game.instance.GetPlayerProfile().GetPlayerID();

			All.RemoveAll(container => container == null);
			var result = new List<BaseChest>();

			foreach (var container in All)
			{
				// No distance or interior test here, so Distance stays zero.
				if (ChestRules.Save(container) is ZDO save && container.GetInventory() != null && Travels(container) && MayUse(container, playerId, delivering, out long other))
					result.Add(new BaseChest { Container = container, Save = save, Other = other });
			}

			return result;
		}

		private static bool MayUse(Container container, long player, bool delivering, out long other)
		{
			other = 0L;
			// Unbuilt pieces and rune vaults never count, whoever asks.
			if (!Gear.IsBuilt(container) || IsVault(container))
				return false;

			var point = container.transform.position;

			if (CheckAccess(container, player))
				return Wards.Allow(point);

			// Without the local player's access, a chest counts only while delivering: its
			// delivery owner must pass both the access check and the ward at the chest.
			other = delivering ? Deliveries.OwnerOf(container) : 0L;
			return other != 0L && CheckAccess(container, other) && Wards.Allow(other, point);
		}

		/// <summary>Whether the travelling container is close enough to the point.</summary>
		public static bool IsInRange(Vector3 travelling, Vector3 point)
		{
			// Only horizontal distance counts, and squares are compared to avoid a root: with
			// range 10, an offset of 6 by 8 gives 100, which is in range.
			float x = travelling.x - point.x, z = travelling.z - point.z;
			float range = TimsPlugin.CartAndShipRange.Value;
			return x * x + z * z <= range * range;
		}

		/// <summary>Whether the chest is in a cart or on a ship.</summary>
		public static bool Travels(Container container) => container.m_wagon != null || container.GetComponentInParent<Vagon>() != null || container.GetComponentInParent<Ship>() != null;

		/// <summary>Reloads a chest's contents.</summary>
		public static void Reload(Container chest) => LoadContents(chest);

		/// <summary>Whether the container is a rune vault.</summary>
		private static bool IsVault(Container container) => Utils.GetPrefabName(container.gameObject).StartsWith("PT_RuneVault", StringComparison.Ordinal);

		/// <summary>Asks the owner of the chest's save to hand it over to this peer.</summary>
		public static void Ask(Container chest)
		{
			if (chest == null)
				return;

			bool known = Asked.TryGetValue(chest, out var request);
			// An unanswered request under Forgotten seconds old blocks a new one, so repeated
			// calls send one RPC.
			if (known && request.Granted == null && Time.time - request.When < Forgotten)
				return;

			if (known)
				Asked.Remove(chest);

			if (ChestRules.Save(chest) is ZDO save && !chest.IsOwner())
			{
				// A save nobody owns is claimed at once with no request; a chest this peer already
				// owns needs neither.
				if (!save.HasOwner())
					save.SetOwner(ZDOMan.GetSessionID());
				else
				{
					Asked[chest] = new Request { When = Time.time };
					ZRoutedRpc.instance.InvokeRoutedRPC(save.GetOwner(), save.m_uid, "RPC_RequestStack", Game.instance.GetPlayerProfile().GetPlayerID());
				}
			}
		}

		/// <summary>Whether the owner of the chest's save has not answered for it yet.</summary>
		public static bool IsWaiting(Container chest) => chest != null && Asked.TryGetValue(chest, out var request) && request.Granted == null;

		/// <summary>Whether this peer owns the chest and no request for it is pending or refused.</summary>
		public static bool IsReady(Container chest)
		{
			if (chest == null)
				return false;

			// An answered entry is removed here, so a refusal is reported once; request is null
			// when there is no entry.
			bool waiting = Asked.TryGetValue(chest, out var request) && request.Granted != true;
			if (request != null && request.Granted != null)
				Asked.Remove(chest);

			return !waiting && chest.IsOwner();
		}
	}
}
