/*
 * Shows a license prompt from which the user either retries acquiring a session or exits. Pressing
 * the action button disables both buttons, shows the spinner and starts an asynchronous session
 * request. On completion, a valid session closes the dialog with OK. Otherwise SetState loads a
 * fresh state from the session manager and the controls are re-enabled. The error callback logs
 * the failure, shows a message box and re-enables the controls.
 */
using Qualara.Common;
using Qualara.GUI;
using Qualara.Threading;
using NorveRel.Session;
using TorleNex.Common;
using TorleNex.DevEx;
using TorleNex.ErrorMessageController;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using Garvanor.IoC;
using System.Drawing;

namespace Garvanor.Forms
{
	public class LicenseForm : DevExpress.XtraEditors.XtraForm
	{

		readonly UserSessionManager userSessionManager;
		readonly CrsLicenseManager licenseManager;
		/// <summary>
		/// Built once in the constructor, so every click passes the same two callbacks to
		/// AcquireSessionAsync.
		/// </summary>
		readonly Action<LicenseInfo, UserSession> CompleteHandler;
		readonly Action<LicenseInfo, Exception> ErrorHandler;
		readonly ErrorMessageController errorMessageController;

		private IContainer components;
		private TableLayoutPanel layoutMain;
		private DevExpress.XtraEditors.SimpleButton buttonExit;
		private DevExpress.XtraEditors.SimpleButton buttonAction;
		private TransparentSpinnerControl spinner;
		private LinkLabel linkLabelSupportMessage;
		private DevExpress.XtraEditors.HyperlinkLabelControl hyperlinkLabelControlErrors;
		private MemoEditEx textPrompt;

		static readonly string SUPPORT_EMAIL = "support@vendor.example";
		static readonly string SUPPORT_MESSAGE = "For assistance please email " + SUPPORT_EMAIL + ".";

		public LicenseForm()
		{
			InitializeComponent();

			ConfigureSupportMessage();

			errorMessageController = new ErrorMessageController(new DevExpressHyperLinkLabel(hyperlinkLabelControlErrors), this, true)
			{
				ShowAdvancedCheckbox = true,
				AdvancedMode = false,
				FormTitle = "Error(s) Validating License",
				ShowHideAndCloseButton = false
			};
			

			licenseManager = Hades.Get<CrsLicenseManager>(this);
			userSessionManager = Hades.Get<UserSessionManager>(this);

				CompleteHandler = (info, session) =>
				{
					if (session.IsValid)
					{
						DialogResult = DialogResult.OK;
						Close();
					}
					else
					{
						SetState(userSessionManager.CreateLicenseFormState());

						ToggleControls(true);
					}
					
				};

				ErrorHandler = (info, exception) =>
				{
					SessionLogger.LogError("Error Occured while attempting to get valid session: "
					 + exception.FullMessage(), exception);
					MessageBox.Show(this, "An error occured while trying to contact the server.");
					ToggleControls(true);
				};
		}

		private void ConfigureSupportMessage()
		{
			linkLabelSupportMessage.Text = SUPPORT_MESSAGE;
			// Start index 28 is the length of the text before the address in SUPPORT_MESSAGE, so
			// the link covers just the address; rewording that prefix means changing this offset.
			var link = new LinkLabel.Link(28, SUPPORT_EMAIL.Length)
			{
				LinkData = "mailto:" + SUPPORT_EMAIL
			};
			linkLabelSupportMessage.Links.Add(link);
		}

		public void SetState(LicenseFormState licenseFormState)
		{
				buttonAction.Visible = licenseFormState.IsActionButtonVisible;

				buttonAction.Text = licenseFormState.ActionButtonText;

				// Uses buttonAction.Text set just above, so this line must stay after that
				// assignment for the prompt to name the button the user actually sees.
				textPrompt.Text = licenseFormState.PromptText.Replace(UserSessionManager.PROMPT_TEXT_ACTION_BUTTON_TEXT_PLACEHOLDER, buttonAction.Text);

				Text = licenseFormState.Title;

				// A state with null ErrorMessages leaves the error controller untouched.
				if (licenseFormState.ErrorMessages != null)
				{
					errorMessageController.AddErrors(licenseFormState.ErrorMessages);
				}
		}

		private void ToggleControls(bool enabled)
		{
			buttonAction.Enabled = enabled;
			buttonExit.Enabled = enabled;

			// The spinner is the inverse of the buttons, so it shows only while a request is
			// pending.
			spinner.Visible = !enabled;
		}

		private void buttonAction_Click(object sender, EventArgs e)
		{
			// Disabling first stops a second click from starting another request until one of the
			// callbacks re-enables the controls.
			ToggleControls(false);

			userSessionManager.AcquireSessionAsync(true, licenseManager.CurrentLicense, null, CompleteHandler, ErrorHandler, this);
		}

		private void buttonExit_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void LicenseForm_Load(object sender, EventArgs e)
		{
			Activate();
		}

