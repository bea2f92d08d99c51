using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using NorveRel.Qtl;
using Qualara.Db;
using Garvanor.Controls;
using Garvanor.Controls.QTL;
using Garvanor.IoC;

namespace Garvanor.Forms
{
    /// <summary>
    /// Finds QTL studies: lists the studies (all, or those with QTLs of a trait and its sub-traits)
    /// with their map sets; "Show Maps" hands the picked studies and map set to the QTL graph.
    /// </summary>
    public class QtlSearchForm : XtraForm
    {
        private readonly StudyMapSetsControl studyMapSetsControl = new StudyMapSetsControl { Dock = DockStyle.Fill };

        public IQtlDao QtlDao { get; set; }

        /// <summary>The studies found, with the user's pick.</summary>
        public QtlStudiesModel Model { get; private set; }

        /// <summary>Fires when the user asks to show the maps of the picked studies.</summary>
        public event EventHandler ShowMapClicked;

        public QtlSearchForm()
        {
            Text = "QTL Search";
            Size = new System.Drawing.Size(900, 600);
            var buttonShowMaps = new SimpleButton { Text = "Show Maps", Dock = DockStyle.Bottom };
            buttonShowMaps.Click += (s, e) => ShowMapClicked?.Invoke(this, EventArgs.Empty);
            Controls.Add(studyMapSetsControl);
            Controls.Add(buttonShowMaps);
            Hades.AutoWire(this);
        }

        /// <summary>Lists the studies that hold QTLs of the display trait or its sub-traits (all studies without one).</summary>
        public void SetFilter(SearchArgs searchArgs)
        {
            var data = QtlDao.GetInitialQtlTabData();
            var traitModel = QtlDao.GetTraitOntologyModel();
            var studies = data.AllStudies.ToList();
            if (searchArgs.DisplayTrait != null)
            {
                var traitIds = new HashSet<NumId> { searchArgs.DisplayTrait.TraitId };
                var pending = new Stack<NumId>(traitIds);
                while (pending.Count > 0)
                {
                    foreach (var child in traitModel.GetChildren(pending.Pop()))
                    {
                        if (traitIds.Add(child.TraitId)) pending.Push(child.TraitId);
                    }
                }
                var studyIds = new HashSet<NumId>(data.AllStudyTraits.Where(st => traitIds.Contains(st.TraitId)).Select(st => st.StudyId));
                studies = studies.Where(s => studyIds.Contains(s.StudyId)).ToList();
            }
            // each study lists the map sets that hold its QTLs (none when it has no mapped QTL)
            var mapSets = studies.Count == 0 ? null : QtlDao.GetStudyMapSets(studies.Select(s => s.StudyId).ToList());
            // and its traits with their QTL counts, which the studies grid shows as columns
            var traitsByStudy = data.AllStudyTraits.ToLookup(st => st.StudyId);
            foreach (var study in studies)
            {
                study.MapSets = mapSets.TryGetValue(study.StudyId, out var list) ? list : new List<NorveRel.CommonModels.MapSetTreeItem>();
                study.QtlCountByTrait = traitsByStudy[study.StudyId].ToDictionary(st => st.TraitId, st => st.QtlCount);
                study.TraitIds = study.QtlCountByTrait.Keys.ToList();
            }
            Model = new QtlStudiesModel
            {
                TraitOntologyModel = traitModel,
                GenotypesById = data.GenotypesFromStudies.GroupBy(g => g.GenotypeId).ToDictionary(g => g.Key, g => g.First()),
                StudiesById = studies.ToDictionary(s => s.StudyId),
                Studies = studies
            };
            studyMapSetsControl.Model = Model;
        }

        /// <summary>Picks the studies and map set that the given model has picked.</summary>
        public void SyncSelection(QtlStudiesModel model)
        {
            if (Model == null)
            {
                SetFilter(new SearchArgs(SearchArgs.SearchMode.NewSearch));
            }
            if (model != null)
            {
                Model.UpdateSelection(model);
            }
        }
    }
}
