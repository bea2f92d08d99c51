using Qualara.Common;
using Qualara.Db;

namespace NorveRel.CommonModels
{
    /// <summary>
    /// A marker mapping on a base-pair map kept as small as it can be: mapping id, name and the
    /// 0-based left coordinate, as a base-pair marker interval. Subclasses say where the right end is and how long it is.
    /// </summary>
    public abstract class LightMarkerIntervalModel : IBpMarkerIntervalModel, ILightInterval<int>
    {
        public NumId MappingId { get; set; }
        public NumId MarkerId { get; set; }
        public string Name { get; set; }
        public int Left { get; set; }
        public abstract int Right { get; set; }
        public abstract int Length { get; }

        protected LightMarkerIntervalModel()
        {
        }

        protected LightMarkerIntervalModel(int left)
        {
            Left = left;
        }

        protected LightMarkerIntervalModel(NumId mappingId, int left)
        {
            MappingId = mappingId;
            Left = left;
        }

        public int BpLeft
        {
            get => Left;
            set => Left = value;
        }

        public int BpRight
        {
            get => Right;
            set => Right = value;
        }

        public int BpLength => Length;

        public bool Selected { get; set; }

        double IMarkerIntervalModel.Start => Left;
        double IMarkerIntervalModel.End => Right;
        double IMarkerIntervalModel.Length => Length;

        /// <summary>A light marker keeps no score.</summary>
        double? IMarkerIntervalModel.Score => null;
    }
}
