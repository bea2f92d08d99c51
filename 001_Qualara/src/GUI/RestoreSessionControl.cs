using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Qualara.GUI
{
    /// <summary>
    /// Dropped on a dialog, restores the dialog's kept control states when it loads and keeps them
    /// again when its form closes (see <see cref="GuiState"/>).
    /// </summary>
    public class RestoreSessionControl : UserControl
    {
        private bool loaded;
        private Form hookedForm;

        public RestoreSessionControl()
        {
            Load += RestoreSessionControl_Load;
        }

        /// <summary>
        /// When true the control hides itself once loaded, so it takes no room on the dialog.
        /// </summary>
        [DefaultValue(false)]
        public bool IsHidden { get; set; }

        /// <summary>
        /// When true the states of the whole form are kept; otherwise those under the parent control.
        /// </summary>
        [DefaultValue(false)]
        public bool SaveFromRoot { get; set; }

        /// <summary>
        /// Raised after the kept states were put back into the controls.
        /// </summary>
        public event EventHandler StateRestored;

        /// <summary>
        /// The control whose states are kept and restored.
        /// </summary>
        private Control StateAnchor
        {
            get {
                if (SaveFromRoot) {
                    var form = FindForm();
                    if (form != null) return form;
                }
                return Parent;
            }
        }

        public void RestoreSessionControl_Load(object sender, EventArgs e)
        {
            if (GuiUtils.IsDesignMode(this)) return;
            if (!loaded) {
                loaded = true;
                if (IsHidden) Visible = false;
                HookForm();
            }
            RestoreState();
        }

        /// <summary>
        /// Puts the kept states back into the anchor's controls, then raises <see cref="StateRestored"/>.
        /// </summary>
        public void RestoreState()
        {
            var anchor = StateAnchor;
            if (anchor != null)
                GuiState.RestoreState(anchor);
            StateRestored?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Keeps the states of the anchor's controls.
        /// </summary>
        public void SaveState()
        {
            var anchor = StateAnchor;
            if (anchor != null)
                GuiState.SaveState(anchor, true);
        }

        private void HookForm()
        {
            var form = FindForm();
            if (form == null || form == hookedForm) return;
            hookedForm = form;
            form.FormClosing += (s, e) => {
                if (!e.Cancel) SaveState();
            };
        }
    }
}
