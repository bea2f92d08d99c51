using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Qualara.Common;
using DevExpress.XtraEditors;
using JetBrains.Annotations;

namespace Garvanor.Controls.BirdEye
{
    /// <summary>
    /// A component for displaying a list of string that have common prefix.
    /// </summary>
    [Description("Displays a list of names with prefix extracted.")]
    public partial class PrefixControl : XtraUserControl
    {
        /// <summary>
        /// Fired when Prefix text is manually changed.
        /// </summary>
        [Description("Fired when Prefix text is manually changed.")]
        public event EventHandler PrefexChangeEvent;

        /// <summary>
        /// Returns the current prefix.
        /// </summary>
        public string CurrentPrefix { get; private set; }

        // Contains the names after prefix is applied
        public IList<string> NoPrefixList;

        private string commonPrefix;
        private string editPrefix;
        private IList<string> listNamesOrg;
        private bool showPrefix;

        private const int SMALL_FONT_SIZE = 8;
        private const int LARGE_FONT_SIZE = 16;
        private bool textBoxEditing;
        private int fontSize;

        /// <summary>
        /// True of we do not want to clear the prefix when list names changes.
        /// </summary>
        public bool Loading { get => textEditPrefix.ReadOnly;
            set => textEditPrefix.ReadOnly = value; }

        /// <summary>
        /// The label of the name list
        /// </summary>
        [Description("The label of the name list")]
        public string Label { get => labelName.Text;
            set => labelName.Text = value; }

        /// <summary>
        /// A component for displaying a list of string that have common prefix.
        /// </summary>
        public PrefixControl()
        {
            InitializeComponent();

            showPrefix = false;
            // Starts in Loading mode, so the box is read-only until the first UpdateList.
            Loading = true;
            listNamesOrg = null;
            listBoxName.DataSource = null;
            CurrentPrefix = commonPrefix = editPrefix = textEditPrefix.Text = "";
            SetFontSize(false);
        }

        /// <summary>
        /// Set the flag for display names with or without prefix
        /// </summary>
        /// <param name="show"></param>
        public void SetShowPrefix(bool show)
        {
            showPrefix = show;
            listBoxName.DataSource = showPrefix ? listNamesOrg : NoPrefixList;
        }

        /// <summary>
        /// Change the font used by the name list.
        /// </summary>
        /// <param name="largeFont"></param>
        public void SetFontSize(bool largeFont)
        {
            fontSize = largeFont ? LARGE_FONT_SIZE : SMALL_FONT_SIZE;
            listBoxName.Font = new System.Drawing.Font(listBoxName.Font.FontFamily, fontSize);
        }

        /// <summary>
        /// Update the lits of names with the new list, 
        /// </summary>
        /// <param name="listNames"></param>
        /// <param name="prefix">If is assigned, do not lookup the Prefix</param>
        /// <returns>A list of trimmed string that has prefix removed</returns>
        public IList<string> UpdateList(IList<string> listNames, [CanBeNull] string prefix)
        {
            // Loading must stay true across UpdateDisplay so the common prefix is recomputed and
            // no change event fires.
            Loading = true;
            listNamesOrg = listNames;
            UpdateDisplay(prefix);
            Loading = false;

            return NoPrefixList;
        }

        /// <summary>
        /// While UpdateTextEdit sets the text itself, textBoxEditing is true and the handler
        /// returns at once, so programmatic changes never loop back here.
        /// </summary>
        private void textEditPrefix_TextChanged(object sender, EventArgs e)
        {
            if (textBoxEditing) return;
            
            if (UpdateDisplay())
            {
                // The event fires only for user edits; during UpdateList, Loading is true, so no
                // change event is raised.
                if (!Loading && PrefexChangeEvent != null)
                {
                    PrefexChangeEvent(sender, e);
                }
            }
            else
            {
                UpdateTextEdit(editPrefix);
                textEditPrefix.SelectAll();
            }
        }

        /// <summary>
        /// With Loading set, the prefix is recomputed from the names (or taken from
        /// assignedPrefix); otherwise the trimmed text box content is used.
        /// </summary>
        private bool UpdateDisplay(string assignedPrefix = null)
        {
            // initialisation
            if (listNamesOrg == null || listNamesOrg.Count <= 0)
            {
                listBoxName.DataSource = null;
                CurrentPrefix = commonPrefix = editPrefix = "";
                NoPrefixList = new List<string>();
                UpdateTextEdit("");
                return true;
            }

            string curPrefixStr = null;
            // When assignedPrefix is given outside Loading, curPrefixStr stays null and the
            // stripping below is skipped, leaving NoPrefixList empty.
            if(assignedPrefix == null) curPrefixStr = textEditPrefix.Text.Trim();

            if (Loading)
            {
                commonPrefix = QualaraUtil.GetCommonPrefixMapMatching(listNamesOrg);
                curPrefixStr = assignedPrefix ?? commonPrefix;
                UpdateTextEdit(curPrefixStr);
            }

            CurrentPrefix = editPrefix = curPrefixStr;
            NoPrefixList = new List<string>();
            // Names that do not start with the prefix are kept whole. For example, prefix "chr"
            // turns "chr 1" into "1" but leaves "scaffold2" as is.
            if (listNamesOrg.Any(name => name != null) && CurrentPrefix != null)
                foreach (string name in listNamesOrg)
                    NoPrefixList.Add(name != null && name.StartsWith(CurrentPrefix)
                    ? name.Substring(CurrentPrefix.Length).Trim()
                    : name);

            // The data source is rebound on every update so the list follows the showPrefix
            // choice.
            listBoxName.DataSource = showPrefix ? listNamesOrg : NoPrefixList;

            return true;
        }

        private void UpdateTextEdit(string text)
        {
            // Guards the TextChanged handler against reacting to this assignment.
            textBoxEditing = true;
            textEditPrefix.Text = text;
            textEditPrefix.Refresh();
            textBoxEditing = false;
        }
    }
}