		private void linkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			var target = e.Link.LinkData as string;
			// Only a non-empty string in LinkData is passed on to Process.Start.
			if (!string.IsNullOrEmpty(target))
			{
				Process.Start(target);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			var resources = new ComponentResourceManager(typeof(LicenseForm));
			layoutMain = new TableLayoutPanel();
			linkLabelSupportMessage = new LinkLabel();
			buttonExit = new DevExpress.XtraEditors.SimpleButton();
			buttonAction = new DevExpress.XtraEditors.SimpleButton();
			spinner = new TransparentSpinnerControl();
			hyperlinkLabelControlErrors = new DevExpress.XtraEditors.HyperlinkLabelControl();
			textPrompt = new MemoEditEx();
			layoutMain.SuspendLayout();
			((ISupportInitialize)textPrompt.Properties).BeginInit();
			SuspendLayout();
			// 
			// layoutMain
			// 
			layoutMain.AutoSize = true;
			layoutMain.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			layoutMain.ColumnCount = 4;
			layoutMain.ColumnStyles.Add(new ColumnStyle());
			layoutMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			layoutMain.ColumnStyles.Add(new ColumnStyle());
			layoutMain.ColumnStyles.Add(new ColumnStyle());
			layoutMain.Controls.Add(linkLabelSupportMessage, 0, 1);
			layoutMain.Controls.Add(buttonExit, 3, 4);
			layoutMain.Controls.Add(buttonAction, 2, 4);
			layoutMain.Controls.Add(spinner, 0, 4);
			layoutMain.Controls.Add(hyperlinkLabelControlErrors, 0, 3);
			layoutMain.Controls.Add(textPrompt, 0, 0);
			layoutMain.Dock = DockStyle.Fill;
			layoutMain.Location = new Point(0, 0);
			layoutMain.Name = "layoutMain";
			layoutMain.RowCount = 5;
			layoutMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
			layoutMain.RowStyles.Add(new RowStyle());
			layoutMain.RowStyles.Add(new RowStyle());
			layoutMain.RowStyles.Add(new RowStyle());
			layoutMain.RowStyles.Add(new RowStyle());
			layoutMain.Size = new Size(584, 261);
			layoutMain.TabIndex = 0;
			// 
			// linkLabelSupportMessage
			// 
			linkLabelSupportMessage.AutoSize = true;
			layoutMain.SetColumnSpan(linkLabelSupportMessage, 4);
			linkLabelSupportMessage.Dock = DockStyle.Fill;
			linkLabelSupportMessage.Location = new Point(3, 203);
			linkLabelSupportMessage.Name = "linkLabelSupportMessage";
			linkLabelSupportMessage.Size = new Size(578, 13);
			linkLabelSupportMessage.TabIndex = 8;
			linkLabelSupportMessage.TabStop = true;
			linkLabelSupportMessage.Text = "blah";
			linkLabelSupportMessage.TextAlign = ContentAlignment.MiddleCenter;
			linkLabelSupportMessage.LinkClicked += new LinkLabelLinkClickedEventHandler(linkLabel_LinkClicked);
			// 
			// buttonExit
			// 
			buttonExit.Location = new Point(545, 238);
			buttonExit.Name = "buttonExit";
			buttonExit.Size = new Size(36, 20);
			buttonExit.TabIndex = 6;
			buttonExit.Text = "Exit";
			buttonExit.Click += new EventHandler(buttonExit_Click);
			// 
			// buttonAction
			// 
			buttonAction.Location = new Point(441, 238);
			buttonAction.Name = "buttonAction";
			buttonAction.Padding = new Padding(10, 0, 10, 0);
			buttonAction.Size = new Size(98, 20);
			buttonAction.TabIndex = 5;
			buttonAction.Text = "Enter License";
			buttonAction.Click += new EventHandler(buttonAction_Click);
			// 
			// spinner
			// 
			spinner.BackColor = Color.Transparent;
			spinner.BladeThickness = 1;
			spinner.Dock = DockStyle.Fill;
			spinner.FirstBladeColor = Color.Black;
			spinner.InnerRadius = 5;
			spinner.LastBladeColor = Color.WhiteSmoke;
			spinner.Location = new Point(3, 238);
			spinner.Name = "spinner";
			spinner.OuterRadius = 9;
			spinner.Size = new Size(18, 20);
			spinner.TabIndex = 4;
			spinner.Text = "Checking license...";
			spinner.Visible = false;
			// 
			// hyperlinkLabelControlErrors
			// 
			hyperlinkLabelControlErrors.Anchor = AnchorStyles.None;
			layoutMain.SetColumnSpan(hyperlinkLabelControlErrors, 4);
			hyperlinkLabelControlErrors.Cursor = Cursors.Hand;
			hyperlinkLabelControlErrors.Location = new Point(277, 219);
			hyperlinkLabelControlErrors.Name = "hyperlinkLabelControlErrors";
			hyperlinkLabelControlErrors.Size = new Size(29, 13);
			hyperlinkLabelControlErrors.TabIndex = 10;
			hyperlinkLabelControlErrors.Text = "Errors";
			// 
			// textPrompt
			// 
			layoutMain.SetColumnSpan(textPrompt, 4);
			textPrompt.Dock = DockStyle.Fill;
			textPrompt.Location = new Point(3, 3);
			textPrompt.Name = "textPrompt";
			textPrompt.Properties.ScrollBars = ScrollBars.None;
			textPrompt.Size = new Size(578, 197);
			textPrompt.TabIndex = 11;
			// 
			// LicenseForm
			// 
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(584, 261);
			ControlBox = false;
			Controls.Add(layoutMain);
			Icon = (Icon)resources.GetObject("$this.Icon");
			MinimizeBox = false;
			Name = "LicenseForm";
			StartPosition = FormStartPosition.CenterParent;
			Text = "Enter License";
			TopMost = true;
			Load += new EventHandler(LicenseForm_Load);
			layoutMain.ResumeLayout(false);
			layoutMain.PerformLayout();
			((ISupportInitialize)textPrompt.Properties).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
