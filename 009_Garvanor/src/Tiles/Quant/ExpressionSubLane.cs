/*
 * Lane of expression values for one sample, identified by its SampleItem's id; the name-only
 * constructor makes a lane with INVALID_ID, used for the combined mean and peak lanes.
 */
using NorveRel.Expression;
using Qualara.Db;

namespace Garvanor.Tiles.Quant
{
    public class ExpressionSubLane : QuantSubLane
    {
        public const int MAX_LAYERS = 3;

        public SampleItem SampleItem { get; private set; }

        public override NumId LaneId
        {
            get { return SampleItem.SampleId; }
        }

        public bool IsLoaded { get; internal set; } //Has been set with data?

        public ExpressionSubLane(SampleItem sampleItem)
            : base(sampleItem.SampleId, sampleItem.SampleName)
        {
            SampleItem = sampleItem;
            IsLoaded = false;
        }

        public ExpressionSubLane(string name)
            : this(new SampleItem(NumId.INVALID_ID, name))
        {
        }
    }
}
