using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using System;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Windows.Forms;
using TorleNex.DevEx;
using Qualara.GUI;

namespace TorleNex.Common
{
	/// <summary>
	/// This is a user control with some buttons and some text boxes that can be used
	/// to search the contents of various search controls (like text boxes and grids)
	/// Includes a button on the right side with an ellipsis, or "...". That button is
	/// used for displaying an additional listbox with options.
	/// </summary>
	[Description("Acts as a unified \"Find\" panel for grids and trees. Takes care of text event handling and keypress timers")]
	public partial class FindPanelEx : XtraUserControl, ISavedStateProvider
	{
		public const string DEFAULT_SEARCH_PROMPT = "Search...";
		#region Event Handlers

		/// <summary>
		/// Fires when the search text is changed, and it's time to re-filter the client controls.
		/// </summary>
		[Description("Fires when the search text is changed, and it's time to re-filter the client controls.")]
		public event EventHandler SearchTextChanged;

		/// <summary>
		/// Fires when the "..." button is clicked
		/// </summary>
		[Description("Fires when the \"...\" button is clicked")]
		public event EventHandler EllipsisButtonClicked;

		#endregion

		#region Public API

		/// <summary>
		/// The delay, in milliseconds, after a key press and before triggering the SearchTextChanged event
		/// </summary>
		[Description("The delay, in milliseconds, after a key press and before triggering the SearchTextChanged event")]
		[DefaultValue(500)]
		public int ReFilterDelay
		{
			get => timerKeyPress.Interval;
			set => timerKeyPress.Interval = value;
		}

		/// <summary>
		/// Sets the search text, and fires the SearchTextChanged event immediately
		/// </summary>
		[Description("Sets the search text, and fires the SearchTextChanged event immediately")]
		[DefaultValue("")]
		public string SearchText
		{
			get => textBoxSearch.Text;
			set
			{
				// Setting the same text again does not fire SearchTextChanged.
				if (!string.Equals(textBoxSearch.Text, value))
				{
					textBoxSearch.Text = value;
					OnSearchTextChanged();
				}
			}
		}

		/// <summary>
		/// Sets the grayed-out prompt text that appears in the box when it is empty
		/// </summary>
		[Description("Sets the grayed-out prompt text that appears in the box when it is empty")]
		[DefaultValue(DEFAULT_SEARCH_PROMPT)]
		public string SearchPrompt
		{
			get => textBoxSearch.Properties.NullValuePrompt;
			set => textBoxSearch.Properties.NullValuePrompt = value;
		}

		/// <summary>
		/// If false, disables the "X" button
		/// </summary>
		[Description("If false, disables the \"X\" button")]
		[DefaultValue(true)]
		public bool ShowClearButton
		{
			// Index 1 is the Delete ("Clear") button as the designer adds it after the Combo
			// button; reordering the buttons breaks this.
			get => textBoxSearch.Properties.Buttons[1].Visible;
			set => textBoxSearch.Properties.Buttons[1].Visible = value;
		}

		/// <summary>
		/// If false, disables the column chooser button
		/// </summary>
		[Description("If false, disables the column chooser button")]
		[DefaultValue(true)]
		public bool ShowEllipsisButton
		{
			// Index 2 is the Ellipsis ("Choose columns") button; relies on the same button order.
			get => textBoxSearch.Properties.Buttons[2].Visible;
			set => textBoxSearch.Properties.Buttons[2].Visible = value;
		}

		#endregion

		public FindPanelEx()
		{
			InitializeComponent();
		}

		#region Private Methods

		private void textBoxSearch_KeyUp(object sender, KeyEventArgs e)
		{
			// Every key release restarts the pause, so the search fires only once typing has
			// stopped for ReFilterDelay milliseconds (500 by default).
			timerKeyPress.Stop();
			// Key releases with Ctrl, Shift or Alt held neither search nor restart the timer, and
			// the stop above still cancels any pending search.
			if (e.Modifiers != Keys.None)
			{
				return;
			}

			// Enter searches at once instead of waiting for the pause.
			if (e.KeyCode == Keys.Enter)
			{
				OnSearchTextChanged();
			}
			else
			{
				timerKeyPress.Start();
			}
		}

		private void textBoxSearch_ButtonClick(object sender, ButtonPressedEventArgs e)
		{
			switch (e.Button.Kind)
			{
				case ButtonPredefines.Ellipsis:
					OnEllipsisButtonClicked();
					break;
				// Clearing searches at once with empty text, so listeners receive the cleared
				// state without waiting for the timer.
				case ButtonPredefines.Delete:
					textBoxSearch.Text = string.Empty;
					OnSearchTextChanged();
					break;
			}
		}

		private void timerKeyPress_Tick(object sender, EventArgs e)
		{
			OnSearchTextChanged();
		}

		/// <summary>
		/// Closing the past-search dropdown starts a search for whatever text is now in the box.
		/// </summary>
		private void textBoxSearch_Properties_Closed(object sender, ClosedEventArgs e)
		{
			OnSearchTextChanged();
		}

		protected virtual void OnSearchTextChanged()
		{
			// Stopping the timer here keeps a pending tick from firing the event a second time for
			// the same text.
			timerKeyPress.Stop();
			var entry = textBoxSearch.Text;
			// Each non-empty search is added to the box's past-search list; empty text is never
			// recorded.
			if (!string.IsNullOrEmpty(entry))
			{
				textBoxSearch.Properties.Items.Add(entry);
			}
			// The catch swallows any exception, so the caret move is skipped without error while
			// the rest of the method still runs.
			try
			{
				textBoxSearch.SelectionStart = textBoxSearch.Text.Length;
				textBoxSearch.SelectionLength = 0;
			}
			catch
			{
				//happens if the box is disposed. Bummer.
			}
			SearchTextChanged?.Invoke(this, EventArgs.Empty);
		}

		protected virtual void OnEllipsisButtonClicked()
		{
			EllipsisButtonClicked?.Invoke(this, EventArgs.Empty);
		}

		public bool CollectControlState(out object state)
		{
			return DevExUtils.CollectControlState(textBoxSearch, out state);
		}

		public void RestoreControlState(object state)
		{
			DevExUtils.RestoreControlState(textBoxSearch, state);
		}

		#endregion
	}
}
