using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Qualara.Common;
using Qualara.GUI;
using Qualara.GUI.QuickSearchGrid;
using TorleNex.DevEx;
using TorleNex.Grid;

namespace TorleNex.ErrorMessageController
{
    /// <summary>
    /// Controller for an error list shown as a label, with an optional tool window and a persistent
    /// grid in advanced mode.
    /// </summary>
    public interface IErrorMessageController
    {
        /// <summary>Get/set UIField source information.</summary>
        IList<FieldInfo> Fields { get; set; }

        /// <summary>Get whether one might view and edit all errors in a persistent grid (or not).</summary>
        bool ShowAdvancedCheckbox { get; set; }

        /// <summary>Get/set whether one might view and edit all errors in a persistent grid (or not).</summary>
        bool AdvancedMode { get; set; }

        /// <summary>Get whether the “H̲ide errors” and “close” buttons are shown.</summary>
        bool ShowHideAndCloseButton { get; set; }

        /// <summary>Gets the UI label for toggling.</summary>
        IAnyLabel Label { get; }

        /// <summary>Gets the control that will be a parent for the tool window. In WinForms it must be a Form.</summary>
        Control ParentControl { get; }

        /// <summary>Text to display if error list is empty.</summary>
        string NoErrorText { get; set; }

        /// <summary>Link color if error list is empty.</summary>
        Color NoErrorLinkColor { get; set; }

        /// <summary>Initial value for form title bar.</summary>
        string FormTitle { get; set; }

        /// <summary>Display a single error (in compact mode and window mode) of several from the same line.</summary>
        bool DisplaySingleErrorInGrid { get; set; }

        /// <summary>Adds the specified errors.</summary>
        /// <param name="newErrorMessages">The new error messages to add.</param>
        void AddErrors(IEnumerable<IErrorMessage> newErrorMessages);

        /// <summary>Clears all error messages.</summary>
        void ClearErrors();

        /// <summary>Called when all errors are cleared.</summary>
        event EventHandler ErrorsCleared;
    }
}
