/*
 * Base class for file importers whose records appear in the shared external-file form, which also
 * builds bird-eye chromosomes from map matches. Displaying a record brings the main window forward
 * and delegates to the ExternalFileLauncher from the container, which creates or reuses the form.
 * Later progress calls are routed back to the control returned by that display call.
 * ExternalFileLauncher.RegisterImporters finds subclasses of this class by reflection.
 */
using System.Windows.Forms;
using JetBrains.Annotations;
using Garvanor.Files;
using Garvanor.IoC;
using Qualara.Threading;
using NorveRel.Files;
using NorveRel.Match;
using Garvanor.Controls;
using NorveRel.CommonModels;
using Garvanor.Controls.BirdEye;
using System.Collections.Generic;

namespace Garvanor.Forms.ExternalFile
{
    public abstract class ExternalFileFormImporter : SimpleFileImporter, IBirdEyeChromosomeFactory
    {
        protected ExternalFileFormImporter([NotNull] string externalFileLabel, params string[] extensions)
            : base(externalFileLabel, extensions)
        { }

        /// <summary>
        /// Displays the file record in the external file form.
        /// </summary>
        /// <returns>The form showing the record</returns>
        public override Control DisplayUserInterface(IExternalFileRecord record, ParsedMapFileResult result = null)
        {
            // Activation happens before the launcher shows or reuses its form.
            MainForm.MainFormInstance.Activate();
            return Hades.Get<ExternalFileLauncher>().ShowForm(record, this, result);
        }

        /// <summary>
        /// Passes progress on to the form.
        /// </summary>
        public override void UpdateProgress(Control control, IExternalFileRecord record, ProgressInfo progress, ParsedMapFileResult result, FileRecordEventArgs.EventType flags)
        {
            // Progress aimed at any other kind of control is silently ignored.
            if (control is ExternalFileForm form)
                form.UpdateProgress(record, progress, result, flags);
        }

        public abstract IList<BirdEyeChromosome> CreateChromosomes(IList<MapMatch> matches, IEnumerable<IMapItem> maps);
    }
}
