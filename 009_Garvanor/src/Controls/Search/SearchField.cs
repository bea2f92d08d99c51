/*
 * A user control that wraps a keyword box, a Search button, a help label and a spinner. Most
 * properties pass straight through to the keyword box, while Busy and AllowShowSpinner together
 * decide whether the spinner shows, and Busy can also switch the button text. The button is
 * enabled only while at least one keyword is entered, checked on load and on every text change.
 * Both a button click and Enter in the box raise SearchButtonClicked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace Garvanor.Controls.Search
{
    /// <summary>
    /// The "keyword box" that appears at the top of the search page.
    /// </summary>
    [Description("The search field that appears at the top of all the search tabs.")]
    public partial class SearchField : XtraUserControl
    {

        [Description("The keywords displayed in the main textbox")]
        public IList<String> Keywords
        {
            get
            {
                return keywordBox.Keywords;
            }
            set
            {
                keywordBox.Keywords = value;
            }
        }

        [Description("The keywords joined into a single string, or an empty stirng if no keywords have been entered")]
        public string KeywordsText
        {
            get
            {
                // A null search text is returned as an empty string, so callers need no null
                // check.
                return keywordBox.SearchText ?? "";
            }
        }

        [Description("The maximum number of keywords to show in the main box. If there are more than this many keywords, the box will be disabled, and the user must use " +
            "the \"...\" button to edit them.")]
        [DefaultValue(100)]
        public int MaxKeywordsInBox
        {
            get
            {
                return keywordBox.MaxKeywordsInBox;
            }
            set
            {
                keywordBox.MaxKeywordsInBox = value;
            }
        }

        [Description("The title of the popup form (which opens when the user clicks the \"...\" button).")]
        [DefaultValue("Keywords")]
        public string PopupFormTitle
        {
            get
            {
                return keywordBox.PopupFormTitle;
            }
            set
            {
                keywordBox.PopupFormTitle = value;
            }
        }

        [Description("The prompt at the top of the popup form (which opens when the user clicks the \"...\" button).")]
        [DefaultValue("Enter keywords, one per line or separated by comma:")]
        public string PopupFormPrompt
        {
            get
            {
                return keywordBox.PopupFormPrompt;
            }
            set
            {
                keywordBox.PopupFormPrompt = value;
            }
        }

        [Description("Set this property to auto-generate English-language PopupFormTitle and PopupFormPrompt.")]
        [DefaultValue(null)]
        public string PopupShortItemName
        {
            set
            {
                keywordBox.PopupShortItemName = value;
            }
        }


        [Description("If true, the button text will be automatically toggled between \"Search\" and \"Cancel\", depending on the value of the Busy property.")]
        public bool AutoSetButtonText { get; set; }

        bool allowShowSpinner;
        [Description("If false, the spinner will never be visible.")]
        [DefaultValue(true)]
        public bool AllowShowSpinner
        {
            get
            {
                return allowShowSpinner;
            }
            set
            {
                // The spinner is updated only when the value actually changes, and it shows only
                // if the control is also busy.
                if (allowShowSpinner != value)
                {
                    allowShowSpinner = value;
                    spinner.Visible = busy && value;
                }
            }
        }

        bool busy;
        [Description("Toggles the spinner.")]
        public bool Busy  
        {
            get 
            {
                return busy;
            }
            set 
            {
                // The spinner needs both Busy and AllowShowSpinner, so setting Busy while showing
                // is disallowed keeps it hidden.
                busy = value;
                spinner.Visible = value && allowShowSpinner;
                if (AutoSetButtonText)
                {
                    // While busy the button reads "Cancel", but a click still raises
                    // SearchButtonClicked, so handlers must check Busy to tell a cancel from a new
                    // search.
                    buttonSearch.Text = value ? "Cancel" : "Search";
                }
            }
        }



        [Description("Fires when the Search button is clicked, or when Enter is pressed in the keyword box")]
        public event EventHandler SearchButtonClicked;


        public SearchField()
        {
            InitializeComponent();
            // The backing fields are set directly, bypassing the property setters, so the
            // constructor itself changes neither the spinner nor the button text.
            allowShowSpinner = true;
            busy = false;
        }



        private void ToggleSearchButton()
        {
            // A null or empty keyword list disables the button; three entered keywords, for
            // example, enable it.
            buttonSearch.Enabled = keywordBox.Keywords != null && keywordBox.Keywords.Count > 0;
        }

        private void keywordBox_SearchTextChanged(object sender, EventArgs e)
        {
            ToggleSearchButton();
        }

        private void buttonSearch_Click(object sender, EventArgs e)
        {
            OnSearchButtonClicked(e);
        }

        /// <summary>
        /// Shared by the button click and the Enter key; the handler is copied to a local first so
        /// that an unsubscribe between the null check and the call cannot cause a null reference.
        /// </summary>
        protected virtual void OnSearchButtonClicked(EventArgs e)
        {
            var handler = SearchButtonClicked;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void SearchField_Load(object sender, EventArgs e)
        {
            ToggleSearchButton();
        }

        private void keywordBox_EnterKeyPressed(object sender, EventArgs e)
        {
            // Enter raises the event even while the Search button is disabled, since this path
            // does not check the button's state.
            OnSearchButtonClicked(e);
        }
    }
}
