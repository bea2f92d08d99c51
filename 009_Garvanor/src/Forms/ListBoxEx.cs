using System;
using System.Linq;
using System.Windows.Forms;
using Qualara.GUI;

namespace Garvanor.Forms
{
    /// <summary>
    /// A list box whose kept selection waits for its items: a dialog's kept state is put back when
    /// it loads, before its lists are filled in the background, so the selected indexes are held
    /// until <see cref="RestoreSelection"/> is called once the items are bound.
    /// </summary>
    public class ListBoxEx : DevExpress.XtraEditors.ListBoxControl, ISavedStateProvider
    {
        private static readonly char[] SEPARATORS = { ' ' };
        private int[] pendingSelection;

        /// <summary>
        /// Keeps the selected indexes joined with spaces, such as "0 3 5".
        /// </summary>
        public bool CollectControlState(out object state)
        {
            state = string.Join(" ", SelectedIndices.Cast<int>());
            return false;
        }

        public void RestoreControlState(object state)
        {
            var text = state as string;
            pendingSelection = text == null
                ? null
                : text.Split(SEPARATORS, StringSplitOptions.RemoveEmptyEntries)
                      .Select(s => int.TryParse(s, out var i) ? i : -1)
                      .Where(i => i >= 0)
                      .ToArray();
            RestoreSelection();
        }

        /// <summary>
        /// Selects the kept indexes that the bound items reach, once there are items; until then
        /// the kept selection waits.
        /// </summary>
        public void RestoreSelection()
        {
            if (pendingSelection == null || Items.Count == 0) return;
            var indexes = pendingSelection;
            pendingSelection = null;
            ClearSelected();
            foreach (var i in indexes.Where(i => i < Items.Count))
            {
                SetSelected(i, true);
            }
        }
    }
}
