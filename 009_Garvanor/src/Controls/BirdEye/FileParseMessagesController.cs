using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.IO;
using Garvanor.Forms;

namespace Garvanor.Controls.BirdEye
{
	/// <summary>
	/// Sets the text, image and clickable properties of the given label and button. 
	/// The label gives the status of file parsing as in progress, 
	/// completed without errors ("File loaded successfully"), or complete with errors.
	/// The button is revealed when errors exist and gives a list of the errors (@ParseErrorsForm).
	/// </summary>
	///
	public class FileParseMessagesController
	{
		private readonly Control label;
		private readonly Control button;
		private readonly Control parent;
		private IList<FileParseMessage> messages;
		private string errorText;
		private string warningText;
		private string successText;
		private string loadingText;
		private Color errorColor;
		private Color warningColor;
		private Color successColor;
		private bool parsingComplete;

		public string ErrorText
		{
			get { return errorText; }
			set
			{
				if (errorText != value)
				{
					errorText = value;
					UpdateControls();
				}
			}
		}

		public string WarningText
		{
			get { return warningText; }
			set
			{
				if (warningText != value)
				{
					warningText = value;
					UpdateControls();
				}
			}
		}

		public string SuccessText
		{
			get { return successText; }
			set
			{
				if (successText != value)
				{
					successText = value;
					UpdateControls();
				}
			}
		}

		public string LoadingText
		{
			get { return loadingText; }
			set
			{
				if (loadingText != value)
				{
					loadingText = value;
					UpdateControls();
				}
			}
		}

		public IList<FileParseMessage> Messages
		{
			get { return messages; }
			set
			{
				messages = value;
				UpdateControls();
			}
		}

		public Color ErrorColor
		{
			get { return errorColor; }
			set
			{
				if (errorColor != value)
				{
					errorColor = value;
					UpdateControls();
				}
			}
		}
		public Color WarningColor
		{
			get { return warningColor; }
			set
			{
				if (warningColor != value)
				{
					warningColor = value;
					UpdateControls();
				}
			}
		}
		public Color SuccessColor
		{
			get { return successColor; }
			set
			{
				if (successColor != value)
				{
					successColor = value;
					UpdateControls();
				}
			}
		}

		public bool ParsingComplete
		{
			get { return parsingComplete; }
			set
			{
				if (parsingComplete != value)
				{
					parsingComplete = value;
					UpdateControls();
				}
			}
		}

		private void UpdateControls()
		{
			var severity = ErrorSeverity.Message;
			// Severity is the worst message found: Error stops the scan, Warning is kept, and
			// anything else counts as Message.
			if (messages == null || messages.Count == 0)
				severity = ErrorSeverity.Message;
			else
			{
				foreach (var message in messages)
				{
					if (message.Severity == ErrorSeverity.Error)
					{
						severity = ErrorSeverity.Error;
						break;
					}
					if (message.Severity == ErrorSeverity.Warning)
						severity = ErrorSeverity.Warning;
				}
			}

			switch (severity)
			{
				// Severities other than those handled below leave the label and button as they
				// were.
				default:
					return;
				case ErrorSeverity.Message:
					button.Visible = false;
					label.ForeColor = SuccessColor;
					// Without errors the label says loading until ParsingComplete is set, then
					// shows the success text.
					label.Text = parsingComplete ? successText : loadingText;
					return;
				case ErrorSeverity.Error:
					button.Visible = true;
					label.ForeColor = ErrorColor;
					label.Text = errorText;
					return;
				case ErrorSeverity.Warning:
					button.Visible = true;
					// Warning messages use the warning text and color; only Error ones show the
					// error text.
					label.ForeColor = WarningColor;
					label.Text = warningText;
					return;
			}
		}

		public void Update()
		{
			UpdateControls();
		}
		public FileParseMessagesController(Control label, Control button, Control parent = null)
		{
			this.label = label;
			this.button = button;
			this.parent = parent;

			loadingText = "Loading...";
			successText = "File loaded successfully";
			warningText = "File loaded with warnings";
			errorText = "File loaded with errors";
			// The success color starts as the label's own color, so a clean load looks like normal
			// text.
			successColor = label.ForeColor;
			warningColor = Globals.WARNING_TEXT_COLOR;
			errorColor = Globals.ERROR_TEXT_COLOR;

			button.Click += button_Click;
			// Without a parent the Click handler is never removed.
			if (parent != null)
				parent.Disposed += parent_Disposed;
		}

		private void parent_Disposed(object sender, EventArgs e)
		{
			parent.Disposed -= parent_Disposed;
			button.Click -= button_Click;
		}

		private void button_Click(object sender, EventArgs e)
		{
			ParseErrorsForm errorsForm = new ParseErrorsForm(Messages);
			// Opens modally over the parent, which may be null.
			errorsForm.ShowDialog(parent);
		}
	}
}
