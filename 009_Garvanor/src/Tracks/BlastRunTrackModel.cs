/*
 * Holds one BLAST run's hits, exportable HSPs, aligned sequences and histogram for a track, merges
 * incoming data blocks into them, and builds hover text. MergeTrackData keeps the run and
 * exportable HSPs from the first block that has them and always takes the newest histogram. A full
 * block (no NucRange) replaces hits and sequences outright. A ranged block appends hits with
 * unseen Ids, re-sorts them by first HSP start and overwrites sequences by key. CalculateColors
 * derives DirColor and its complement OppColor from the style once, and CreateBalloon joins hit
 * name, a differing sequence name and percent identity.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using NorveRel.Blast;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Plate;
using NorveRel.Tracks;
using Qualara.Common;
using EvvoLia;
using Qualara.Collections.Generic;
using Qualara.Db;
using Qualara.GUI;
using LandaNor.Balloon;

namespace Garvanor.Tracks {
    [TrackType(TrackType.BLAST_RUN_TRACK)]
    public class BlastRunTrackModel : TrackModel {
        public static readonly Color DEFAULT_DIR_COLOR = Color.FromArgb(0, 128, 0);

        public IMapItem MapItem { get; private set; }

        public BlastRun Run { get; private set; }

        public IList<BlastHit> Hits { get; private set; }

        public IList<BlastHspResult> ExportableHsps { get; private set; }

        public IDictionary<NumId, BlastAlignedSequence> AlignedSequenceMap { get; private set; }

        public NucHistogram Histogram { get; private set; }

        public Color DirColor { get; private set; }

        public Color OppColor { get; private set; }

        public BlastDetailsModel BlastDetailsModel { get; set; }

        public BlastRunTrackModel(TrackInfo info) : this(info, null) {}

        public BlastRunTrackModel(TrackInfo info, MapModel mapModel) : base(info, mapModel)
        {
            // Colors start as Color.Empty so that CalculateColors can tell it has not yet run.
            displayMode = DisplayMode.FLAT;
            DirColor = Color.Empty;
            OppColor = Color.Empty;
            TrackType = TrackType.BLAST_RUN_TRACK;
        }

        public void CalculateColors() {
            // Runs at most once: with no style there is nothing to read, and a non-empty DirColor
            // means the colors are already set.
            if (Style == null || !DirColor.IsEmpty) {
                return;
            }
            DirColor = Style.ElementColor;
            // Both tests catch an empty style color: IsEmpty for Color.Empty itself, and the ARGB
            // compare for a color such as FromArgb(0) that has the same value but is not flagged
            // empty.
            if (DirColor.IsEmpty || DirColor.ToArgb() == Color.Empty.ToArgb()) {
                DirColor = DEFAULT_DIR_COLOR;
            }
            // OppColor is taken from the final DirColor, so it also follows the default.
            OppColor = DirColor.GetComplementaryColor();
        }

        public override void MergeTrackData(ITrackData trackData)
        {
            var runTrack = trackData as BlastRunTrackData;
            if (runTrack == null) return;

            // ElementCount is taken from every block of the right type, full or ranged.
            ElementCount = runTrack.ElementCount;

            lock (SyncRoot) {
                // The run and the exportable HSPs are kept once non-null; later blocks can't
                // replace them.
                if (Run == null) {
                    Run = runTrack.BlastRun;
                }
                if (ExportableHsps == null) {
                    ExportableHsps = runTrack.ExportableHsps;
                }
                Histogram = runTrack.Histogram;
                // MapItem is filled from the map model only while it has no map set name.
                if (string.IsNullOrEmpty(MapItem?.MapSetName) && MapModel != null) {
                    MapItem = MapModel.MapItem;
                }

                // A block without NucRange holds the whole data set, so its collections are stored
                // as given, not copied.
                if (runTrack.NucRange == null) {
                    Hits = runTrack.Hits;
                    AlignedSequenceMap = runTrack.AlignedSequencesMap;
                } else {
                    if (Hits == null) {
                        // Copied so that later ranged merges, which add to Hits, don't modify the
                        // block's own list.
                        Hits = new List<BlastHit>(runTrack.Hits);
                    } else {
                        // Hits already held are matched by Id, so a hit present in several ranges
                        // is kept only once.
                        var oldHits = new HashSet<NumId>(Hits.Select(s => s.Id));
                        Hits.AddRange(from hit in runTrack.Hits where !oldHits.Contains(hit.Id) select hit);
                        // Hits without HSPs sort first, the rest by the left edge of their first
                        // HSP; e.g. first-HSP lefts 500, none, 120 sort as none, 120, 500.
                        Hits.Sort((g1, g2) => {
                            var h1 = g1.Hsps.FirstOrDefault();
                            var h2 = g2.Hsps.FirstOrDefault();
                            if (h1 == null) return h2 != null ? -1 : 0;
                            if (h2 == null) return 1;
                            return h1.GenomeSpan.Left.CompareTo(h2.GenomeSpan.Left);
                        });
                    }
                    if (AlignedSequenceMap == null) {
                        // Copied for the same reason as Hits; later blocks write into this
                        // dictionary.
                        AlignedSequenceMap = new Dictionary<NumId, BlastAlignedSequence>(runTrack.AlignedSequencesMap);
                    } else {
                        // A later block overwrites an entry with the same key.
                        foreach (var kvp in runTrack.AlignedSequencesMap) {
                            AlignedSequenceMap[kvp.Key] = kvp.Value;
                        }
                    }
                }
            }
        }

        public override Balloon CreateBalloon(Point mouseLocation, object dto, Balloon currentBalloon)
        {
            var blastTrackBalloonDto = dto as BlastBalloonDto;
            if (blastTrackBalloonDto != null) {
                var blastHit = blastTrackBalloonDto.BlastHit;
                var blastHspBase = blastTrackBalloonDto.BlastHspBase;
                var blastAlignedSequence = blastTrackBalloonDto.BlastAlignedSequence;

                string message = null;
                // Lines are joined with "\n", and a newline is added only when some text already
                // exists. Example: hit "A", sequence "A", identity 98.5 gives "A\n98.50 %". The
                // sequence name is skipped because it repeats the hit name. With all three parts
                // null the message stays null.
                if (blastHit != null && !String.IsNullOrEmpty(blastHit.Name)) {
                    message = blastHit.Name;
                }
                if (blastAlignedSequence != null && !String.IsNullOrEmpty(blastAlignedSequence.Name)) {
                    if (blastHit == null || blastAlignedSequence.Name != blastHit.Name) {
                        if (message != null) message += "\n";
                        message += blastAlignedSequence.Name;
                    }
                }
                if (blastHspBase != null) {
                    if (message != null) message += "\n";
                    message += blastHspBase.PercentIdentity.ToString("N2", CultureInfo.CurrentCulture) + " %";
                }
                
                var messageBalloonDto = new MessageBalloonDto
                {
                    Title = blastTrackBalloonDto.Title,
                    Message = message,
                };
                return mouseLocation.CreateMessageBalloon(messageBalloonDto, currentBalloon);
            }
            // Any other DTO type gets the base balloon.
            return base.CreateBalloon(mouseLocation, dto, currentBalloon);
        }
    }
}
