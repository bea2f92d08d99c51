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
        /// The QTLs of a track, only those that touch the sequence range when one is given. With
        /// no stage, OK acts on the track's model.
        /// </summary>
        public QtlFilterForm(QtlTrackModel trackModel, IShowHideQtl qtlStage, IntervalD seqRange, MapSetItem mapSetItem)
            : this((trackModel.QtlMapModel?.Qtls ?? new List<QtlMappingModel>())
                    .Where(m => seqRange == null || (m.Span != null && m.Span.IsValid && seqRange.Touches(m.Span))),
                qtlStage ?? new QtlStageAdapter(trackModel), trackModel.QtlMapModel?.MapName, mapSetItem)
        {
        }
    }
}
