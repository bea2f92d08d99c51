/*
 * QTL track whose element count and high-resolution flag come from its QTL map model.
 */
using Qualara.Db;


using NorveRel.QtlModels;


namespace NorveRel.Plate
{
    public class QtlTrackData : TrackData
    {
        public override int? ElementCount => QtlMapModel?.Qtls.Count;

        public override bool HasHighRes => QtlMapModel != null;

        public QtlMapModel QtlMapModel { get; set; }
    }
}
