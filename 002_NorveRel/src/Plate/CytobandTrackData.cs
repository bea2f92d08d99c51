/*
 * Holds a track's cytoband list; the element count follows the list, and high resolution is
 * reported only when the list exists and is non-empty.
 */
using System.Collections.Generic;
using NorveRel.CommonModels;

namespace NorveRel.Plate
{
    public class CytobandTrackData : TrackData
    {
        public IList<Cytoband> Cytobands { get; set; }

        public override int? ElementCount {
            get { return Cytobands?.Count; }
        }

        public override bool HasHighRes {
            get { return Cytobands != null && Cytobands.Count > 0; }
        }

        public CytobandTrackData() { }
        
        public CytobandTrackData(IList<Cytoband> cytobands) {
            Cytobands = cytobands;
        }
    }
}
