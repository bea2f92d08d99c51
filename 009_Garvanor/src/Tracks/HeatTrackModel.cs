/*
 * A generic bp track registered as a heat track; its only change is that a discarded range is also
 * dropped from its intervals.
 */
using System.Linq;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Tracks;
using Qualara.GUI;
using Qualara.Common;
using NorveRel.Plate;

namespace Garvanor.Tracks {
    [TrackType(TrackType.HEAT_TRACK)]
    public class HeatTrackModel : GenericBpTrackModel {
        public HeatTrackModel(TrackInfo trackInfo, MapModel mapModel) : base(trackInfo, mapModel) {
            TrackType = TrackType.HEAT_TRACK;
        }

        public override void DiscardNucRange(Interval nucRange) {
            // Only unloaded tracks drop intervals; for a loaded track the call does nothing.
            if (!IsLoaded) {
                var discardRange = new IntervalD(nucRange.Start, nucRange.End);
                // Remove from list if not in load memory
                for (var ii = 0; ii < Intervals.Count; ) {
                    if (discardRange.Touches(Intervals[ii])) {
                        Intervals.RemoveAt(ii);
                    } else {
                        ++ii;
                    }
                }
            }
        }

        private void SanityCheck() {
        }
    }
}
