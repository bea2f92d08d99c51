/*
 * Lets the user pick a file from a remote FTP directory. On Load the grid gets a single Name
 * column, and the directory at RemotePath is listed on a worker task while the grid's spinner
 * shows. The result comes back to the UI thread through BeginInvoke, where it either fills the
 * grid, sorted by name, or is shown as an error box. Each grid selection change rewrites the
 * cached list of selected names. When the form closes by any route, BrowserClosed reports whether
 * the dialog result was OK, together with the first selected name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Qualara.GUI;
using Qualara.GUI.FileSource;
using Qualara.GUI.QuickSearchGrid;

namespace TorleNex.FileSource
{
	[Description("Lists all files in the current FTP directory, allowing the user to select one")]
	public partial class FtpBrowseRemoteFileForm : DevExpress.XtraEditors.XtraForm, IRemoteFileBrowser
	{
		#region Instance Fields

		/// <summary>
		/// Names of the selected grid rows. This is null until the grid first raises
		/// SelectionChanged, and after that it is an array, empty when nothing is selected.
		/// </summary>
		private IList<string> selectedFileNames;

		#endregion

		#region Constructors

		public FtpBrowseRemoteFileForm()
		{
			InitializeComponent();
		}
		#endregion

		#region Designer Properties

		[Description("Toggles multiple selection on or off")]
		[DefaultValue(false)]
		public bool MultiSelect
		{
			get { return this.gridFiles.MultiSelect; }
			set { this.gridFiles.MultiSelect = value; }
		}

		[Description("The remote directory being browsed")]
		[DefaultValue("")]
		public string RemotePath
		{
			get { return this.textBoxRemotePath.Text; }
			set { this.textBoxRemotePath.Text = value; }
		}

		#endregion

		#region Public Properties

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IList<FtpFileItem> Files
		{
			// The cast yields null if the grid holds a list that is not an IList<FtpFileItem>.
			get { return this.gridFiles.Items as IList<FtpFileItem>; }

			set
			{
				// Each assignment is followed by an ascending sort on the Name field, so a fresh
				// listing is shown in alphabetical order.
				this.gridFiles.Items = value;
				this.gridFiles.SortBy("Name", System.ComponentModel.ListSortDirection.Ascending);
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool Loading
		{
			get     { return this.gridFiles.SpinnerVisible; }
			set     { this.gridFiles.SpinnerVisible = value; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IList<string> SelectedFileNames
		{
			get { return this.selectedFileNames; }
		}


		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string SelectedFileName
		{
			get
			{
				// Returns null both before any selection and when the selection is empty. With
				// multi-select on, only the first selected name is returned.
				return (this.selectedFileNames != null && this.selectedFileNames.Count > 0) ?
					this.selectedFileNames[0] :
					null;
			}
		}
		#endregion

		#region Events

		public event EventHandler<BrowserClosedEventArgs> BrowserClosed;

		#endregion

		#region Public Methods

		/// <summary>
		/// Explicit interface member that forwards to Form.Show, so the browser opens modeless
		/// rather than as a modal dialog.
		/// </summary>
		void IRemoteFileBrowser.Show(IWin32Window owner = null)
		{
			this.Show(owner);
		}

		#endregion

		#region Event Handling

		private void FtpBrowseRemoteFileForm_Load(object sender, EventArgs e)
		{
			this.gridFiles.Fields = new FieldList
			{
				new FieldInfo("Name", "File Name", typeof(string), true),
			};
			ListRemoteFiles();
		}

		/// <summary>
		/// Lists the files of RemotePath in the background, the grid's spinner showing until they
		/// come; a listing that fails is told in a message.
		/// </summary>
		private void ListRemoteFiles()
		{
			// The path is read here on the UI thread, because the text box must not be touched
			// from the worker task.
			string path = this.RemotePath;
			this.Loading = true;
			System.Threading.Tasks.Task.Run(() =>
			{
				IList<FtpFileItem> files = null;
				Exception error = null;
				try
				{
					var request = System.Net.WebRequest.Create(path);
					request.Method = System.Net.WebRequestMethods.Ftp.ListDirectory;
					using (var response = request.GetResponse())
					using (var reader = new System.IO.StreamReader(response.GetResponseStream()))
					{
						// Each non-empty line of the listing becomes one item, keeping only the
						// part after the last '/'. For example, "pub/data.csv" gives "data.csv",
						// and a name with no '/' stays whole because LastIndexOf returns -1 and
						// the substring starts at 0.
						files = reader.ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
							.Select(name => new FtpFileItem(name.Substring(name.LastIndexOf('/') + 1))).ToList();
					}
				}
				catch (Exception ex)
				{
					error = ex;
				}
				// Back on the UI thread, the spinner is cleared whether or not the listing failed.
				// On failure the grid keeps whatever items it had before.
				this.BeginInvoke(() =>
				{
					this.Loading = false;
					if (error != null)
						MessageBox.Show(this, "Error listing " + path + ":\n" + Qualara.Common.ExceptionExtension.FullMessage(error), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					else
						this.Files = files;
				});
			});
		}

		private void buttonOk_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private void buttonCancel_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}

		protected virtual void OnBrowserClosed(BrowserClosedEventArgs e)
		{
			this.BrowserClosed?.Invoke(this, e);
		}

		private void FtpBrowseRemoteFileForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			// Any close whose DialogResult is not OK, including the window's close box, is
			// reported as not succeeded with a null file name.
			bool succeeded = (this.DialogResult == DialogResult.OK);

			this.OnBrowserClosed(new BrowserClosedEventArgs(!succeeded, succeeded ? this.SelectedFileName : null));
		}

		private void gridFiles_SelectionChanged(object sender, EventArgs e)
		{
			IList<FtpFileItem> selectedItems = this.gridFiles.GetSelectedItems<FtpFileItem>();

			// A null result from the grid becomes an empty array, so SelectedFileName then returns
			// null.
			this.selectedFileNames = (selectedItems != null) ?
				selectedItems.Select(fi => fi.Name).ToArray() :
				new string[] { };
		}

		#endregion
	}
}
