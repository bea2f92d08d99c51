/*
 * Implements IShowHideQtl over a QtlTrackModel supplied at construction, with each QTL visibility
 * member passing its call and arguments straight to that model.
 */
using System.Collections.Generic;
using Qualara.Db;
using NorveRel.QtlModels;
using Garvanor.Tracks;

namespace Garvanor.Forms
{
    public class QtlStageAdapter : IShowHideQtl
    {
        /// <summary>
        /// The adapter keeps no visibility state of its own; everything lives in this model.
        /// </summary>
        private readonly QtlTrackModel model;

        public QtlStageAdapter(QtlTrackModel model)
        {
            this.model = model;
        }

        public void ShowHideQtl(QtlModel qtl, bool toShow)
        {
            model.ShowHideQtl(qtl, toShow);
        }
        public void ShowOnlyTheseQtls(IEnumerable<NumId> qtlIds) { model.ShowOnlyTheseQtls(qtlIds); }
        public bool IsQtlVisible(QtlModel qtl) { return model.IsQtlVisible(qtl); }
        /// <summary>
        /// The setter writes through, so other holders of the same model see the change.
        /// </summary>
        public bool IsFiltered { get { return model.IsFiltered; } set { model.IsFiltered = value; } }

        public void Relevel()
        {
        }
    }
}
