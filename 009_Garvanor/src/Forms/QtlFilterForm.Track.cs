using System.Collections.Generic;
using System.Linq;
using NorveRel.CommonModels;
using NorveRel.QtlModels;
using Qualara.Common;
using Garvanor.Tracks;

namespace Garvanor.Forms
{
    public partial class QtlFilterForm
    {
        /// <summary>
        /// The QTLs of a track, only those whose reach (their confidence interval with them, as the
        /// sequence view draws them) touches the sequence range when one is given. With
        /// no stage, OK acts on the track's model.
        /// </summary>
        public QtlFilterForm(QtlTrackModel trackModel, IShowHideQtl qtlStage, IntervalD seqRange, MapSetItem mapSetItem)
            : this((trackModel.QtlMapModel?.Qtls ?? new List<QtlMappingModel>())
                    .Where(m => seqRange == null || (m.MaxSpan.IsValid && seqRange.Touches(m.MaxSpan))),
                qtlStage ?? new QtlStageAdapter(trackModel), trackModel.QtlMapModel?.MapName, mapSetItem)
        {
            // the track's QTLs out of the range, not listed, stay as they are when OK shows the checked ones
            shownOutOfList = (trackModel.QtlMapModel?.Qtls ?? new List<QtlMappingModel>())
                .Where(m => seqRange != null && !(m.MaxSpan.IsValid && seqRange.Touches(m.MaxSpan)) && trackModel.IsQtlVisible(m.Qtl))
                .Select(m => m.Qtl.QtlId).ToList();
        }
    }
}
