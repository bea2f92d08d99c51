/*
 * Holds a track's marker intervals, merges incoming data blocks into them, and builds multi-line
 * marker balloons. The static CreateMarkerBalloon is shared with DenseBpMarkerTrackModel and
 * returns null for other DTO types, so callers fall back to their base balloon. MergeTrackData
 * ignores low-resolution blocks. A full block replaces Intervals, while a ranged block is unioned
 * in only while the track is not loaded, and ElementCount and duplicate ids are then refreshed.
 * The attribute registers the class for both generic and marker track types, although the
 * constructor sets GENERIC_BP_TRACK.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Plate;
using NorveRel.Tracks;
using Qualara.Db;
using LandaNor.Balloon;
using ServiceStack;

namespace Garvanor.Tracks
{
    [TrackType(TrackType.GENERIC_BP_TRACK, TrackType.MARKER_TRACK)]
    public class GenericBpTrackModel : TrackModel {
        public GenericBpTrackModel(TrackInfo info, MapModel mapModel) : base(info, mapModel) {
            TrackType = TrackType.GENERIC_BP_TRACK;
        }

        public GenericBpTrackModel(TrackInfo info, MapModel mapModel, IList<MarkerIntervalModel> intervals)
            : this(info, mapModel) {
            // The list is stored as given, not copied.
            Intervals = intervals;
        }

        public override Balloon CreateBalloon(Point mouseLocation, object dto, Balloon currentBalloon)
        {
            return CreateMarkerBalloon(MapModel, mouseLocation, dto, currentBalloon) ?? base.CreateBalloon(mouseLocation, dto, currentBalloon);
        }

        public static Balloon CreateMarkerBalloon(MapModel mapModel, Point mouseLocation, object dto, Balloon currentBalloon)
        {
            var genericBpBalloonDto = dto as GenericBpBalloonDto;
            if (genericBpBalloonDto != null)
            {
                // Each part that is present becomes its own line: the label first, then the
                // location. A DTO with neither part still yields a balloon with only the title.
                var messages = new List<BalloonMessage>();
                if (genericBpBalloonDto.Label != null)
                {
                    messages.Add(new BalloonMessage(genericBpBalloonDto.Label));
                }

                if (genericBpBalloonDto.Interval != null)
                {
                    // Without a map model the location text gets an empty unit string; otherwise
                    // it gets the map item's DistanceUnit.
                    if (mapModel == null) {
                        messages.Add(new BalloonMessage(
                            ModelUtils.GetLocationText(
                                genericBpBalloonDto.Interval.Start, genericBpBalloonDto.Interval.End, "")));
                    } else {
                        messages.Add(new BalloonMessage(
                            ModelUtils.GetLocationText(
                                genericBpBalloonDto.Interval.Start, genericBpBalloonDto.Interval.End,
                                mapModel.MapItem.DistanceUnit)));
                    }
                }

                var messageBalloonDto = new MultiLineMessageBalloonDto
                {
                    Title = genericBpBalloonDto.Title,
                    Messages = messages,
                };
                return mouseLocation.CreateMultiLineMessageBalloon(messageBalloonDto, currentBalloon);
            }
            return null;
        }

        public override void MergeTrackData(ITrackData trackData)
        {
            var bpTrackData = trackData as GenericBpTrackData;
            if (bpTrackData == null) return;

            if (bpTrackData.HasHighRes) {
                lock (SyncRoot) {
                    // True only when the map measures in bases. The loaders hand over intervals
                    // already adjusted through AdjustForBp, so neither full nor range merges adjust
                    // them again.
                    var doMegabaseConversion = MapModel?.DistanceUnitType == DistanceUnitTypes.BP_DU;
                    
                    // A full block (NucRange null) replaces Intervals with the block's list as
                    // given.
                    if (bpTrackData.NucRange == null) {
                        if (doMegabaseConversion) {
                            Intervals = bpTrackData.Intervals;
                        } else {
                            Intervals = bpTrackData.Intervals;
                        }
                    } else if (!IsLoaded) {
                        // The HashSet drops intervals equal to ones already held. Example: held
                        // {a, b} plus block {b, c} gives {a, b, c} and ElementCount 3; the order
                        // then follows the set.
                        var intervalSet = new HashSet<MarkerIntervalModel>(Intervals);
                        var intervals = bpTrackData.Intervals;
                        if (intervals != null) {
                            foreach (var jj in intervals) {
                                intervalSet.Add(jj);
                            }
                        }
                        Intervals = intervalSet.ToList();
                    }
                    // The count follows whatever Intervals holds after the merge, including when a
                    // loaded track skipped a ranged block.
                    ElementCount = Intervals.Count;
                    if (bpTrackData.DuplicateMarkerIds != null) {
                        // Copied into a set; when a block carries no duplicate ids, the previous
                        // set is kept.
                        DuplicateMarkerIds = bpTrackData.DuplicateMarkerIds.ToHashSet();
                    }
                }
            }
        }

        public override bool IsColorProvider {
            // Only tracks with an OriginalFileName act as color providers.
            get { return OriginalFileName != null; }
        }
    }
}
