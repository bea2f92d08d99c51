/*
 * Shows a preconfigured file-source dialog and opens the chosen file through the
 * ExternalFileManager. The manager comes from the argument or else from the container. If neither
 * is available, the method returns Abort without showing anything. The dialog's file filter is set
 * up by the manager for the given labels, and remote browsing uses an FTP browser form.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Qualara.GUI.FileSource;
using TorleNex.FileSource;
using Garvanor.Files;
using Garvanor.IoC;

namespace Garvanor.Forms.ExternalFile
{
    [Description("A pre-configured FileSourceForm")]
    public class GarvanorFileSourceForm : FileSourceForm
    {
        /// <summary>
        /// Show a GarvanorFileSourceForm and open the chosen file
        /// </summary>
        /// <param name="selectedTab">Determines which FileSourceControl is selected</param>
        /// <param name="parent">Parent form</param>
        public static  DialogResult ShowOpenFileDialog(
            FileSourceControl.FileSourceType? selectedTab = null,
            ICollection<string> fileLabels = null,
            Control parent = null,
            ExternalFileManager fileManager = null)
        {
            // A null manager argument falls back to the container's instance.
            if (fileManager == null)
            {
                fileManager = Hades.Get<ExternalFileManager>();
                if (fileManager == null)
                    return DialogResult.Abort;
            }

            using (var form = new GarvanorFileSourceForm
            {
                ConfigureFileDialogHandler = (dialog, ctl) => fileManager.ConfigureFileDialog(dialog, fileLabels),
                CreateBrowser = () => new FtpBrowseRemoteFileForm(),
            })
            {
                // Without a tab argument, the form keeps its own default file-source type.
                if (selectedTab.HasValue)
                    form.SelectedFileSourceType = selectedTab.Value;

                DialogResult rtn = form.ShowDialog(parent);
                // The file is opened only when the dialog returns OK with a non-empty path. In
                // every case the dialog result is returned, and the form is disposed on exit.
                if ((rtn == DialogResult.OK) && !string.IsNullOrEmpty(form.Path))
                {
                    fileManager.Open(form.Path, true);
                }

                return rtn;
            }
        }
    }
}
