using System.Diagnostics.Contracts;
using NorveRel.Highlight;
using Qualara.Db;

namespace NorveRel.MultiMap
{
    /// <summary>
    /// Derivation of line feature for annotations for which we know whether its on the 
    /// min or max coordinate end of the marker feature.
    /// </summary>
    public class AnnotLineFeature : LineFeature
    {
        public AnnotLineFeature(
            Qualara.Db.NumId groupId,
            Qualara.Db.NumId annotId,
            string displayName,
            double left,
            double right,
            FeatureFlags flags)
            : base(groupId, annotId, displayName, left, right, flags)
        { }

        /// <summary>
        /// Start/end form; strand handling is left to the base constructor.
        /// </summary>
        public AnnotLineFeature(
            Qualara.Db.NumId groupId,
            Qualara.Db.NumId annotId,
            string displayName,
            double start,
            double end)
            : base(groupId, annotId, displayName, start, end)
        { }

        public AnnotLineFeature() { }

        /// <summary>
        /// Generate highlight according to this mapping's source track.
        /// </summary>
        public override IItemHighlight ToItemHighlight()
        {
            // GlobalId holds the annotation id, because the constructors pass annotId into that
            // slot.
            return new AnnotInfo(GlobalId);
        }

        /// <summary>
        /// On the opposite strand, Start is Right and End is Left. For example, Left 10 and Right
        /// 20 give Start 20 and End 10. Values are cut down to int.
        /// </summary>
        public int Start { get { return (int)((Flags & FeatureFlags.OppStrand) == 0 ? Left : Right); } }

        public int End { get { return (int)((Flags & FeatureFlags.OppStrand) == 0 ? Right : Left); } }
    }
}
