/*
 * Shows the About dialog. On load it puts an embedded RTF of third-party notices into the rich box
 * and the current licence into the memo. It then asks PropertyStore for the latest version in a
 * background task, whose callback either hides the version link or fills it in and enables it.
 * Opening the link shows VersionInfoForm with the stored result. Update License opens LicenseForm,
 * and only on OK refreshes the main window title and the licence text. Services come from the
 * constructor or from Hades, and only outside design mode.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Qualara;
using Qualara.Common;
using Qualara.GUI;
using Qualara.Threading;
using NorveRel.DataStore;
using NorveRel.Session;
using NorveRel.Version;
using DevExpress.XtraEditors.Controls;
using Garvanor.IoC;
using static NorveRel.Session.LicenseInfo;

namespace Garvanor.Forms
{
	public partial class AboutForm : DevExpress.XtraEditors.XtraForm
	{
		/// <summary>
		/// Set only when the version lookup returns a non-null result; the link stays disabled
		/// until then, so the link handler sees it set.
		/// </summary>
		VersionInfo latestVersion;

		/// <summary>
		/// Hidden from designer serialization so the designer never writes these service references
		/// into InitializeComponent.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public CrsLicenseManager LicenseManager { get; set; }

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public UserSessionManager UserSessionManager { get; set; }
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public PropertyStore PropertyStore { get; set; }

		public AboutForm(CrsLicenseManager licenseManager = null, UserSessionManager userSessionManager = null)
		{
			this.InitializeComponent();

			// In the designer no services are resolved; at run time a null argument falls back to
			// Hades, and PropertyStore always comes from Hades.
			if (!Qualara.GUI.GuiUtils.IsDesignMode(this))
			{
				LicenseManager = licenseManager ?? Hades.Get<CrsLicenseManager>();
				UserSessionManager = userSessionManager ?? Hades.Get<UserSessionManager>();
				PropertyStore = Hades.Get<PropertyStore>();
			}
		}

		private void AboutForm_Load(object sender, EventArgs e)
		{
			var license = LicenseManager.CurrentLicense;

			var rtfStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Garvanor.Resources.third-party.rtf");
			// If the resource is missing, the rich box stays empty.
			if (rtfStream != null)
			{
				using (rtfStream)
				{
					rtfStream.Seek(0, System.IO.SeekOrigin.Begin);
					this.richBoxLicense.LoadFile(rtfStream, RichTextBoxStreamType.RichText);
					rtfStream.Close();
				}
			}

			this.LoadLicenseInfo(license);

			//check latest version if there is internet
			this.SingleTaskAsync(a => PropertyStore.GetLatestVersion(), (a, v) =>
			{
				// A null result hides the link entirely and leaves latestVersion unset.
				if (v == null)
				{
					this.linkVersion.Visible = false;
					return;
				}
				this.latestVersion = v;

				// With Version 2.1 and a process run, this gives "Server version 2.1; Latest data
				// loaded at " plus the short date; with only one part present there is no
				// separator.
				var sb = new StringBuilder();
				if (v.Version != null)
					sb.Append("Server version ").Append(v.Version);
				if (v.LatestProcessRun != null)
				{
					if (sb.Length > 0)
						sb.Append("; ");
					sb.Append("Latest data loaded at ").Append(v.LatestProcessRun.DateCreated.ToShortDateString());
				}

				this.linkVersion.Text = sb.ToString();
				this.linkVersion.Enabled = true;
			}, true);
		}

		void buttonUpdateLicense_Click(object sender, EventArgs e)
		{
			using (var form = new LicenseForm())
			{
				form.SetState(this.UserSessionManager.CreateLicenseFormState());
				if (form.ShowDialog() != DialogResult.OK)
					return;

				// LoadLicenseInfo with no argument re-reads CurrentLicense, so the new licence is
				// shown.
				MainForm.MainFormInstance?.SetWindowTitle(LicenseManager.CurrentLicense);
				this.LoadLicenseInfo();
			}
		}

		/// <summary>
		/// A Commercial licence shows only the company name, any other type shows the full export,
		/// and any exception, including a null licence, shows "Unknown".
		/// </summary>
		void LoadLicenseInfo(LicenseInfo license = null)
		{
			try
			{
				if (license == null)
					license = LicenseManager.CurrentLicense;

				// No licence type stands for a commercial licence, so its Type field is read as
				// written; a licence holds no customer code field, so the company is the customer.
				if (string.Equals(license[LicenseTypeKey], "Commercial", StringComparison.OrdinalIgnoreCase))
				{
					this.textBoxLicense.Text = $"Licensed to: {license[EnumLicenseInfo.General_CompanyName]}";
				}
				else
					this.textBoxLicense.Text = license.Export(true);
			}
			catch (Exception)
			{
				this.textBoxLicense.Text = "Unknown";
			}
		}

		private void linkVersion_OpenLink(object sender, OpenLinkEventArgs e)
		{
			// Marking the event handled stops the control's own link opening; the version dialog
			// is shown modal to this form instead.
			e.Handled = true;
			using (var form = new VersionInfoForm(this.latestVersion))
			{
				form.ShowDialog(this);
			}
		}
	}
}
