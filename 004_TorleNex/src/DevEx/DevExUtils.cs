using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;

namespace TorleNex.DevEx
{
    public static class DevExUtils
    {
        private const char ITEM_SEPARATOR = '\n';

        /// <summary>
        /// The recently used entries of the edit, newest first, as one string; false when there are none.
        /// </summary>
        public static bool CollectControlState(MRUEdit edit, out object state)
        {
            var items = edit.Properties.Items.Cast<object>().Select(i => i?.ToString()).Where(s => !string.IsNullOrEmpty(s)).ToList();
            state = items.Count > 0 ? string.Join(ITEM_SEPARATOR.ToString(), items) : null;
            return state != null;
        }

        /// <summary>
        /// Restores the recently used entries that CollectControlState gave, up to the edit's maximum.
        /// </summary>
        public static void RestoreControlState(MRUEdit edit, object state)
        {
            if (!(state is string text) || text.Length == 0)
                return;
            var items = edit.Properties.Items;
            items.BeginUpdate();
            try
            {
                items.Clear();
                foreach (var item in text.Split(ITEM_SEPARATOR).Where(s => s.Length > 0).Take(edit.Properties.MaxItemCount))
                    items.Add(item);
            }
            finally
            {
                items.EndUpdate();
            }
        }

        /// <summary>
        /// A tool tip controller keeps its handlers, and through them their owner, alive; this detaches
        /// the handler when the owner is disposed.
        /// </summary>
        public static void FixToolTipMemoryLeak(Control owner, ToolTipController toolTip, ToolTipControllerGetActiveObjectInfoEventHandler handler)
        {
            owner.Disposed += (sender, args) => toolTip.GetActiveObjectInfo -= handler;
        }
    }
}
