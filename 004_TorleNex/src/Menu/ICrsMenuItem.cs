/*
 * Contract for a context menu entry with a display name, optional group and icon, click handler,
 * enabled and check state, shortcut keys and order number.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using JetBrains.Annotations;


namespace TorleNex.Menu
{
    public interface ICrsMenuItem
    {
        /// <summary>
        /// Annotated NotNull, so an item without children returns an empty sequence.
        /// </summary>
        [NotNull] IEnumerable<ICrsMenuItem> ChildItems { get; }

        bool IsDropdownMenu { get; }

        [NotNull] string DisplayName { get; }

        [CanBeNull] string GroupName { get; }

        EventHandler Handler { get; }

        [CanBeNull] Image Icon { get; set; }

        string Name { get; }

        int OrderNo { get; }

        bool Enabled { get; }

        CheckState CheckState { get; }

        Func<CustomItemAppearance> LoadCustomAppearanceHandler { get; }

        Keys ShortcutKeys { get; }

        string ShortcutKeysDisplay { get; }
    }
}
