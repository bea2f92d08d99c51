/*
 * Keeps a track's cytobands and turns a hovered cytoband into balloon text. MergeTrackData takes
 * the element count from every cytoband block but replaces the cytoband list, under SyncRoot, only
 * when the block has high-resolution data. CreateBalloon prints the band's marker name on one line
 * and its start, or start-to-end range, in bp on the next.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Plate;
using NorveRel.Tracks;
using Qualara.Common;
using Qualara.Collections.Generic;
using Qualara.GUI;
using NorveRel.QuantModels;
using LandaNor.Balloon;
using JetBrains.Annotations;
using Garvanor.Elements;

namespace Garvanor.Tracks
{
    [TrackType(TrackType.CYTOBAND_TRACK)]
    [UsedImplicitly]
    public class CytobandTrackModel : TrackModel {

        public IList<Cytoband> Cytobands { get; internal set; }

        public CytobandTrackModel(TrackInfo trackInfo, MapModel mapModel) : base(trackInfo, mapModel)
        {
            TrackType = TrackType.CYTOBAND_TRACK;
        }

        public override Balloon CreateBalloon(Point mouseLocation, object dto, Balloon currentBalloon)
        {
            var cytoBandBalloonDto = dto as CytoBandBalloonDto;
            if (cytoBandBalloonDto != null) {
                string message = null;
                if (cytoBandBalloonDto.CytobandElement != null) {
                    var cytoband = cytoBandBalloonDto.CytobandElement.Cytoband;
                    // On a BP_DU map positions are shown one higher, so a band stored from 0 to
                    // 999 reads "0" → "1 to 1,000 bp". With any other unit or no map model there
                    // is no shift.
                    int bias = MapModel?.DistanceUnitType == DistanceUnitTypes.BP_DU ? 1 : 0;
                    message = cytoband.MarkerName + "\n" + (cytoband.Start + bias).ToString("N0", CultureInfo.CurrentCulture);
                    // A band whose end equals its start shows a single position.
                    if (cytoband.End != cytoband.Start) {
                        message += " to " + (cytoband.End + bias).ToString("N0", CultureInfo.CurrentCulture);
                    }
                    message += " bp";
                }
                // Without an element the message is null, but a balloon with the title is still
                // built.
                var messageBalloonDto = new MessageBalloonDto
                {
                    Title = cytoBandBalloonDto.Title,
                    Message = message,
                };
                return mouseLocation.CreateMessageBalloon(messageBalloonDto, currentBalloon);
            }
            return base.CreateBalloon(mouseLocation, dto, currentBalloon);
        }

        public override void MergeTrackData(ITrackData trackData)
        {
            var cyto = trackData as CytobandTrackData;
            if (cyto == null) return;

            ElementCount = cyto.ElementCount;
            // Low-resolution blocks update only the count and leave the current list as it is.
            if (cyto.HasHighRes) {
                lock (SyncRoot) {
                    Cytobands = cyto.Cytobands;
                }
            }
        }
    }

}
