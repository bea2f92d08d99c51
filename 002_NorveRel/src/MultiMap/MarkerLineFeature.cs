/*
 * Line feature for markers on a marker track. The constructors pass the mapping id to the base
 * class and the marker id as its global id, with either start and end or left, right and flags.
 * ToItemHighlight turns the feature into a marker highlight keyed by that global id.
 */
using System.Diagnostics.Contracts;
using System.Runtime.CompilerServices;
using NorveRel.Highlight;

namespace NorveRel.MultiMap
{
    /// <summary>
    /// Derivation of line feature for marker tracks.
    /// </summary>
    public class MarkerLineFeature : LineFeature
    {
        public MarkerLineFeature(
            Qualara.Db.NumId mappingId,
            Qualara.Db.NumId markerId,
            string displayName,
            double start,
            double end)
            : base(
                mappingId: mappingId,
                globalId: markerId,
                displayName: displayName,
                start: start,
                end: end)
        { }

        public MarkerLineFeature(
            Qualara.Db.NumId mappingId,
            Qualara.Db.NumId markerId,
            string displayName,
            double left,
            double right,
            FeatureFlags flags)
            : base(
                mappingId: mappingId,
                globalId: markerId,
                displayName: displayName,
                left: left,
                right: right,
                flags: flags)
        { }

        public MarkerLineFeature() { }

        /// <summary>
        /// Generate highlight according to this mapping's source track.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override IItemHighlight ToItemHighlight()
        {
            // Contract.Assert is compiled in only for debug or full-contract builds, so other
            // builds create the highlight for any id, including zero or a negative one.
            Contract.Assert(GlobalId.Value > 0);
            return new MarkerInfo(markerId: GlobalId);
        }
    }
}
