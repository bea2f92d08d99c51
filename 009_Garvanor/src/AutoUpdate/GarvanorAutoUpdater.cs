/*
 * Checks for a newer application version in the background and offers to install it.
 * CheckForUpdateAsync, when the setting allows it, hands DoCheckForUpdate to the parent control's
 * task helper, with ApplyAutoUpdate as the completion step. DoCheckForUpdate compares the current
 * version with the latest one from VersionDao, downloads the setup file to the temp folder and
 * checks its Authenticode signature. ApplyAutoUpdate asks the user, starts the installer and
 * forces the main form to exit.
 */
using System;
using System.IO;
using System.Net;
using System.Windows.Forms;
using Qualara;
using Qualara.Common;
using Qualara.Exceptions;
using Qualara.Threading;
using NorveRel.Session;
using NorveRel.Version;
using EvtaTo.Auth;
using Garvanor.IoC;

namespace Garvanor.AutoUpdate
{
    public class GarvanorAutoUpdater
    {
        /// <summary>
        /// Get/set IVersionDao
        /// </summary>
        public IVersionDao VersionDao { get; set; }

        /// <summary>
        /// Get/set ISessionLogger
        /// </summary>
        public ISessionLogger Logger { get; set; }

        /// <summary>
        /// Will perform threaded download and signature verification. This method returns immediately.
        /// Only makes sense when verifying signatures and optionally downloading the setup file.
        /// </summary>
        /// <param name="parentControl">Parent control</param>
        public bool CheckForUpdateAsync(Control parentControl)
        {
            // Returns false without starting anything when the setting is off; true means only
            // that the check was started.
            if (!Properties.Settings.Default.CheckForUpdate)
                return false;

            // AutoUpdateArgs carries the parent control into the completion callback.
            parentControl.SingleTaskAsync(args => DoCheckForUpdate(), (args, result) => ApplyAutoUpdate(args.ParentControl, result), null, new AutoUpdateArgs(parentControl));
            return true;
        }

        private void ApplyAutoUpdate(Control parentControl, AutoUpdateInfo result)
        {
            // The installer is offered only for a newer version that downloaded and passed
            // verification without error, and only after the user answers Yes.
            if (result.NeedToUpdate && result.Error == null && 
                MessageBox.Show("An update package has been downloaded; would you like to install it ?", "New version: " + result.NewVersion,MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // Start the child process.
                if (System.Diagnostics.Process.Start(result.PathToSetupFile) != null)
                {
                    // The application exits only if Process.Start returned a process; ForceExit is
                    // set first so the main form's close goes ahead.
                    MainForm.MainFormInstance.ForceExit = true;
                    Application.Exit();
                }
            }
        }

        /// <summary>
        /// A null VersionDao or missing version data yields a no-update result.
        /// </summary>
        private AutoUpdateInfo DoCheckForUpdate()
        {
            VersionInfo latestVersionInfo = VersionDao?.GetLatestVersion();
            string applicationVersion = Hades.ApplicationVersion;
            string url = latestVersionInfo?.ApplicationUpdateUrl;
            string newVersion = latestVersionInfo?.Version;

            try
            {
                // An update needs a URL, a new version and a current version, all non-empty, with
                // the current version ordered before the new one by NaturalCompare.
                if (!string.IsNullOrEmpty(url) && !string.IsNullOrEmpty(newVersion) && !string.IsNullOrEmpty(Hades.ApplicationVersion) && applicationVersion.NaturalCompare(newVersion) < 0)
                {
                    // determine setup file name in URL
                    int fileStart = url.LastIndexOf('/');
                    // For a URL ending in "/setup.exe" the name is "setup.exe"; a URL with no
                    // slash is used whole.
                    string setupFileName = fileStart == -1 ? url : url.Substring(fileStart + 1);

                    // where to download to
                    string setupFile = Path.Combine(Path.GetTempPath(), setupFileName);

                    // delete last one
                    if (File.Exists(setupFile))
                        File.Delete(setupFile);

                    // download and verify it.
                    using (var client = new WebClient())
                    {
                        client.DownloadFile(url, setupFile);

                        // A signature that does not match throws, and the catch below turns it
                        // into an error result, so the downloaded file is never offered for
                        // install.
                        if (!AuthenticodeTools.IsTrusted(setupFile, "BBFIJCEGBACIGHACEHIJFEGIACDGHABGHHHEEGIABFGIFCEEHIIEGBABEFABBABHGHDBE", false))
                            throw new QualaraException("EXE file signature mismatch");
                    }

                    return new AutoUpdateInfo(true, newVersion, setupFile);
                }
                else
                {
                    return new AutoUpdateInfo(false, newVersion);
                }
            }
            catch (Exception ex)
            {
                // Any network, file or signature failure is logged and reported as no update, with
                // the exception attached.
                Logger.LogExceptionAsync(ex, $"Error checking for application update: {ex.FullMessage()}");
                return new AutoUpdateInfo(false, newVersion, error: ex);
            }
        }
    }

    /// <summary>
    /// Every instance compares equal to any object and hashes to 1, so equality never depends on
    /// ParentControl.
    /// </summary>
    internal struct AutoUpdateArgs : IEquatable<AutoUpdateArgs>
    {
        public readonly Control ParentControl;

        public AutoUpdateArgs(Control parentControl)
        {
            ParentControl = parentControl;
        }

        public bool Equals(AutoUpdateArgs other)
        {
            // all instances are nearly equal
            return true;
        }

        public override bool Equals(object obj) => true;

        public override int GetHashCode() => 1;
    }

    /// <summary>
    /// NeedToUpdate is true only together with PathToSetupFile; Error is set only when the check
    /// failed.
    /// </summary>
    internal struct AutoUpdateInfo
    {
        public readonly bool NeedToUpdate;
        public readonly string PathToSetupFile;
        public readonly Exception Error;
        public readonly string NewVersion;

        public AutoUpdateInfo(bool needToUpdate, string newVersion = null, string pathToSetupFile = null, Exception error = null)
        {
            NeedToUpdate = needToUpdate;
            PathToSetupFile = pathToSetupFile;
            NewVersion = newVersion;
            Error = error;
        }

    }
}
