/*
 * Keeps a four-slot holding area for items taken out of inventories. It is built by cloning the
 * game's container panel, and the cloned take-all and stack-all buttons are rewired to Close and
 * Empty. Move-modified clicks on inventory items (through the OnSelectedItem prefix) and dragged
 * items dropped on a slot both reach Put, which removes the item or part of its stack from its
 * source. Closing, hiding the GUI, death, saving, or Update noticing a lost session all go through
 * Close, which hands each held item to GiveBack. Empty reports the items and forgets them. Inside,
 * Elements and _owner are shared static state, and Shut clears _owner to end a session.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static ItemDrop;

namespace LorsaVel.TIMS
{
	internal static class TrashCan
	{
		/// <summary>
		/// Marks a held item with no position to return to. Its negative coordinates fail
		/// GiveBack's bounds check, so the item goes to any free slot instead.
		/// </summary>
		static readonly Vector2i Nowhere = new Vector2i(-1, -1);
		const int Slots = 4;
		const float Gap = 2f;
		static Player _owner;
		static RectTransform _button;
		static RectTransform _panel;
		static RectTransform _tooltips;
		static TMP_Text _title;
		static TMP_Text _weight;
		static TMP_Text _trash;
		/// <summary>
		/// Held items by slot index, with null meaning empty. The indices line up with Elements, so
		/// Show paints slot i from Inside[i].
		/// </summary>
		static readonly Held[] Inside = new Held[Slots];
		static readonly InventoryElement[] Elements = new InventoryElement[Slots];

		/// <summary>
		/// Reflection accessors into InventoryGui's private drag state. Click reads them to learn
		/// what is being dragged, from which inventory and how many.
		/// </summary>
		static readonly AccessTools.FieldRef<InventoryGui, GameObject> Dragged =
		AccessTools.FieldRefAccess<InventoryGui, GameObject>("m_dragGo");
		static readonly AccessTools.FieldRef<InventoryGui, ItemData> DraggedItem =
			AccessTools.FieldRefAccess<InventoryGui, ItemData>("m_dragItem");
		static readonly AccessTools.FieldRef<InventoryGui, Inventory> DraggedFrom =
			AccessTools.FieldRefAccess<InventoryGui, Inventory>("m_dragInventory");
		static readonly AccessTools.FieldRef<InventoryGui, int> DraggedAmount =
			AccessTools.FieldRefAccess<InventoryGui, int>("m_dragAmount");

		/// <summary>
		/// SetDragged with nulls clears the drag, UpdateCrafting refreshes the crafting panel after
		/// items move, and CloseChest closes an open container before the trash takes its place.
		/// </summary>
		static readonly Action<InventoryGui, ItemData, Inventory, int> SetDragged =
			AccessTools.MethodDelegate<Action<InventoryGui, ItemData, Inventory, int>>(
				AccessTools.Method(typeof(InventoryGui), "SetupDragItem"));
		static readonly Action<InventoryGui, bool> UpdateCrafting =
			AccessTools.MethodDelegate<Action<InventoryGui, bool>>(
				AccessTools.Method(typeof(InventoryGui), "UpdateCraftingPanel"));
		static readonly Action<InventoryGui> CloseChest =
			AccessTools.MethodDelegate<Action<InventoryGui>>(
				AccessTools.Method(typeof(InventoryGui), "CloseContainer"));

		/// <summary>
		/// Pairs a held item with its original grid position, so GiveBack can try to put it back
		/// exactly where it was.
		/// </summary>
		class Held
		{
			public ItemData Item;
			public Vector2i From;
		}

		static bool IsOpen => _panel != null && _panel.gameObject.activeSelf;

		// Trash can button
		public static void Create(InventoryGui gui, RectTransform gear)
		{
			Button button = Gear.Make(gui.m_stackAllButton, gui.m_player, "TIMS trash can");
			button.transform.Find("Icon").GetComponent<Image>().sprite = Ui.Art("trash.png");
			button.onClick.AddListener(Toggle);
			_button = (RectTransform)button.transform;
			// Placed right after the gear in sibling order with a centered pivot and anchors, so
			// Refresh can position it by offsetting from the gear.
			_button.SetSiblingIndex(gear.GetSiblingIndex() + 1);
			_button.pivot = _button.anchorMax = _button.anchorMin = new Vector2(0.5f, 0.5f);
			_button.sizeDelta = gear.sizeDelta;
		}

		// Trash can copy
		static void CreatePanel(InventoryGui gui)
		{
			_panel = UnityEngine.Object.Instantiate(gui.m_container,
				gui.m_container.parent);
			_panel.name = "TIMS trash";
			_panel.gameObject.SetActive(true);

			// Trash can content
			InventoryGrid original = gui.m_container.GetComponentInChildren<InventoryGrid>(true);
			InventoryGrid grid = _panel.GetComponentInChildren<InventoryGrid>(true);
			// These lookups replay sibling-index paths from the original container, so they rely
			// on the clone's hierarchy still matching, before anything in _panel is destroyed.
			Button take = Copied(gui, gui.m_takeAllButton);
			Button stack = Copied(gui, gui.m_stackAllButton);
			_title = Copied(gui, gui.m_containerName);
			_weight = Copied(gui, gui.m_containerWeight);
			_tooltips = grid.m_tooltipAnchor;
			// Iterates backwards because each DestroyImmediate shifts the indices of later
			// children.
			for (int i = grid.m_gridRoot.childCount - 1; i >= 0; i--)
			{
				UnityEngine.Object.DestroyImmediate(grid.m_gridRoot.GetChild(i).gameObject);
			}
			foreach (Button button in _panel.GetComponentsInChildren<Button>(true))
			{
				button.gameObject.SetActive(button == take || button == stack);
			}
			foreach (UIGamePad gamePad in _panel.GetComponentsInChildren<UIGamePad>(true))
			{
				UnityEngine.Object.DestroyImmediate(gamePad);
			}
			Use(take, Close);
			Use(stack, Empty);
			_trash = stack != null ? stack.GetComponentInChildren<TMP_Text>(true) : null;
			CreateSlots(original, grid);
			// The grid component goes only after CreateSlots has used its root, so the slots
			// answer only to this class's handlers.
			UnityEngine.Object.DestroyImmediate(grid);
			foreach (UIGroupHandler handler in _panel.GetComponentsInChildren<UIGroupHandler>(true))
			{
				UnityEngine.Object.DestroyImmediate(handler);
			}
			// Forces every canvas group in the copy to be visible and clickable, whatever state
			// was copied from the container.
			foreach (CanvasGroup group in _panel.GetComponentsInChildren<CanvasGroup>(true))
			{
				group.alpha = 1f;
				group.interactable = group.blocksRaycasts = true;
			}
		}

		// Find same object on trash
		static T Copied<T>(InventoryGui gui, T part) where T : Component
		{
			// Records the sibling index at each level from part up to the container, then replays
			// them in reverse from _panel. For example, child 2 of child 0 gives path [2, 0], read
			// back as _panel.GetChild(0).GetChild(2). Returns null when part is null or not under
			// the container.
			List<int> path = new List<int>();
			Transform node = part != null ? part.transform : null;
			while (node != null && node != gui.m_container)
			{
				path.Add(node.GetSiblingIndex());
				node = node.parent;
			}
			if (node == null)
			{
				return default;
			}
			node = _panel;
			for (int i = path.Count - 1; i >= 0; i--)
			{
				node = node.GetChild(path[i]);
			}
			return node.GetComponent<T>();
		}

		// Trash can button
		static void Use(Button button, UnityEngine.Events.UnityAction action)
		{
			if (button != null)
			{
				// A fresh event drops any listeners the copied button carried over.
				button.onClick = new Button.ButtonClickedEvent();
				button.onClick.AddListener(action);
				button.interactable = true;
			}
		}

		// Trash can slot
		static void CreateSlots(InventoryGrid original, InventoryGrid grid)
		{
			float space = original.m_elementSpace;
			// Centers the row. With width 300 and spacing 70, x = 150 − 140 = 10, so the slots sit
			// at 10, 80, 150 and 220.
			float x = ((RectTransform)grid.transform).rect.width / 2 - Slots * space / 2;
			for (int index = 0; index < Slots; index++)
			{
				// A local copy, so each lambda captures its own slot number rather than the shared
				// loop variable.
				int slot = index;
				GameObject element = UnityEngine.Object.Instantiate(original.m_elementPrefab,
					grid.m_gridRoot);
				((RectTransform)element.transform).anchoredPosition = new Vector2(x + index * space, 0);
				// Without drag handlers, items can't be dragged out of trash slots; they come back
				// only by left click.
				foreach (UIDragHandler drag in element.GetComponentsInChildren<UIDragHandler>(true))
				{
					UnityEngine.Object.DestroyImmediate(drag);
				}
				element.GetComponentInChildren<UIInputHandler>(true).m_onLeftDown =
					(_) => Click(slot);
				element.transform.Find("binding").GetComponent<TMP_Text>().enabled = false;
				InventoryElement part = Elements[index] = element.GetComponent<InventoryElement>();
				part.Initialize(index, 0);
				part.m_selected.SetActive(false);
				part.m_equiped.enabled = part.m_queued.enabled = part.m_noteleport.enabled =
					part.m_food.enabled = false;
			}
			// The root is one spacing tall because there is a single row.
			grid.m_gridRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, space);
			grid.ResetView();
		}

		// Click condition
		public static bool Takes(InventoryGui gui, ItemData item, InventoryGrid.Modifier mod)
		{
			// True only for a Move-modified click on an item while a session is active and nothing
			// is being dragged; otherwise the game handles the click.
			return _owner != null && IsOpen && item != null && mod == InventoryGrid.Modifier.Move &&
				!Dragged(gui);
		}

		// Trash can button
		public static void Refresh(InventoryGui gui, RectTransform gear)
		{
			if (_button == null)
			{
				return;
			}
			_button.gameObject.SetActive(TimsPlugin.TrashCan.Value);
			// Keeps the button Gap to the right of the gear; a 40-wide gear at x 100 puts it at x
			// 142.
			_button.localPosition = gear.localPosition + new Vector3(gear.rect.width + Gap, 0);
			if (!IsOpen)
			{
				return;
			}
			// An open chest takes the container spot, so it closes the trash and returns its
			// items.
			if (Gear.OpenChest != null)
			{
				Close();
				return;
			}
			_panel.localPosition = gui.m_container.localPosition;
		}

		// Trash can
		static void Toggle()
		{
			if (IsOpen)
			{
				Close();
				return;
			}
			// Each session starts with empty slots.
			Array.Clear(Inside, 0, Slots);
			_owner = Player.m_localPlayer;
			if (_owner == null)
			{
				return;
			}
			InventoryGui gui = InventoryGui.instance;
			// Any open chest is closed first, because the panel sits over the container area.
			if (Gear.OpenChest != null)
			{
				CloseChest(gui);
			}
			if (_panel == null)
			{
				// The panel is built on first use and then reused.
				CreatePanel(gui);
			}
			_panel.localPosition = gui.m_container.localPosition;
			_panel.gameObject.SetActive(true);
			Show();
		}

		// Trash can item
		static void Show()
		{
			UITooltip.HideTooltip();
			for (int index = 0; index < Slots; index++)
			{
				ItemData item = Inside[index]?.Item;
				InventoryElement element = Elements[index];
				element.m_icon.enabled = item != null;
				element.m_icon.color = Color.white;
				element.m_icon.sprite = item?.GetIcon();
				// Stack text such as "12/50" appears only for stackable items.
				element.m_amount.enabled = item != null && item.m_shared.m_maxStackSize > 1;
				element.m_amount.text = item != null ?
					item.m_stack + "/" + item.m_shared.m_maxStackSize : string.Empty;
				element.m_quality.enabled = item != null && item.m_shared.m_maxQuality > 1;
				element.m_quality.text = item != null ? item.m_quality.ToString() : string.Empty;
				// The durability bar appears only for items worn below their maximum.
				bool durable = item != null && item.m_shared.m_useDurability &&
					item.m_durability < item.GetMaxDurability();
				element.m_durability.gameObject.SetActive(durable);
				if (durable)
				{
					element.m_durability.SetValue(item.GetDurabilityPercentage());
				}
				element.m_tooltip.Set(item != null ? item.m_shared.m_name : string.Empty,
					item != null ? item.GetTooltip() : string.Empty, _tooltips, default);
			}
			if (_title != null)
			{
				_title.text = "Trash";
			}
			if (_trash != null)
			{
				_trash.text = "Trash";
			}
			if (_weight != null)
			{
				// Total weight rounded up, so 1.2 + 3.5 = 4.7 shows 5.
				_weight.text = Mathf.CeilToInt(Inside.Where((held) => held != null)
					.Sum((held) => held.Item.GetWeight())).ToString();
			}
		}

		// Trash can item ctrl
		static void Click(int slot)
		{
			InventoryGui gui = InventoryGui.instance;
			// Clicks are ignored when the session's player is gone, replaced or teleporting.
			if (_owner == null || _owner != Player.m_localPlayer || _owner.IsTeleporting())
			{
				return;
			}
			// With nothing dragged, a click returns that slot's item.
			if (!Dragged(gui))
			{
				GiveBack(slot);
				Show();
				return;
			}
			// If the dragged item has already left its source, the drag is just cleared. Otherwise
			// it is cleared only when Put succeeds, so a refused item stays on the cursor.
			if (!DraggedFrom(gui).ContainsItem(DraggedItem(gui)) ||
				Put(DraggedFrom(gui), DraggedItem(gui), DraggedAmount(gui), slot))
			{
				SetDragged(gui, null, null, 1);
				UpdateCrafting(gui, false);
			}
		}

		// Trash can item remove
		static bool Put(Inventory from, ItemData item, int amount, int slot = 0)
		{
			// Quest items and equipped or queued items are refused with a message and stay where
			// they are.
			if (item.m_shared.m_questItem)
			{
				_owner.Message(MessageHud.MessageType.Center, "$msg_cantdrop");
				return false;
			}
			if (item.m_equipped || _owner.IsItemEquiped(item) || _owner.IsEquipActionQueued(item))
			{
				_owner.Message(MessageHud.MessageType.Center, "Unequip it first");
				return false;
			}
			// An occupied target falls back to the first empty slot; FindIndex gives -1 when all
			// four slots are full.
			if (Inside[slot] != null)
			{
				slot = Array.FindIndex(Inside, (held) => held == null);
			}
			if (slot < 0)
			{
				_owner.Message(MessageHud.MessageType.Center, "The trash is full");
				return false;
			}
			// From is kept only for sources that BagSlots.IsBag accepts; any other source gets
			// Nowhere.
			Held held = new Held
			{
				Item = item,
				From = BagSlots.IsBag(from) ? item.m_gridPos : Nowhere,
			};
			// A partial amount stores a clone with that amount while RemoveItem takes the same
			// amount from the original. Moving 5 of 20 leaves 15 in the inventory and a 5-stack in
			// the trash.
			if (amount < item.m_stack)
			{
				held.Item = item.Clone();
				held.Item.m_stack = amount;
				if (!from.RemoveItem(item, amount))
				{
					return false;
				}
			}
			else
			{
				if (!from.RemoveItem(item))
				{
					return false;
				}
			}
			// Stored only after removal succeeded, so a failed removal leaves the trash unchanged.
			Inside[slot] = held;
			InventoryGui.instance.m_moveItemEffects.Create(_owner.transform.position,
				Quaternion.identity);
			Show();
			return true;
		}

		// Trash can item back
		static void GiveBack(int slot)
		{
			Held held = Inside[slot];
			if (held == null)
			{
				return;
			}
			// The slot is cleared before the item is re-added.
			Inside[slot] = null;
			Inventory player = _owner.GetInventory();
			// Tries the original position only when it is inside the grid and empty, then any free
			// slot. If both fail, the item drops one unit forward and one up from the player.
			if ((held.From.x >= 0 && held.From.y >= 0 && held.From.x < player.GetWidth() &&
					held.From.y < player.GetHeight() && player.GetItemAt(held.From.x,
					held.From.y) == null && player.AddItem(held.Item, held.From)) ||
				player.AddItem(held.Item))
			{
				return;
			}
			Transform body = _owner.transform;
			ItemDrop.DropItem(held.Item, held.Item.m_stack, body.position + body.forward +
				body.up, body.rotation).OnPlayerDrop();
		}

		// Trash can close
		static void Close()
		{
			// Without an owner there is no inventory to return items to, so it only resets.
			if (_owner != null)
			{
				for (int slot = 0; slot < Slots; slot++)
				{
					GiveBack(slot);
				}
			}
			Shut();
		}

		// Trash can shut
		static void Shut()
		{
			// Forgets held items without returning them; Close returns them first, and Empty does
			// not.
			Array.Clear(Inside, 0, Slots);
			_owner = null;
			if (_panel != null)
			{
				UITooltip.HideTooltip();
				_panel.gameObject.SetActive(false);
			}
		}

		// Trash can empty
		static void Empty()
		{
			if (_owner == null || _owner != Player.m_localPlayer)
			{
				return;
			}
			// Groups by item name for the message, so slots holding 10 and 5 of one item report 15
			// followed by its name. Shut then discards them; Put already removed them from their
			// inventories.
			List<string> names = Inside.Where((held) => held != null)
				.GroupBy((held) => held.Item.m_shared.m_name)
				.Select((kind) => kind.Sum((held) => held.Item.m_stack) + " " + kind.Key).ToList();
			if (names.Count > 0)
			{
				_owner.Message(MessageHud.MessageType.Center, "Deleted " + string.Join(", ",
					names.ToArray()));
			}
			Shut();
		}

		// Trash can lost
		public static void Update()
		{
			// Closes and returns items when the owner changes, the panel or inventory GUI is no
			// longer shown, the owner teleports, or the option is turned off.
			if (_owner != null &&
				(_owner != Player.m_localPlayer || !IsOpen || !InventoryGui.IsVisible() ||
				_owner.IsTeleporting() || !TimsPlugin.TrashCan.Value))
			{
				Close();
			}
		}

		/// <summary>
		/// Hiding the inventory closes the trash, so items are returned before the screen goes
		/// away.
		/// </summary>
		[HarmonyPatch(typeof(InventoryGui), "Hide")]
		static class InventoryGui_Hide
		{
			static void Prefix()
			{
				if (TrashCan._owner != null)
				{
					TrashCan.Close();
				}
			}
		}

		/// <summary>
		/// Running first on death returns held items to the inventory before the death handling
		/// reads it.
		/// </summary>
		[HarmonyPatch(typeof(Player), "OnDeath")]
		static class Player_OnDeath
		{
			[HarmonyPriority(Priority.First)]
			static void Prefix(Player __instance)
			{
				if (TrashCan._owner != null && TrashCan._owner == __instance)
				{
					TrashCan.Close();
				}
			}
		}

		/// <summary>
		/// Returns held items before saving, so the saved inventory includes them.
		/// </summary>
		[HarmonyPatch(typeof(Player), "Save")]
		static class Player_Save
		{
			[HarmonyPriority(Priority.First)]
			static void Prefix(Player __instance)
			{
				if (TrashCan._owner != null && TrashCan._owner == __instance)
				{
					TrashCan.Close();
				}
			}
		}

		[HarmonyPatch(typeof(InventoryGui), "OnSelectedItem")]
		static class InventoryGui_OnSelectedItem
		{
			[HarmonyPriority(Priority.First)]
			static bool Prefix(InventoryGui __instance, InventoryGrid grid, ItemData item, InventoryGrid.Modifier mod)
			{
				if (!TrashCan.Takes(__instance, item, mod) || TrashCan._owner.IsTeleporting())
				{
					return true;
				}

				// Moves the whole stack, preferring slot 0. Returning false skips the game's own
				// handling even when Put refuses.
				if (TrashCan.Put(grid.GetInventory(), item, item.m_stack, 0))
				{
					TrashCan.UpdateCrafting(__instance, false);
				}

				return false;
			}
		}
	}
}
