/*
 * Collects the annotation intervals that overlap one gene's padded span, grouped by track name,
 * and finds which track holds the gene itself. The constructor pads the gene span with extra5 and
 * extra3. AddGeneInterval and AddGeneIntervals filter each incoming interval, clip it to the
 * padded span and append it to its track's list. BuildOverlappingGenes then merges each list
 * through IntervalUtils.ConcatenateIntervals and returns the result with the gene's track name.
 */
using Qualara.Common;
using Qualara.Db;

using System.Collections.Generic;
using System.Linq;

namespace NorveRel.Annot
{
    /// <summary>
    /// Carries one annotation interval together with the gene number and the track it belongs to.
    /// </summary>
    public struct GeneIntervalInfo
    {
        public readonly NumId GeneNo;
        public readonly Interval Interval;
        public readonly string TrackName;

        public GeneIntervalInfo(NumId geneNo, Interval interval, string trackName)
        {
            GeneNo = geneNo;
            Interval = interval;
            TrackName = trackName;
        }
    }

    public class AnnotOverlapDto
    {
        public string TrackName { get; set; }

        /// <summary>
        ///     Annot overlaps that are stored per track name.
        /// </summary>
        public IDictionary<string, IList<Interval>> AnnotOverlaps { get; set; }

        /// <summary>
        /// Starts with an empty dictionary so callers can add tracks without a null check.
        /// </summary>
        public AnnotOverlapDto()
        {
            AnnotOverlaps = new Dictionary<string, IList<Interval>>();
        }
    }

    public class AnnotOverlapBuilder
    {
        private readonly IDictionary<string, IList<Interval>> overlappingGenes;
        private readonly NumId geneNo;
        private readonly Interval geneSpan;
        private readonly int extra5;
        private readonly int extra3;
        /// <summary>
        /// The gene span widened by the flank lengths. Only intervals touching this span are kept.
        /// </summary>
        private readonly Interval span;

        /// <summary>
        /// Stays null until an interval carrying the builder's own gene number is seen.
        /// </summary>
        private string geneTrackName;

        public AnnotOverlapBuilder(NumId geneNo, Interval geneSpan, int extra5, int extra3)
        {
            this.geneNo = geneNo;
            this.geneSpan = geneSpan;
            this.extra5 = extra5;
            this.extra3 = extra3;

            // For a gene with IsDir set, the flanks are subtracted from Start and added to End:
            // span 100..200 with extra5 50 and extra3 20 becomes 50..220. Otherwise the signs are
            // flipped, giving Start + extra5 and End - extra3.
            span = geneSpan.IsDir
                ? new Interval(geneSpan.Start - extra5, geneSpan.End + extra3)
                : new Interval(geneSpan.Start + extra5, geneSpan.End - extra3);

            overlappingGenes = new Dictionary<string, IList<Interval>>();
        }

        public bool AddGeneInterval(GeneIntervalInfo geneInterval)
        {
            // This runs before filtering, so the gene's own interval still records its track name
            // even though DoAdd rejects it.
            CheckGeneNo(geneInterval);            

            var trackIntervals = ResolveTrackIntervals(geneInterval.TrackName);
            return CheckAndAddInterval(geneInterval.Interval, trackIntervals);
        }

        /// <summary>
        ///     Adds set of gene intervals. This is much more efficient method if we have many gene intervals within the same
        ///     track name.
        /// </summary>
        /// <param name="trackName">name of the track</param>
        /// <param name="geneIntervals">the set of track intervals</param>
        public void AddGeneIntervals(string trackName, IEnumerable<GeneIntervalInfo> geneIntervals)
        {
            // The track list is looked up once for the whole batch. The per-interval return value
            // is discarded.
            var trackIntervals = ResolveTrackIntervals(trackName);
            foreach (var geneInterval in geneIntervals)
            {
                CheckGeneNo(geneInterval);
                CheckAndAddInterval(geneInterval.Interval, trackIntervals);
            }
        }

        private bool CheckAndAddInterval(Interval interval, IList<Interval> trackIntervals)
        {
            if (!DoAdd(interval))
            {
                return false;
            }

            // The kept interval is cut to its intersection with span and then passed through
            // IntervalUtils.TranslateInterval against span.
            trackIntervals.Add(IntervalUtils.TranslateInterval(interval.Intersection(span), span));
            return true;
        }

        private IList<Interval> ResolveTrackIntervals(string trackName)
        {
            IList<Interval> trackIntervals = null;
            // Creates an empty list the first time a track is seen, so that track still appears in
            // the result when every interval in it is rejected.
            if (!overlappingGenes.TryGetValue(trackName, out trackIntervals))
            {
                trackIntervals = new List<Interval>();
                overlappingGenes.Add(trackName, trackIntervals);
            }

            return trackIntervals;
        }

        private void CheckGeneNo(GeneIntervalInfo geneInterval)
        {
            if (string.IsNullOrEmpty(geneTrackName) && geneInterval.GeneNo == geneNo)
            {
                geneTrackName = geneInterval.TrackName;
            }
        }

        private bool DoAdd(Interval interval)
        {
            if (!span.Touches(interval))
            {
                return false;
            }

            // An interval on the other strand is kept whenever it touches span. An interval on the
            // gene's own strand is kept only when it lies in the flanks without touching the gene
            // span.
            return geneSpan.IsDir != interval.IsDir || !geneSpan.Touches(interval);
        }

        public AnnotOverlapDto BuildOverlappingGenes()
        {
            // The keys are copied first because assigning to the dictionary while enumerating its
            // live key collection would invalidate the enumerator.
            foreach (var track in new List<string>(overlappingGenes.Keys))
            {
                overlappingGenes[track] = IntervalUtils.ConcatenateIntervals(overlappingGenes[track]).ToList();
            }

            // The builder's own dictionary is returned rather than a copy, so changes to the
            // result are shared with the builder.
            return new AnnotOverlapDto
            {
                TrackName = geneTrackName,
                AnnotOverlaps = overlappingGenes
            };
        }
    }
}
