/*
 * Creates and reuses one ExternalFileForm through a keyed singleton controller, and registers
 * every subclass of ExternalFileFormImporter in this assembly. ExternalFileManager must be set
 * before RegisterImporters runs, because each importer is handed to it. RegisterImporters also
 * records the importer labels, and ShowForm joins them with "|" into FileLabels, but only when the
 * form is first created. The parent control defaults to the main form's map stage when none has
 * been set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.GUI;
using Garvanor.Controls;
using Garvanor.Controls.BirdEye;
using Garvanor.Files;
using Garvanor.IoC;
using NorveRel.Tree;
using Qualara.Db;
using NorveRel.CommonModels;
using NorveRel.Files;
using NorveRel.Plate;

namespace Garvanor.Forms.ExternalFile
{
    using MapStage = Garvanor.Controls.MapStage;
    public class ExternalFileLauncher
    {
        private readonly SingletonFormController<ExternalFileForm> form;

        /// <summary>
        /// One fixed key is passed on every Show call, so all records share one form instance.
        /// </summary>
        private static readonly object SINGLETON_KEY = new object();
        /// <summary>
        /// These constructor signatures are tried in order, (MapStage) first and then (Control).
        /// </summary>
        private static readonly Type[] IMPORTER_CTOR_ARGS = { typeof(MapStage) };
        private static readonly Type[] IMPORTER_CTOR_ARGS_GENERAL = { typeof(Control) };

        public ExternalFileManager ExternalFileManager { get; set; }

        private Control ParentControl { get; set; }

        public IList<string> RegisteredLabels { get; private set; }

        public ExternalFileLauncher()
        {
            form = new SingletonFormController<ExternalFileForm>(form_createForm);
            RegisteredLabels = null;
        }

        /// <summary>
        /// The delegating tree model starts with an invalid mapset id, so no mapset is selected.
        /// ExternalFileManager is read at this point, so it must already be assigned.
        /// </summary>
        private ExternalFileForm form_createForm()
        {
            DelegatingMapSetTreeModel selectedMapsetModel = new DelegatingMapSetTreeModel(MainForm.MainFormInstance.MapSetTreeModel)
            {
                SelectedMapSetId = NumId.INVALID_ID
            };

            ExternalMapMatchController mapMatchController = new ExternalMapMatchController(selectedMapsetModel, null)
            {
                ExternalFileManager = ExternalFileManager,
                PlateStore = Hades.Get<PlateStore>()
            };
            return new ExternalFileForm(mapMatchController);
        }

        public void SetParent(Control parent)
        {
            ParentControl = parent;
        }

        public ExternalFileForm ShowForm(IExternalFileRecord record, IBirdEyeChromosomeFactory factory, ParsedMapFileResult result)
        {
            if (ParentControl == null)
                ParentControl = MainForm.MainFormInstance.mapStage;
            // Labels are applied only to a newly created form, so importers registered after the
            // first show do not change them. The factory becomes the record's importer only if it
            // implements IExternalFileImporter, and is null otherwise.
            return form.Show(SINGLETON_KEY, form_createForm, (f, isNew) =>
            {
                if (isNew)
                    f.FileLabels = QualaraUtil.JoinString(RegisteredLabels, "|");
                f.ShowRecord(new FileRecordInfo(record, factory as IExternalFileImporter)
                {
                    ParseResult = result
                }, factory);
            }, ParentControl);
        }

        public void RegisterImporters(MapStage mapStage)
        {

            List<IExternalFileImporter> importers = new List<IExternalFileImporter>();
            List<string> labels = new List<string>();
            // Matches classes that derive, directly or indirectly, from ExternalFileFormImporter
            // in the running assembly. Classes without either constructor shape, or that are not
            // IExternalFileImporter, are skipped.
            var importerTypes = Assembly.GetExecutingAssembly()
                .GetTypes()
                .Where(type => type.IsSubclassOf(typeof(ExternalFileFormImporter)));

            // One argument array serves both constructor shapes, because the map stage is
            // assignable to Control (it is stored in ParentControl below).
            object[] ctorArgs = { mapStage};

            foreach (var importerType in importerTypes)
            {
                var ctor = importerType.GetConstructor(IMPORTER_CTOR_ARGS) ?? importerType.GetConstructor(IMPORTER_CTOR_ARGS_GENERAL);
                if (ctor == null)
                    continue;

                if (!(ctor.Invoke(ctorArgs) is IExternalFileImporter importer))
                    continue;
                labels.Add(importer.ExternalFileLabel);
                // Dependencies are wired in before the importer is added to the manager.
                Hades.AutoWire(importer);
                importers.Add(importer);
                ExternalFileManager.RegisterImporter(importer);
            }

            // This replaces any parent given earlier through SetParent.
            this.ParentControl = mapStage;
            this.RegisteredLabels = labels;
        }
    }
}
