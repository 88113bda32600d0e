/*
 * Decides, for each item that the local player's auto pickup reaches, whether it is picked up,
 * left lying, or destroyed. A transpiler replaces the game's read of ItemDrop.m_autoPickup in
 * Player.AutoPickup with a call to IsWanted. IsWanted asks FateOf, which caches the fate of each
 * prefab until the saved marks, the delete list or the current item tree change. The marks are
 * ChestFilter text and the delete list is a newline-joined set of line keys, both kept in the
 * player's custom data. Save trims the delete list down to lines that are still marked.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace LorsaVel.TIMS
{
    // <summary>
    //      What the player has marked to be left where it lands instead of
    //      being picked up, or destroyed on the ground
    // </summary>
    /// <remarks>
    //      The marks are kept in the player's custom data, so they go with
    //      the character from one world to the next. The game's auto pickup
    //      asks here instead of reading the item's own flag.
    // </remarks>
	internal static class LeftBehind
	{
		/// <summary>
		/// This custom-data key holds the ChestFilter text. A missing or empty value means nothing
		/// is marked.
		/// </summary>
		private const string SaveKey = "TIMS_leave";

		// <summary>
		//      The lines whose things are destroyed on the ground, one key
		//      a line
		// </summary>
		private const string DeleteKey = "TIMS_delete";
		private const char Line = '\n';
		/// <summary>
		/// Maps a prefab name to its fate. The whole map is cleared whenever the marks, the delete
		/// list or the tree change.
		/// </summary>
		private static readonly Dictionary<string, Fate> Known = new Dictionary<string, Fate>();

		// <summary>
		//      The two notes the known fates were worked out from
		/// <remarks>
		//      What is known about the things is remembered until either
		//      note or the tree changes.
		// </remarks>
		/// </summary>
		private static string _saved = string.Empty;
		private static string _savedDeleted = string.Empty;

		// <summary>
		//      The lines whose things are destroyed, as last read
		// </summary>
		private static HashSet<string> _deleted = new HashSet<string>();

		// <summary>
		//      The marks as last read
		// </summary>
		private static ChestFilter _filter = ChestFilter.Parse(string.Empty);

		// <summary>
		//      The tree the known fates were worked out with
		// </summary>
		private static ItemTree _tree;

		// <summary>
		//      What the player has marked, unset where none has been
		// </summary>
		public static ChestFilter Load(Player player)
		{
			return ChestFilter.Parse(Saved(player));
		}

		// <summary>
		//      Saves what the player has marked
		/// <remarks>
		//      A line that is no longer marked, or every line when nothing
		//      is, stops being destroyed as well.
		// </remarks>
		/// </summary>
		public static void Save(Player player, ChestFilter filter)
		{
			player.m_customData[SaveKey] = filter.ToString();
			HashSet<string> deleted = Deleted(player);
			// This reads back the delete list just stored and drops every key whose line is no
			// longer ticked. A key that finds no line in the current tree is kept, because
			// FindLine returns null for it.
			if (deleted.RemoveWhere(key => filter.IsEmpty || (ItemTree.Current.FindLine(key) is Node line && !filter.IsTicked(line))) > 0)
			{
				SaveDeleted(player, deleted);
			}
		}

		// <summary>
		//      The keys of the lines whose things the player wants destroyed
		// </summary>
		/// <remarks>
		//      Each key is brought up to date as it is read.
		// </remarks>
		public static HashSet<string> Deleted(Player player)
		{
			// Splitting an empty string gives one empty piece, and the length check drops it.
			// Duplicate keys collapse into one.
			return new HashSet<string>(
				Saved(player, DeleteKey).Split(Line).Where(key => key.Length > 0).Select(ChestFilter.Renew));
		}

		// <summary>
		//      Adds or takes off one line from what is to be destroyed
		// </summary>
		public static void SetDeleted(Player player, Node line, bool delete)
		{
			HashSet<string> deleted = Deleted(player);
			// Add and Remove return false when nothing changed, so the data is written only on a
			// real change.
			if (delete ? deleted.Add(line.Key) : deleted.Remove(line.Key))
			{
				SaveDeleted(player, deleted);
			}
		}

		// <summary>
		//      Writes down what is to be destroyed, in ordinal order
		// </summary>
		private static void SaveDeleted(Player player, HashSet<string> deleted)
		{
			// Sorting makes the same set always produce the same text. FateOf compares this text
			// to detect changes, so an unchanged set does not clear its cache.
			player.m_customData[DeleteKey] = string.Join(Line.ToString(), deleted.OrderBy(key => key, System.StringComparer.Ordinal).ToArray());
		}

		// <summary>
		//      Whether the things of a line may be destroyed
		// </summary>
		public static bool CanDelete(Node line)
		{
			// Build sets Model only on lines, from the first item to reach each one. A category or
			// group therefore has no model and can never be destroyed.
			return line.Model != null && line.Model.TryGetComponent(out ItemDrop drop) && AutoVoid.IsDisposable(drop.m_itemData);
		}

		// <summary>
		//      What the player has saved under a key, or empty
		// </summary>
		private static string Saved(Player player, string key = SaveKey)
		{
			return player.m_customData.TryGetValue(key, out string saved) ? saved : string.Empty;
		}
		
		// <summary>
		//      Which way a thing has been decided, from what the player has
		//      marked
		// </summary>
		private static Fate FateOf(Player player, ItemDrop drop)
		{
			string saved = Saved(player);
			// With nothing marked, the tree is not even built.
			if (saved.Length == 0)
			{
				// <summary>
				//      Nothing marked, everything is picked up
				// </summary>
				return Fate.Wanted;
			}
			string deleted = Saved(player, DeleteKey);
			ItemTree tree = ItemTree.Current;
			// Any one of the three changing brings all of the read state up to date and wipes
			// every remembered fate.
			if (saved != _saved || deleted != _savedDeleted || tree != _tree)
			{
				_saved = saved;
				_savedDeleted = deleted;
				_deleted = Deleted(player);
				_tree = tree;
				_filter = ChestFilter.Parse(saved);
				Known.Clear();
			}
			GameObject asset = drop.m_itemData.m_dropPrefab;
			// The name of the item's drop prefab is preferred, because _places is keyed by the
			// names of the prefabs in ObjectDB. Otherwise the prefab name of the object itself is
			// used.
			string prefab = asset != null ? asset.name : Utils.GetPrefabName(drop.gameObject);
			if (!Known.TryGetValue(prefab, out Fate fate))
			{
				// <summary>
				//      A thing the tree does not know is picked up
				// </summary>
				fate = tree.Find(prefab) is Node line && _filter.IsTicked(line)
					? line.IsLine && _deleted.Contains(line.Key)
						? Fate.Deleted
						: Fate.Left
					: Fate.Wanted;
				Known[prefab] = fate;
			}
			return fate;
		}
		
		// <summary>
		//      Destroys a thing on the ground when that is allowed
		/// <remarks>
		//      Only when deleting is switched on, the thing is within pickup
		//      range, not a piece, not kept, not an egg or a fish, not in
		//      tar, not picked up before, disposable and allowed by wards.
		// </remarks>
		/// </summary>
		private static void Delete(Player player, ItemDrop drop)
		{
			ZNetView view = drop.GetComponent<ZNetView>();
			// Distance is measured from one unit above the player's position and compared with the
			// player's auto pickup range.
			if (!TimsPlugin.DeleteOnPickup.Value
				|| view == null
				|| !view.IsValid()
				|| drop.IsPiece()
				|| KeptItems.IsKept(drop, view.GetZDO())
				|| drop.GetComponent<EggGrow>() != null
				|| drop.GetComponent<Fish>() != null
				|| !Wards.Allow(drop.transform.position)
				|| Vector3.Distance(drop.transform.position, player.transform.position + Vector3.up) > player.m_autoPickupRange)
			{
				return;
			}
			if (!drop.CanPickup(true))
			{
				// <summary>
				//      Asks to own it, so it can be destroyed on a later try
				// </summary>
				drop.RequestOwn();
				return;
			}
			// The item's data is loaded before m_itemData is read for the last checks.
			drop.Load();
			if (!drop.InTar() && !drop.m_itemData.m_pickedUp && AutoVoid.IsDisposable(drop.m_itemData))
			{
				ZNetScene.instance.Destroy(drop.gameObject);
			}
		}

		// <summary>
		//      Whether auto pickup is to take a thing, destroying one that
		//      is marked for it
		// </summary>
		private static bool IsWanted(ItemDrop drop)
		{
			// Items that do not auto pickup anyway, and any call made while there is no local
			// player, keep the game's answer unchanged.
			if (!drop.m_autoPickup || Player.m_localPlayer == null)
			{
				return drop.m_autoPickup;
			}
			Player player = Player.m_localPlayer;
			Fate fate = FateOf(player, drop);
			if (fate == Fate.Deleted)
			{
				// A destroyed item also returns false, so auto pickup never takes it.
				Delete(player, drop);
			}
			return fate == Fate.Wanted;
		}
		
		private enum Fate
		{
			// <summary>
			//      Picked up the way it always has
			// </summary>
			Wanted,
			
			// <summary>
			//      Left where it lands
			// </summary>
			Left,
			
			// <summary>
			//      Destroyed on the ground without being picked up
			// </summary>
			Deleted,
		}
		
		// <summary>
		//      Makes auto pickup ask here
		// </summary>
		[HarmonyPatch(typeof(Player), "AutoPickup")]
		private static class Player_AutoPickup
		{
			// <summary>
			//      Replaces the read of the item's auto pickup flag with a
			//      call to IsWanted
			// </summary>
			private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> code)
			{
				// ldfld pops the ItemDrop and pushes a bool, and a static call to
				// IsWanted(ItemDrop) does the same to the stack. Changing only the opcode and
				// operand keeps the stack balanced and keeps any labels on the instruction.
				List<CodeInstruction> instructions = code.ToList();
				int found = 0;
				foreach (CodeInstruction instruction in instructions)
				{
					if (instruction.LoadsField(AccessTools.Field(typeof(ItemDrop), nameof(ItemDrop.m_autoPickup))))
					{
						instruction.opcode = System.Reflection.Emit.OpCodes.Call;
						instruction.operand = AccessTools.Method(typeof(LeftBehind), nameof(IsWanted));
						found++;
					}
				}
				// Every matching read is replaced either way. The warning only reports a count
				// other than one.
				if (found != 1)
				{
					TimsPlugin.Log.LogWarning($"Found {found} places to ask what not to pick up, instead of 1");
				}
				return instructions;
			}
		}
	}
}
