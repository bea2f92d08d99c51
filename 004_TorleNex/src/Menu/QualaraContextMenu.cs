/*
 * Builds WinForms context menus from menu items supplied by a host and by the clicked object,
 * sorted into ordered groups with separators between them. BuildContextMenu gathers the items per
 * group, turns them into ToolStripMenuItem objects and keeps the result as the current menu. When
 * that menu opens, its handler runs the items' appearance callbacks and applies any new text or
 * enabled state by item name through ModifyMenuItem. Click handlers are held strongly in a list
 * and weakly in each item's Tag. The closed handler detaches events and clears this state, and
 * building a new menu first closes the previous one, so one menu at most is current.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Threading;
using JetBrains.Annotations;
using Qualara;

namespace TorleNex.Menu
{
	public class QualaraContextMenuController : IDisposable
	{
		/// <summary>
		/// Bucket for one group, keyed by name; Items is filled while building, and OrderNo sets
		/// the group's place among the other groups.
		/// </summary>
		private struct MenuGroup
		{
			public readonly string Name;
			public readonly int OrderNo;
			public readonly IList<ICrsMenuItem> Items;
			public MenuGroup(string name, int orderNo)
			{
				Name = name;
				OrderNo = orderNo;
				Items = new List<ICrsMenuItem>();
			}
		}

		/// <summary>
		/// Pairs an item name with its appearance callback; equality and hash use the name and the
		/// callback's Method only, so two delegates over the same method on different targets
		/// compare equal.
		/// </summary>
		private struct CustomItemAppearanceArgs : IEquatable<CustomItemAppearanceArgs>
		{
			[NotNull]
			public readonly string Name;
			[NotNull]
			public readonly Func<CustomItemAppearance> Handler;

			public CustomItemAppearanceArgs(string name, Func<CustomItemAppearance> handler)
			{
				Name = name;
				Handler = handler;
			}

			public bool Equals(CustomItemAppearanceArgs other)
			{
				return string.Equals(Name, other.Name) && Handler.Method.Equals(other.Handler.Method);
			}

			public override bool Equals(object obj)
			{
				if (ReferenceEquals(null, obj)) return false;
				return obj is CustomItemAppearanceArgs && Equals((CustomItemAppearanceArgs)obj);
			}

			public override int GetHashCode()
			{
				return (Name.GetHashCode() * 397) ^ Handler.Method.GetHashCode();
			}
		}

		/// <summary>
		/// Argument handed to the async appearance load: the menu it belongs to and the callbacks
		/// to run for it.
		/// </summary>
		private struct CustomAppearanceMenuArgs 
		{
			[NotNull]
			public readonly ContextMenuStrip Menu;
			[NotNull]
			public readonly IList<CustomItemAppearanceArgs> Items;
			public CustomAppearanceMenuArgs(ContextMenuStrip menu, IList<CustomItemAppearanceArgs> items)
			{
				Menu = menu;
				Items = items;
			}
		}

		private readonly ICrsContextMenuHost host;

		/// <summary>
		/// The menu currently built or shown, or null; it is compared against event senders so that
		/// events from older menus are ignored.
		/// </summary>
		private ContextMenuStrip lastMenu;
		/// <summary>
		/// Strong references to the current menu's click handlers, needed because each item's Tag
		/// holds only a WeakReference to its handler.
		/// </summary>
		private readonly IList<EventHandler> lastHandlers;
		private readonly IList<CustomItemAppearanceArgs> lastCustomAppearanceHandlers;

		public QualaraContextMenuController(ICrsContextMenuHost host)
		{
			this.host = host;
			lastMenu = null;
			lastHandlers = new List<EventHandler>();
			lastCustomAppearanceHandlers = new List<CustomItemAppearanceArgs>();
		}

		/// <summary>
		/// Returns null when neither the host nor the clicked object adds any item. Any earlier
		/// menu is closed and its state dropped first, so at most one menu is tracked.
		/// </summary>
		virtual public ContextMenuStrip BuildContextMenu([CanBeNull] ICrsContextMenuProvider clickedObject, Point mouseScreenPoint)
		{
			if (lastMenu != null)
			{
				lastMenu.Close();
				lastMenu = null;
				lastHandlers.Clear();
				lastCustomAppearanceHandlers.Clear();
			}
			// Host groups are registered first so they keep their declared OrderNo; a null group
			// name is stored under the empty string, and a repeated name replaces the earlier
			// group.
			var groups = new Dictionary<string, MenuGroup>();
			var hostGroups = host.GetGroups();
			if (hostGroups != null)
			{
				foreach (var g in hostGroups)
				{
					var name = g.Name ?? "";
					groups[name] = new MenuGroup(name, g.OrderNo);
				}
			}

			AddItems(groups, host, mouseScreenPoint);
			// When the host itself was clicked, its items are skipped here so they are not added
			// twice; a null clickedObject adds nothing.
			if (!ReferenceEquals(clickedObject, host))
				AddItems(groups, clickedObject, mouseScreenPoint);

			// Collects every item, nested ones included, that has an appearance callback.
			var items = new List<ICrsMenuItem>();

			var resultMenu = new ContextMenuStrip();
			bool empty = true;
			foreach (var group in groups.Values.OrderBy(g => g.OrderNo))
			{
				// A separator is added only if the menu already has entries and its last entry has
				// non-empty text; a separator's text is empty, so a group that added nothing does
				// not cause two separators in a row.
				if (!empty && resultMenu.Items[resultMenu.Items.Count - 1].Text != "")
					resultMenu.Items.Add(new ToolStripSeparator());

				// Items within a group are added in OrderNo order; OrderBy is stable, so items
				// with equal numbers keep insertion order, with host items first.
				if (AddItemsToMenu(resultMenu.Items, items, group.Items.OrderBy(i => i.OrderNo)) > 0)
				{
					empty = false;
				}
			}
			var result = empty ? null : resultMenu;
			lastMenu = result;

			if (result != null)
			{
				if (items.Count > 0)
				{
					// The opened handler is attached only when some item has an appearance
					// callback; the closed handler is attached to every built menu.
					foreach (var menuItem in items) lastCustomAppearanceHandlers.Add(new CustomItemAppearanceArgs(menuItem.Name, menuItem.LoadCustomAppearanceHandler));
					result.Opened += menu_Opened;
				}
				result.Closed += menu_Closed;
			}
			return lastMenu;
		}

		/// <summary>
		/// Ignores senders that are not the current, undisposed menu. The worker step runs every
		/// callback in parallel and keeps only non-empty appearances; the completion step applies
		/// them by name unless the menu was disposed in the meantime.
		/// </summary>
		private void menu_Opened(object sender, EventArgs e)
		{
			var menu = sender as ContextMenuStrip;
			if (menu == null || !ReferenceEquals(menu, lastMenu) || menu.IsDisposed) return;
			menu.SingleTaskAsync(arg =>
				{
					if (arg.Items.Count <= 0) return null;
					return arg.Items.AsParallel().Select(item => new KeyValuePair<string, CustomItemAppearance>(item.Name, item.Handler())).Where(kvp => kvp.Value != null && !kvp.Value.IsEmpty).ToList();
				},
				(arg, r) =>
				{
					if (r == null || arg.Menu.IsDisposed) return;
					foreach (var kvp in r)
					{
						ModifyMenuItem(kvp.Key, kvp.Value.NewText, kvp.Value.NewEnabled);
					}
				}, new CustomAppearanceMenuArgs(menu, lastCustomAppearanceHandlers));
		}

		/// <summary>
		/// Detaches both handlers and clears the menu's items. Current-menu state is reset only if
		/// this is still the current menu, so closing an older menu does not wipe a newer menu's
		/// callbacks.
		/// </summary>
		private void menu_Closed(object sender, ToolStripDropDownClosedEventArgs e)
		{
			var menu = sender as ContextMenuStrip;
			if (menu != null)
			{
				menu.Closed -= menu_Closed;
				menu.Opened -= menu_Opened;
				if (ReferenceEquals(lastMenu, menu))
				{
					lastMenu = null;
					lastCustomAppearanceHandlers.Clear();
				}
				menu.Items.Clear();
				lastHandlers.Clear();
			}
		}

		/// <summary>
		/// Returns the number of items added at this level only; nested items are not counted, but
		/// their callbacks are still collected into itemsWithHandlers. Example: two top-level items
		/// with three children between them return 2.
		/// </summary>
		private int AddItemsToMenu(ToolStripItemCollection menuItems, IList<ICrsMenuItem> itemsWithHandlers, IEnumerable<ICrsMenuItem> items)
		{
			int i = 0;
			foreach (var menuItemInfo in items)
			{
				++i;
				if(menuItemInfo.LoadCustomAppearanceHandler != null) itemsWithHandlers.Add(menuItemInfo);
				// ShowShortcutKeys is on only when ShortcutKeys is not zero, that is, not
				// Keys.None.
				var menuItem = new ToolStripMenuItem(menuItemInfo.DisplayName, menuItemInfo.Icon, HandleItemClick)
				{
					Name = menuItemInfo.Name, Enabled = menuItemInfo.Enabled, Tag = new WeakReference<EventHandler>(menuItemInfo.Handler), ShortcutKeys = menuItemInfo.ShortcutKeys,
					ShortcutKeyDisplayString = menuItemInfo.ShortcutKeysDisplay, ShowShortcutKeys = (uint)menuItemInfo.ShortcutKeys != 0u
				};
				lastHandlers.Add(menuItemInfo.Handler);

				var subItems = menuItemInfo.ChildItems;
				if(subItems != null) AddItemsToMenu(menuItem.DropDownItems, itemsWithHandlers, subItems);
				// A dropdown menu's children act as radio options: each checks on click, and
				// ToggleRadioCheckboxes unchecks the others. For other items, Indeterminate in the
				// item info means the check state is left unchanged.
				if (menuItemInfo.IsDropdownMenu)
				{
					foreach (ToolStripMenuItem menuDropDownItem in menuItem.DropDownItems)
					{
						menuDropDownItem.CheckOnClick = true;
						menuDropDownItem.CheckedChanged += ToggleRadioCheckboxes;
					}
				}
				else
				{
					if(menuItemInfo.CheckState != CheckState.Indeterminate) menuItem.CheckState = menuItemInfo.CheckState;
				}

				menuItems.Add(menuItem);
			}
			return i;
		}

		/// <summary>
		/// Calls the handler only while the weak reference still yields one; lastHandlers keeps it
		/// alive while the menu is current.
		/// </summary>
		private static void HandleItemClick(object sender, EventArgs e)
		{
			var tag = (sender as ToolStripMenuItem)?.Tag as WeakReference<EventHandler>;
			var handler = tag?.GetTargetOrNull();
			handler?.Invoke(sender, e);
		}

		/// <summary>
		/// Acts only when an item becomes checked, so the unchecks it makes itself return early.
		/// Example: checking B among A, B and C unchecks A and C and leaves B as it is.
		/// </summary>
		private static void ToggleRadioCheckboxes(object s, EventArgs e)
		{
			var item = s as ToolStripMenuItem;
			if(item == null || !item.Checked) return;
			var parent = item.OwnerItem as ToolStripMenuItem;
			if(parent == null) return;
			foreach (ToolStripMenuItem menuItem in parent.DropDownItems)
			{
				var requireChecked = ReferenceEquals(menuItem, item);
				if (menuItem.Checked != requireChecked) menuItem.Checked = requireChecked;
			}
		}

		/// <summary>
		/// Providers receive the point in screen coordinates, while Show takes the same point
		/// relative to drawingControl.
		/// </summary>
		virtual public ContextMenuStrip ShowContextMenu([CanBeNull] ICrsContextMenuProvider clickedObject, Control drawingControl, int x, int y)
		{
			var cm = BuildContextMenu(clickedObject, drawingControl.PointToScreen(new Point(x, y)));
			if (cm != null) cm.Show(drawingControl, x, y);
			return cm;
		}

		public bool IsMenuVisible { get { return lastMenu != null && !lastMenu.IsDisposed && lastMenu.Visible; } }

		/// <summary>
		/// Returns true only if the text or enabled state really changed. Returns false when
		/// nothing is requested, no menu is current or no item has that name; Refresh runs only
		/// after a change.
		/// </summary>
		virtual public bool ModifyMenuItem(string name, string newText = null, bool? newEnabled = null)
		{
			if (newText == null && !newEnabled.HasValue) return false;
			var item = FindMenuItem(lastMenu, name);
			if (item == null)
				return false;
			bool modified = false;
			if (newText != null && item.Text != newText)
			{
				item.Text = newText;
				modified = true;
			}
			if (newEnabled != null && item.Enabled != newEnabled.Value)
			{
				item.Enabled = newEnabled.Value;
				modified = true;
			}
			if (modified)
			{
				lastMenu.Refresh();
			}
			return modified;
		}

		[CanBeNull]
		private ToolStripMenuItem FindMenuItem([CanBeNull] ContextMenuStrip menu, string name)
		{
			if (menu == null || menu.IsDisposed) return null;
			return FindMenuItem(menu.Items.OfType<ToolStripMenuItem>(), name);
		}

		/// <summary>
		/// Searches level by level: every item at one level is checked by name before any submenu
		/// is entered, and submenus are then searched in order, returning the first match. So a
		/// top-level match wins over a nested item with the same name.
		/// </summary>
		[CanBeNull]
		private ToolStripMenuItem FindMenuItem([CanBeNull] IEnumerable<ToolStripMenuItem> items, string name)
		{
			if (items == null) return null;

			foreach (var item in items)
			{
				if (item.Name == name) return item;
			}

			return items.Where(item => item.HasDropDownItems)
				.Select(item => FindMenuItem(item.DropDownItems.OfType<ToolStripMenuItem>(), name)).FirstOrDefault(foundItem => foundItem != null);
		}

		/// <summary>
		/// An item whose group is not yet known creates a group ordered after all existing ones:
		/// with groups at OrderNo 2 and 5, a new group gets 6 and the next new one 7. A null group
		/// name maps to the empty string.
		/// </summary>
		private static void AddItems(IDictionary<string, MenuGroup> groups, [CanBeNull] ICrsContextMenuProvider clickedObject, Point mouseScreenPoint)
		{
			var menuItems = clickedObject?.GetMenuItems(mouseScreenPoint);
			if (menuItems == null) return;
			foreach (var item in menuItems)
			{
				var groupName = item.GroupName ?? "";
				MenuGroup g;
				if (!groups.TryGetValue(groupName, out g))
				{
					g = new MenuGroup(groupName, groups.Values.MaxOrDefault(gr => gr.OrderNo, 0) + 1);
					groups[groupName] = g;
				}
				g.Items.Add(item);
			}
		}

		/// <summary>
		/// Disposes only the current menu, if there is one.
		/// </summary>
		public void Dispose()
		{
			if (lastMenu != null && !lastMenu.IsDisposed)
			{
				lastMenu.Dispose();
				lastMenu = null;
			}
		}

		[NotNull]
		public ICrsContextMenuHost GetHost()
		{
			return host;
		}
	}

	public class QualaraMenuItem : ICrsMenuItem
	{
		public const string MENU_SEPARATOR = "-";
		/// <summary>
		/// Separator entries carry "-" as their display text and have no name, group, icon or
		/// handler.
		/// </summary>
		public static QualaraMenuItem CreateSeparator(int orderNo)
		{
			return new QualaraMenuItem(MENU_SEPARATOR, null, null, null, null, orderNo);
		}

		public int OrderNo { get; set; }
		public string DisplayName { get; set; }
		public string Name { get; set; }
		public string GroupName { get; set; }
		public Image Icon { get; set; }
		public bool Enabled { get; set; }
		public EventHandler Handler { get; set; }
		public IEnumerable<ICrsMenuItem> ChildItems { get; set; }
		public bool IsDropdownMenu { get; set; }
		public CheckState CheckState { get; set; }
		public Func<CustomItemAppearance> LoadCustomAppearanceHandler { get; set; }
		public Keys ShortcutKeys { get; set; }
		[CanBeNull]
		public string ShortcutKeysDisplay { get; set; }

		/// <summary>
		/// Sets Enabled to true, IsDropdownMenu to false and ShortcutKeys to Keys.None; CheckState
		/// stays at its default, Unchecked.
		/// </summary>
		public QualaraMenuItem(string displayName, string name, string groupName, Image icon, EventHandler handler, int orderNo)
		{
			Handler = handler;
			DisplayName = displayName;
			Name = name;
			GroupName = groupName;
			Icon = icon;
			Handler = handler;
			OrderNo = orderNo;
			Enabled = true;
			IsDropdownMenu = false;
			ShortcutKeys = Keys.None;
		}

		public QualaraMenuItem([NotNull] string displayName, string name, string groupName, EventHandler handler, int orderNo) : this(displayName, name, groupName, null, handler, orderNo)
		{
		}

		/// <summary>
		/// Uses displayName as the Name too.
		/// </summary>
		public QualaraMenuItem([NotNull] string displayName, string groupName, EventHandler handler, int orderNo) : this(displayName, displayName, groupName, null, handler, orderNo) {}
	}

	[SuppressMessage("Microsoft.Maintainability", "CA1067:OverrideObjectEqualsSuitably", Justification = "outofscope")]
	public struct QualaraMenuGroup : ICrsMenuGroup
	{
		public string Name { get; private set; }
		public int OrderNo { get; private set; }

		public QualaraMenuGroup(string name, int orderNo)
		{
			Name = name;
			OrderNo = orderNo;
		}
	}

	/// <summary>
	/// Result of an appearance callback; a null field means that property is left unchanged.
	/// </summary>
	public class CustomItemAppearance
	{
		[CanBeNull] public readonly string NewText;
		public readonly bool? NewEnabled;

		public CustomItemAppearance()
		{
		}

		public CustomItemAppearance([CanBeNull] string newText, bool? newEnabled)
		{
			NewText = newText;
			NewEnabled = newEnabled;
		}

		/// <summary>
		/// True when neither field is set, as with the parameterless constructor; such results are
		/// dropped before anything is applied.
		/// </summary>
		public bool IsEmpty { get { return NewText == null && !NewEnabled.HasValue; } }
	}
}
