/*
 * Reads and writes genome annotation records (gdna_annot rows, their fragments in gdna_annot_frag,
 * qualifiers, alignments and method metadata) through Qualara.Db helper calls. It converts the
 * database's 1-based positions to the 0-based Interval coordinates used in memory, and back again
 * on writes. Readers build EvvoLia GeneCoords from fragment rows by grouping consecutive rows that
 * share an annot_id. Several queries change shape depending on whether gdna_annot has a TRACK_ID
 * column and an optional JSON column, and both are probed on each call. Writers insert the
 * annotation row first and then add fragments, qualifiers or sequence links under the id it
 * returns, while method colors are loaded once into a static dictionary guarded by a reader/writer
 * lock.
 */
using System;
using System.Text;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.Serialization;
using Qualara.Db;
using System.Threading;
using System.IO;
using EvvoLia;
using Qualara.IO;
using NorveRel;
using System.IO.Compression;
using EvvoLia.Sequence;
using EvvoLia.Annotation;
using System.Drawing;
using Qualara.Blast;
using Qualara.Cache;
using NorveRel.Annot;
using JetBrains.Annotations;
using Qualara.Common;
using Qualara.Threading;
using Qualara.Collections.Generic;
using Qualara.Exceptions;
using NorveRel.CommonModels;
using NorveRel.Plate;
using Qualara.IO.TinyJson;
using Db = Qualara.Db;
using Common = Qualara.Common;

namespace NorveRel
{
    /// <summary>
    /// Every member shown is static or a nested type, so these data-access helpers keep no
    /// per-instance state.
    /// </summary>
    public class AnnotDb : MapDb
    {
        /// <summary>
        /// Orders genes by the left end of their span only; genes that share a left end compare
        /// equal, and List.Sort may then place them in either order.
        /// </summary>
        public static int CompareAnnotsByPos(EvvoLia.Annotation.GeneCoords g1, EvvoLia.Annotation.GeneCoords g2)
        {
            return g1.Span.Left.CompareTo(g2.Span.Left);
        }
        
        /// <summary>
        /// Loads every annotation of one method on a chromosome, or on a map when chromosomeId is
        /// invalid, as GeneCoords built from their fragments. The SQL already subtracts 1, so
        /// intervals arrive 0-based. The optional span filters on annotation start only: for span
        /// 0..999 the condition is annot_start between 1 and 1000, so an annotation that starts
        /// before the span but reaches into it is left out.
        /// </summary>
        public static List<EvvoLia.Annotation.GeneCoords> GetChromosomeAnnots(Db.QualaraDb db, [NotNull] string method, Db.NumId chromosomeId, Db.NumId mapId, Db.NumId genomeDnaId, Qualara.Common.Interval span = null) {
      var exonsByAnnotId = new QualaraDictionary<Db.NumId, List<Qualara.Common.Interval>>();
            string spanCond = "";
            // A null or invalid span adds no condition, so every matching annotation on the
            // chromosome or map is returned.
            if (span != null && span.IsValid ) {
                spanCond = string.Format(" and ga.annot_start between {0} and {1}", span.Left + 1, span.Right + 1);
            }

            // The chromosome query reaches every genome DNA of the chromosome through
            // genome_dna_vw; the map query reaches the genome DNA that mk_map links to mapId.
            using (var rs = chromosomeId.IsValid ? 
                Db.QualaraDbHelper.SelectB(db, @"select gaf.start_pos-1 st, gaf.end_pos-1 en, gaf.annot_id annot_id
                     from gdna_annot ga
join genome_dna_vw gdv on ga.genome_dna_id=gdv.genome_dna_id
join gdna_annot_frag gaf using(annot_id)
                     where gdv.chromosome_id=:chromId
                     and method=:method" + spanCond, "chromId", chromosomeId, "method", method) :
                    Db.QualaraDbHelper.SelectB(db, @"SELECT  gaf.start_pos - 1 st,
                      gaf.end_pos - 1 en,
                      gaf.annot_id annot_id
            FROM   gdna_annot ga
                  JOIN gdna_annot_frag gaf ON GAF.ANNOT_ID = GA.ANNOT_Id
                  JOIN mk_map mm ON MM.GENOME_DNA_ID = GA.genome_dna_id
            WHERE   method = :method
                  AND MM.MAP_ID = :mapId" + spanCond, "mapId", mapId, "method", method))
            {
                foreach (Db.QualaraResultSet row in rs) {
                    var iv = new Qualara.Common.Interval( row.GetInt32( 0 ), row.GetInt32( 1 ) );
                    var annotId = row.GetNumId( 2 );
                    // Each fragment interval carries its annotation id as its name.
                    iv.Name = annotId.ToString();

                    // Fragments are grouped per annotation; their order inside a group is the row
                    // order, which neither query fixes with ORDER BY.
                    exonsByAnnotId[ annotId ].Add( iv );
                }
            }

            // Each group becomes one GeneCoords without genome DNA id, method or CDS, and the list
            // comes back sorted by left end.
            return CollectExonGroups<List<Qualara.Common.Interval>>(exonsByAnnotId).Cast< EvvoLia.Annotation.GeneCoords>().ToList();
        }




        /// <summary>
        /// Turns each (annotation id, fragment intervals) pair into a GeneCoords whose genome DNA
        /// id is INVALID_ID and whose method and CDS are null, then sorts the list by span left end
        /// with CompareAnnotsByPos. Each collection is passed straight to the GeneCoords
        /// constructor. An empty input gives an empty list.
        /// </summary>
        public static IList<EvvoLia.Annotation.GeneCoords> CollectExonGroups<T>(IEnumerable<KeyValuePair<NumId, T>> exonsByAnnotId) where T : ICollection<Qualara.Common.Interval>
        {
            List<EvvoLia.Annotation.GeneCoords> genes = new List<EvvoLia.Annotation.GeneCoords>();

            foreach (KeyValuePair<NumId, T> kvp in exonsByAnnotId) {
                var gc = new EvvoLia.Annotation.GeneCoords(kvp.Value, kvp.Key, Db.NumId.INVALID_ID, null, null);
                genes.Add(gc);
            }  
            
            genes.Sort(CompareAnnotsByPos);
            
            return genes;
        }
        /// <summary>
        /// Reads the CDS bounds of one annotation on a new connection from ConnectionString and
        /// shifts them from 1-based to 0-based. If the annotation is missing or either bound is
        /// null, the default-constructed Interval is returned unchanged.
        /// </summary>
        public static Interval GetOrf(NumId annotId) {
            var ret = new Qualara.Common.Interval();
            using (var db = new Db.QualaraDb(ConnectionString, false)) {
                using (var rs = Db.QualaraDbHelper.SelectB(db, "select cds_start, cds_end from gdna_annot where annot_id=:annotId and cds_start is not null and cds_end is not null", "annotId", annotId)) {
                    if (rs.NextRow()) {
                        ret.Start = rs.GetInt32(0) - 1;
                        ret.End = rs.GetInt32(1) - 1;
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Name of the optional gdna_annot column that holds AnnotMiscData as JSON; JsonColumnExist
        /// probes for it and CreateJsonColumn adds it.
        /// </summary>
        public const string DB_GDNA_ANNOT_JSON_COLUMN = "JSON";
        public const string DB_GDNA_ANNOT_JSON_COLUMN_DESCRIPTION = "Annot data which does not belong to any other columns, saved in plain json format.";
        public const string BED_FEATURE_NAME = "BedFeatureName";      //BED format column 4
        public static Qualara.Common.ColorRGB BED_ANNOTATION_DEFAULT_COLOR = Qualara.Common.ColorRGB.FromName("lightgray");        //BED format column 9

        private static readonly ObjectCache<NumId, TrackInfo> cacheTrackMethod = ObjectCacheManager.Instance.GetCache<NumId, TrackInfo>("AnnotDb.GetBestCdsMethod", 250);

        /// <summary>
        /// Finds annotations on the same genome DNA that overlap the gene widened by extra5 bases
        /// on its 5' side and extra3 bases on its 3' side. It groups them by track and passes each
        /// group to AnnotOverlapBuilder. Example for a plus-strand gene with Start 1000, End 2000,
        /// extra5 500 and extra3 200: the window is 500..2200, bound in 1-based form as :left 501
        /// and :right 2201.
        /// </summary>
        public static AnnotOverlapDto LoadAnnotOverlaps(Qualara.Db.QualaraDb db, Interval geneSpan, NumId annotId, NumId genomeDnaId, int extra5, int extra3) {
            var overlapBuilder = new AnnotOverlapBuilder(annotId, geneSpan, extra5, extra3);

            // The three UNION branches pick annotations that contain the left bound, contain the
            // right bound, or lie wholly inside the window, which together cover every overlap;
            // LEAST and GREATEST keep this true whichever of annot_start and annot_end is larger.
            // UNION also drops rows found by more than one branch. With a TRACK_ID column the
            // track comes from gdna_annot.track_id; otherwise tracks are matched by map and
            // method, and only active annotations not marked wrong are kept.
            var statement =
CanLoadByTrackId(db)
? @"
SELECT annot_id, track_name, track.method track_method, annot_start, annot_end, LEAST (annot_start, annot_end) AS left_coord
FROM gdna_annot
JOIN track USING (track_id)
WHERE genome_dna_id = :genomeDnaId AND :left between least(annot_start, annot_end) AND greatest(annot_start, annot_end)
UNION
SELECT annot_id, track_name, track.method, annot_start, annot_end, LEAST (annot_start, annot_end) AS left_coord
FROM gdna_annot
JOIN track USING (track_id)
WHERE genome_dna_id = :genomeDnaId AND :right between least(annot_start, annot_end) AND greatest(annot_start, annot_end)
UNION
SELECT annot_id, track_name, track.method, annot_start, annot_end, LEAST (annot_start, annot_end) AS left_coord
FROM gdna_annot
JOIN track USING (track_id)
WHERE genome_dna_id = :genomeDnaId AND :left <= least(annot_start, annot_end) AND :right >= greatest(annot_start, annot_end)
ORDER BY track_name, left_coord".Trim()
:
@"
select annot_id, track_name, tr.method track_method, annot_start, annot_end, LEAST (annot_start, annot_end) AS left_coord
from mk_map mkm
join genome_dna_vw gdv on gdv.genome_dna_id = mkm.genome_dna_Id
join track tr on tr.map_id = mkm.map_id and tr.track_type = 'ANNOT_TRACK'
join gdna_annot ga on ga.genome_dna_id = gdv.genome_dna_id and ga.method = tr.method and ga.is_active = 1 and NVL(ga.is_wrong, 0) = 0
where gdv.genome_dna_id = :genomeDnaId and :left between least(annot_start, annot_end) AND greatest(annot_start, annot_end)
union
select annot_id, track_name, tr.method track_method, annot_start, annot_end, LEAST (annot_start, annot_end) AS left_coord
from mk_map mkm
join genome_dna_vw gdv on gdv.genome_dna_id = mkm.genome_dna_Id
join track tr on tr.map_id = mkm.map_id and tr.track_type = 'ANNOT_TRACK'
join gdna_annot ga on ga.genome_dna_id = gdv.genome_dna_id and ga.method = tr.method and ga.is_active = 1 and NVL(ga.is_wrong, 0) = 0
where gdv.genome_dna_id = :genomeDnaId and :right between least(annot_start, annot_end) AND greatest(annot_start, annot_end)
union
select annot_id, track_name, tr.method track_method, annot_start, annot_end, LEAST (annot_start, annot_end) AS left_coord
from mk_map mkm
join genome_dna_vw gdv on gdv.genome_dna_id = mkm.genome_dna_Id
join track tr on tr.map_id = mkm.map_id and tr.track_type = 'ANNOT_TRACK'
join gdna_annot ga on ga.genome_dna_id = gdv.genome_dna_id and ga.method = tr.method and ga.is_active = 1 and NVL(ga.is_wrong, 0) = 0
where gdv.genome_dna_id = :genomeDnaId and :left <= least(annot_start, annot_end) AND :right >= greatest(annot_start, annot_end)
ORDER BY track_name, left_coord".Trim();

            // determine the left and right boundaries to look for other genes overlapping this region
            int leftCoord, rightCoord;

            // the parameter extra5 is related to the 5' direction of the current gene
            // and the parameter extra3 is related to the 3' direction of the current gene
            //
            // so, we'll consider the correct boundaries based on the current gene direction
            if (geneSpan.IsDir) {
                // in the case of the gene being in the plus strand we'll assume that
                // the region of interest starts at the gene start position minus the
                // extra5 nucleotides (5') and ends at the gene end position plus extra3
                // nucleotides (3')
                leftCoord = geneSpan.Start - extra5 /*5'*/;
                rightCoord = geneSpan.End + extra3 /*3'*/;
            }
            else {
                // but in the case of the gene being in the reverse strand, we'll assume
                // that the region of interest starts at the gene end position minus the
                // extra3 nucleotides (3') -- because now the 3' is at the gene start position --
                // and ends at the gene start position plus the extra5 nucleotides (5') --
                // because now the 5' is at the gene end position
                leftCoord = geneSpan.End - extra3 /*3'*/;
                rightCoord = geneSpan.Start + extra5 /*5'*/;
            }

            // now we can fetch the other annotations which fit the left and right boundaries that we've determined
            using (var rs = QualaraDbHelper.SelectB(db, statement,
                "genomeDnaId", genomeDnaId, "left", (leftCoord + 1), "right", (rightCoord + 1))) {
                // lastTrackName starts as null, so the first row opens a group without flushing
                // anything.
                string lastTrackName = null;
                List<GeneIntervalInfo> geneIntervals = new List<GeneIntervalInfo>();
                while (rs.NextRow()) {
                    string trackName = rs.GetString("track_name");
                    // On a change of track the finished group is flushed before the list is
                    // cleared. A group whose track name is null or empty is never flushed, so such
                    // rows never reach the builder.
                    if (!string.Equals(trackName, lastTrackName)) {
                        if (! string.IsNullOrEmpty(lastTrackName))
                            overlapBuilder.AddGeneIntervals(lastTrackName, geneIntervals);
                        lastTrackName = trackName;
                        geneIntervals.Clear();
                    }

                    geneIntervals.Add(new GeneIntervalInfo(rs.GetNumId("annot_id"), new Qualara.Common.Interval(rs.GetInt32("annot_start"), rs.GetInt32("annot_end")), lastTrackName));
                }
                // No track change follows the last group, so it is flushed here after the loop.
                if (!string.IsNullOrEmpty(lastTrackName))
                    overlapBuilder.AddGeneIntervals(lastTrackName, geneIntervals);
            }

            return overlapBuilder.BuildOverlappingGenes();
        }

        #region GetEditMethods ...
        /// <summary>
        /// Lists distinct track names in sorted order. With a valid genomeDnaId and a TRACK_ID
        /// column, it returns the tracks that hold annotations on that genome DNA; without the
        /// column, it returns every ANNOT_TRACK track on maps of that genome DNA. Without a usable
        /// genomeDnaId, the genome DNA is found from annotId and all of its ANNOT_TRACK tracks are
        /// listed.
        /// </summary>
        public static IList<string> LoadAnnotTrackNames(Db.QualaraDb db, Db.NumId annotId, Db.NumId? genomeDnaId = null) {
            Db.QualaraResultSet rs;
            if (genomeDnaId.HasValue && genomeDnaId.Value.IsValid) {
                string sql = CanLoadByTrackId(db)
                    ?
                    @"SELECT distinct track_name
FROM gdna_annot
JOIN track USING (track_id)
WHERE genome_dna_id = :genomeDnaId
order by track_name" :
                    @"select distinct track_name
from mk_map mp
inner join track tr on tr.map_id = mp.map_id and tr.track_type = 'ANNOT_TRACK'
where mp.genome_dna_id = :genomeDnaId
order by track_name";

                rs = db.SelectB(sql, "genomeDnaId", genomeDnaId.Value);

            }
            else
                rs = db.SelectB(@"SELECT distinct track_name
FROM track
JOIN mk_map using(map_id)
WHERE genome_dna_id in (select genome_dna_id from gdna_annot where annot_id = :annotId)
and track_type = 'ANNOT_TRACK'
order by track_name", "annotId", annotId);
            // The result set is disposed once read.
            List<string> ret = new List<string>();
            using (rs)
                while (rs.NextRow())
                    ret.Add(rs.GetString(0));

            return ret;
        }
        #endregion

        #region Histogram

        /// <summary>
        /// Loads CDS bounds for many annotations, splitting the ids into batches with SplitInClause
        /// and running one query per batch. Bounds become 0-based. Annotations that lack either
        /// bound, or are not found, are absent from the result, and a repeated id just overwrites
        /// its entry.
        /// </summary>
        public static Dictionary<NumId, OrfInfo> GetOrfs(IList<NumId> annotIds, Db.QualaraDb db) {
            var ret = new Dictionary<NumId, OrfInfo>(annotIds.Count);
            foreach(var ids in annotIds.SplitInClause()) {
                using(var rs = QualaraDbHelper.SelectB(db, "select annot_id, cds_start, cds_end  from gdna_annot where annot_id in (:annotIds<list(numid)>) and cds_start is not null and cds_end is not null", "annotIds", ids.CastList<NumId>())) {
                    while(rs.NextRow()) {
                        NumId annotId = rs.GetNumId(0);
                        ret[annotId] = new OrfInfo(annotId, rs.GetInt32(1) - 1, rs.GetInt32(2) - 1);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Maps a method name to its display color; GetMethodColor fills it on first use and reads
        /// it afterwards. Nothing in this class clears it, so later changes to the method table are
        /// not seen while the process runs.
        /// </summary>
        private static readonly IDictionary<string, Color> methodColors = new Dictionary<string, Color>();
        /// <summary>
        /// Guards methodColors; NoRecursion means a thread must not take this lock again while it
        /// already holds it.
        /// </summary>
        private static readonly ReaderWriterLockSlim rwLockMethodColors = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
        /// <summary>
        /// Returns the color of an annotation method, or white for an unknown method. The first
        /// call loads the colors of every method. The upgradeable read lock lets only one thread at
        /// a time reach the load, and it upgrades to a write lock only while the map is empty. If
        /// the query returns no rows, the map stays empty and each later call queries again.
        /// </summary>
        public static Color GetMethodColor(Db.QualaraDb db, string method) {
          using (rwLockMethodColors.AcquireUpgradeableRead("AnnotDb.LoadMethodColorsIfNeeded")) {
            if (methodColors.Count == 0)
              using (rwLockMethodColors.AcquireWrite("AnnotDb.LoadMethodColorsIfNeeded")) {
                // A connection opened here belongs to this method and is disposed in the finally
                // block; a connection passed in by the caller is left open.
                var needToDisposeDb = false;
                if (db == null) {
                  db = new Db.QualaraDb(ConnectionString, true);
                  needToDisposeDb = true;
                }

                try {
                  using (var rs = QualaraDbHelper.SelectB(db, @"select 
                           gam.method, gam.R mr, gam.G mg, gam.B mb, c.R cr, c.G cg, c.B cb 
                           from GDNA_ANNOT_METHOD gam 
                           left join color c using(color_id)")) {
                    while (rs.NextRow()) {
                      var m = rs.GetString("method");
                      // A joined color row wins over the RGB stored on the method itself; whether
                      // its red value is present decides which triple is read.
                      if (rs.GetInt32Nullable("cr").HasValue)
                        methodColors[m] = rs.GetColor("cr", "cg", "cb");
                      else
                        methodColors[m] = rs.GetColor("mr", "mg", "mb");
                    }
                  }
                } finally {
                  if (needToDisposeDb) {
                    db.Dispose();
                  }
                }
              }

            Color c;
            // The lookup also runs under the upgradeable lock, so it never sees a half-filled map.
            if (methodColors.TryGetValue(method, out c))
              return c;

            return Color.White;
          }
        }

        /// <summary>
        /// Preserving upper-level API.
        /// </summary>
        public static Color GetMethodColor(string method) {
            // db may be null
            return GetMethodColor(null, method);
        }

        /// <summary>
        /// Counts the annotations of one method on a genome DNA per position bin, keeping the plus
        /// strand apart from every other strand value. The DNA length is the end_pos of an mk_map
        /// row for the genome DNA; with no row, or a length of 0, the result has BinSize 0 and
        /// empty maps.
        /// </summary>
        public static AnnotHistogram LoadAnnotHistogram(Db.QualaraDb db, Db.NumId genomeDnaId, string method, int binCount = 1000) {

            Dictionary<int, int> hp = new Dictionary<int, int>(), hm =  new Dictionary<int, int>();
            int binSize = 0;
            int dnaSize = 0;
            using (var rs = db.SelectB("select end_pos from mk_map where genome_dna_id=:genomeDnaId", "genomeDnaId", genomeDnaId)) {
                if (rs.NextRow()) {
                    dnaSize = rs.GetInt32("end_pos");
                }
            }
            if (dnaSize > 0) {
                // Integer division; e.g. 5,000,000 bp with 1000 bins gives 5000. A DNA shorter
                // than binCount gives a bin size of 1.
                binSize = Math.Max(1, dnaSize / binCount);

                // Bin keys are annotation starts rounded to the nearest multiple of binSize, not
                // floored: with binSize 5000, starts 7400 and 7600 land in bins 5000 and 10000.
                string statement = string.Format(@"select round(ga.annot_start/{0})*{0} st, count(0) cnt, ga.strand stnd
                  from gdna_annot ga
                  where ga.genome_dna_id=:genomeDnaId and method=:method
                  group by round(ga.annot_start/{0})*{0}, ga.strand
                  order by 1", binSize);

                using (var rs = db.SelectB(statement, "genomeDnaId", genomeDnaId, "method", method)) {

                    while (rs.NextRow()) {
                        // Only strand '+' counts as plus; '-' and any other stored value go to the
                        // minus map.
                        if (rs.GetString("stnd") == "+")
                            hp[rs.GetInt32("st")] = rs.GetInt32("cnt");
                        else
                            hm[rs.GetInt32("st")] = rs.GetInt32("cnt");
                    }
                }
            }
            return new AnnotHistogram {BinSize = binSize, HistogramPlus = hp, HistogramMinus = hm};
        }
        /// <summary>
        /// Convenience overload that opens and disposes its own connection from ConnectionString.
        /// </summary>
        public static AnnotHistogram LoadAnnotHistogram(Db.NumId genomeDnaId, string method, int binCount = 1000) {
            using(var db = new Db.QualaraDb(ConnectionString, false)) {
                return LoadAnnotHistogram(db, genomeDnaId, method, binCount);
            }
        }

        #endregion Histogram



        #region Track loader
        /// <summary>
        /// Returns the name of the track at position orderNo in a map. A missing track throws
        /// QualaraProgrammerException rather than returning null.
        /// </summary>
        public static string LoadTrackName(QualaraDb db, NumId mapId, int orderNo) {
            using(var rs = QualaraDbHelper.SelectB(db, @"select track_name from track t
            where map_id=:mapId
            and order_no=:orderNo", "mapId", mapId, "orderNo", orderNo)) {
                if(rs.NextRow())
                    return rs.GetString("track_name");
            }
            throw new QualaraProgrammerException("No track with order_no=" + orderNo + " for map_id=" + mapId);
        }

        /// <summary>
        /// Counts a track's mk_mapping rows per bin of map_start_pos, rounded to the nearest
        /// multiple of binSize as in LoadAnnotHistogram, and writes the counts into the caller's
        /// dictionary. Keys already present are overwritten and other keys are kept, so the
        /// dictionary must start empty to hold only this track's counts.
        /// </summary>
        public static void FillBpTrackHistogram(QualaraDb db, NumId trackId, IDictionary<int, int> histogram, int binSize = 100000) {
            string statement = string.Format(@"select round((map_start_pos)/{0})*{0} st, count(0) c
                  from mk_mapping mk
                  join track using(track_id) 
                  where track_id=:trackId
                  group by round((map_start_pos)/{0})*{0} order by 1", binSize);
            using(var rs = QualaraDbHelper.SelectB(db, statement, "trackId", trackId)) {
                while(rs.NextRow())
                    histogram[rs.GetInt32("st")] = rs.GetInt32("c");
            }

        }

        /// <summary>
        /// Fills the histogram for a track and loads its style if it has none, on a connection of
        /// its own. A TrackInfo without a TrackId leaves both untouched, and the method returns
        /// true in every case.
        /// </summary>
        public static bool FillLowResModel(TrackInfo trackInfo, IDictionary<int, int> histogram, int binSize = 100000) {
            using(var db = new QualaraDb(ConnectionString, false)) {
                if(trackInfo.TrackId != null) {
                    FillBpTrackHistogram(db, trackInfo.TrackId.Value, histogram, binSize);
                    if(trackInfo.Style == null) {
                        trackInfo.Style = GetTrackStyle(db, trackInfo.TrackId.Value);
                    }
                }
            }
            return true;
        }
        #endregion Track loader

        /// <summary>
        /// Lists the scaffold maps placed on a track, with 0-based bounds and names of the form map
        /// set display name, slash, map name. The map set name is looked up once per track; if that
        /// lookup yields null, every name starts with the slash.
        /// </summary>
        public static IList<ScaffoldBpMapping> GetMappedBpScaffolds(Db.QualaraDb db, Db.NumId trackId) {
            List<ScaffoldBpMapping> ret = new List<ScaffoldBpMapping>();
            var mapsetName = db.SelectScalarB<string>("select ms.display_name from map_set ms join mk_map mp on mp.map_set_id=ms.map_set_id join track t on t.map_id=mp.map_id where track_id=:trackId", "trackId", trackId);
            using (var rs = Db.QualaraDbHelper.SelectB(db, @"select sm.scaffold_map_id, sm.start_pos, sm.end_pos, mp.map_name
               from scaffold_map_bp sm join mk_map mp on mp.map_id=sm.scaffold_map_id 
               where track_id=:trackId", "trackId", trackId)) {
                while (rs.NextRow()) {
                    ret.Add(new ScaffoldBpMapping
                        {
                            TrackId = trackId,
                            Start = rs.GetInt32("start_pos") - 1,
                            End = rs.GetInt32("end_pos") - 1,
                            MappingId = rs.GetNumId("scaffold_map_id"),
                            Name = mapsetName + "/" + rs.GetString("map_name"),
                        });
                }
            }
            return ret;
        }


        /// <summary>
        /// Maps each annotation of a track that carries the given qualifier to its value. A
        /// non-null nucRange keeps annotations whose start or end falls inside it, or that contain
        /// its left end, which covers every overlap when annot_start is not above annot_end; its
        /// 0-based ends are bound as 1-based. With a null range, the bound values are 0 and the SQL
        /// does not use them. Dictionary.Add throws if one annotation returns the qualifier on more
        /// than one row.
        /// </summary>
        public static IDictionary<Db.NumId, string> GetQualifierValuesByTrackId(QualaraDb db, string qualifierName, NumId trackId, Qualara.Common.Interval nucRange) {
            var ret = new Dictionary<Db.NumId, string>();
            using(var rs = QualaraDbHelper.SelectB(db, @"select ga.annot_id, gaq.value
 from gdna_annot ga
 join genbank_annot_qualifier gaq on (ga.annot_id=gaq.annot_id)
 where track_id=:trackId and gaq.qualifier=:qualifierName" +
 (nucRange != null ? @" and (annot_start between :leftNuc and :rightNuc
 or annot_end between :leftNuc and :rightNuc
 or :leftNuc between annot_start and annot_end) " : ""), "qualifierName", qualifierName, "trackId", trackId, "leftNuc", nucRange != null ? nucRange.Left + 1 : 0, "rightNuc", nucRange != null ? nucRange.Right + 1 : 0)) {
             while(rs.NextRow())
                 ret.Add(rs.GetNumId("annot_id"), rs.GetString("value"));
            }
            return ret;
        }

        #region Annotation details
        /// <summary>
        /// Resolves the map's genome DNA, then returns the fragment that
        /// GdnaDao.LoadOrientedGenomeDnaFragment loads for the interval. A negative left end, an
        /// unknown map or a null fragment all give an empty string, never null.
        /// </summary>
        public static string GetSubsequence(QualaraDb db, NumId mapId, Interval iv) {
            if(iv.Left < 0)
                return "";

            using(var rs = QualaraDbHelper.SelectB(db, "select genome_dna_id from mk_map where map_id=:mapId", "mapId", mapId)) {
                if(rs.NextRow()) {
                    var gid = rs.GetNumId("genome_dna_id");
                    string ss = NorveRel.GdnaDao.LoadOrientedGenomeDnaFragment(db, gid, iv);
                    if(ss == null)
                        return "";
                    return ss;
                }
            }
            return "";
        }

        /// <summary>
        /// Same as GetSubsequence, except the genome DNA id is already known, so no mk_map lookup
        /// is made.
        /// </summary>
        public static string GetSubsequenceByGenomeDnaId(QualaraDb db, NumId genomeDnaId, Interval iv) {
            if (iv.Left < 0)
                return "";

                    string ss = NorveRel.GdnaDao.LoadOrientedGenomeDnaFragment(db, genomeDnaId, iv);
                    if(ss == null)
                        return "";
                    return ss;
        }

        [CanBeNull]
        public static OcdnaAlignment GetOcdnaAlignment(Db.QualaraDb db, NumId annotId) {
            using(var rs = QualaraDbHelper.SelectB(db, "select alignment from ocdna_alignment where annot_id=:annotId", "annotId", annotId)) {
                if(rs.NextRow()) {
                    string data = rs.DecompressLob(0) + Environment.NewLine;
                    var a = new OcdnaAlignment();

                    using(var sr = new QualaraInFile(new StringStream(data))) a.Parse(sr);
                    return a;
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the details of one annotation by joining it with its genome DNA, organism,
        /// method, map set, map and map qualifiers, and adds the JSON column to the select list
        /// when that column exists. Positions become 0-based; nullable CDS ends stay null, because
        /// subtracting 1 from a null int? gives null. An unknown annotation yields an AnnotDetails
        /// that carries only AnnotId.
        /// </summary>
        public static AnnotDetails GetAnnotDetails(Db.QualaraDb db, NumId annotId) {
            bool jsonColumnExist = JsonColumnExist(db);

            var common_cols =
            @"
gam.cdna_flg
, ga.method
, gdv.genome_dna_id
, strand
, annot_start as startpos
, annot_end as endpos
, cds_start as cdsStart
, cds_end as cdsEnd
, gdv.organism_id
, o.name
, o.cultivar
, gdv.version_no
, ga.group_id
, ms.map_set_id
, ms.display_name as map_set_name
, ms.accession_no as map_set_accession
, map.map_id
, map.map_name
, mq.qual_name as map_qual_name
, mq.qual_value as map_qual_value
";
            // The column goes into the shared list so both query variants select it, and the
            // reader below asks for it only under the same flag.
            if (jsonColumnExist) {
                common_cols += $", {DB_GDNA_ANNOT_JSON_COLUMN}";
            }
            // The left join to map_qualifier returns one row per qualifier of the map, so a single
            // annotation can come back as several rows that differ only in the qualifier columns.
            var selectTrack =
$@"
select {common_cols}
   , tr.track_id
   , tr.track_name
from gdna_annot ga
   join genome_dna_vw gdv on GDV.GENOME_DNA_ID=GA.genome_dna_id
   inner join organism o on o.id = gdv.organism_id
   inner join gdna_annot_method gam on gam.method = ga.method
   inner join track tr on tr.track_id = ga.track_id
   inner join mk_map map on map.map_id = tr.map_id
   inner join map_set ms on ms.map_set_id = map.map_set_id
   left join map_qualifier mq on mq.map_id = map.map_id
where annot_id = :annotId";

            var selectGenome = //same for old annot; will return multiple rows but track_id = null and track_name = null
$@"
select {common_cols}
   , null as track_id
   , null as track_name
from gdna_annot ga
   join genome_dna_vw gdv on GDV.GENOME_DNA_ID=GA.genome_dna_id
   inner join organism o on o.id = gdv.organism_id
   inner join gdna_annot_method gam on gam.method = ga.method
   inner join mk_map map on map.genome_dna_id = ga.genome_dna_id
   inner join map_set ms on ms.map_set_id = map.map_set_id
   left join map_qualifier mq on mq.map_id = map.map_id
where annot_id = :annotId";

            bool canLoadByTrackId = CanLoadByTrackId(db);

            using(var rs = QualaraDbHelper.SelectB(db, canLoadByTrackId ? selectTrack : selectGenome, "annotId", annotId)) {
                AnnotDetails ret = null;
                while(rs.NextRow())
                {
                    // Only the first row fills the object; later rows matter only for their map
                    // qualifier columns.
                    if (ret == null) {
                        ret = new AnnotDetails
                        {
                            AnnotId = annotId,
                            Method = rs.GetString("method"),
                            gDnaId = rs.GetNumId("genome_dna_id"),
                            Strand = rs.GetString("strand"),
                            StartPos = rs.GetInt32("startpos") - 1,
                            EndPos = rs.GetInt32("endpos") - 1,
                            OrganismId = rs.GetNumId("organism_id"),
                            Organism = rs.GetString("name"),
                            Cultivar = rs.GetString("cultivar"),
                            GenomeVersion = rs.GetInt32Nullable("version_no"),
                            CdsStart = rs.GetInt32Nullable("cdsStart") - 1,
                            CdsEnd = rs.GetInt32Nullable("cdsEnd") - 1,
                            CdnaFlag = rs.GetBoolean("cdna_flg"),
                            GroupId = rs.GetNumIdNullable("group_id"),
                            MapSetId = rs.GetNumId("map_set_id"),
                            MapSetName = rs.GetString("map_set_name"),
                            MapSetAccession = rs.GetString("map_set_accession"),
                            MapId = rs.GetNumId("map_id"),
                            MapName = rs.GetString("map_name"),
                            TrackId = rs.GetNumIdNullable("track_id"),
                            TrackName = rs.GetString("track_name")
                        };

                        if (jsonColumnExist) {
                            AnnotMiscData jsonData = AnnotMiscData.FromJsonString(rs.GetString(DB_GDNA_ANNOT_JSON_COLUMN));
                            if (jsonData != null) {
                                ret.ColorArgb = jsonData.Color;
                                ret.Name = jsonData.Name;
                            }
                        }
                    }
                    
                    // The first row whose qualifier is the translation code and whose value parses
                    // as an int sets MapTranslationCode and ends the scan; a non-numeric value is
                    // skipped and the scan goes on. In the genome variant, rows can come from
                    // several maps, so the code taken is that of the first qualifying row.
                    if(ret != null && rs.GetString("map_qual_name") == TRANSLATION_CODE_QUAL_NAME && int.TryParse(rs.GetString("map_qual_value"), out int translationCode)) {
                        ret.MapTranslationCode = translationCode;
                        break;
                    }
                }
                if (ret != null) {
                    // This runs even when no qualifier matched, so the default MapTranslationCode
                    // also passes through TranslationTable.UpdateTranslationCodeIfNeeded.
                    ret.MapTranslationCode = TranslationTable.UpdateTranslationCodeIfNeeded(ret.MapTranslationCode);
                    return ret;
                }
                else {
                    return new Annot.AnnotDetails { AnnotId = annotId };
                }
            }
        }


        /// <summary>
        /// Maps each requested annotation to a translation code, taken from the translation code
        /// qualifier of a map on its genome DNA and normalized with UpdateTranslationCodeIfNeeded.
        /// Every requested id appears in the result: ids with no parseable qualifier get
        /// UpdateTranslationCodeIfNeeded(0). If a genome DNA has several maps with the qualifier,
        /// the last row read wins.
        /// </summary>
        public static IDictionary<Db.NumId, int> GetMapTranslationCodeDict(Db.QualaraDb db, ICollection<Db.NumId> annotIds) {
            var ret = new Dictionary<Db.NumId, int>();
            // The WHERE condition on mq.qual_name drops the rows where the LEFT JOIN found no
            // qualifier, so it acts as an inner join; the fallback loop below supplies those ids.
            var statement = @"
SELECT
   ga.annot_id
   , mq.qual_value
FROM gdna_annot ga
   JOIN mk_map mm ON mm.genome_dna_id=ga.genome_dna_id
   LEFT JOIN map_qualifier mq ON mq.map_id=mm.map_id
WHERE ga.annot_id in (:ids<list(numid)>)
   AND mq.qual_name=:qualName";
            foreach (var ids in annotIds.SplitInClause()) {
                using (var rs = db.SelectB(statement, "ids", ids.CastList<Db.NumId>(), "qualName", TRANSLATION_CODE_QUAL_NAME)) {
                    while(rs.NextRow()) {
                        var annotId = rs.GetNumId("annot_id");
                        int translationCode;
                        if(int.TryParse(rs.GetString("qual_value"), out translationCode)) {
                          ret[annotId] = TranslationTable.UpdateTranslationCodeIfNeeded(translationCode);
                        }
                    }
                }
            }
            foreach(var ai in annotIds)
                if(! ret.ContainsKey(ai))
                  ret[ai] = TranslationTable.UpdateTranslationCodeIfNeeded(0);
            return ret;
        }

        /// <summary>
        /// Schema probe that is true when gdna_annot has a TRACK_ID column; this selects the
        /// track-based query variants throughout the class.
        /// </summary>
        public static bool CanLoadByTrackId(QualaraDb db) {
            return QualaraDbHelper.ColumnsExist(db, "GDNA_ANNOT", new string[]{"TRACK_ID"});
        }
              
        /// <summary>
        /// Looks up gene names through a view SQL held by OrganismConfigDb. That SQL must accept a
        /// trailing condition, because " and ga.annot_id in (...)" is appended to it. Ids are
        /// queried in batches; an annotation with several names keeps the last one read, and ids
        /// without a name are absent.
        /// </summary>
        public static IDictionary<Db.NumId, string> GetAnnotNames(Db.QualaraDb db, IEnumerable<Db.NumId> annotIds, bool filterByMapSetId = true) {
            var statement = (filterByMapSetId
                                 ? OrganismConfigDb.GENE_NAME_VIEW_USING_MAPSETID
                                 : OrganismConfigDb.GENE_NAME_VIEW) + " and ga.annot_id in (:ids<list(numid)>)";
            var ret = new Dictionary<Db.NumId, string>();
            foreach (var ids in annotIds.SplitInClause()) {
                using (var rs = db.SelectB(statement, "ids", ids.CastList<Db.NumId>())) {
                    while (rs.NextRow()) {
                        ret[rs.GetNumId("annot_id")] = rs.GetString("qual_value");
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Reads names from one qualifier of genbank_annot_qualifier for the given ids, one batch
        /// at a time; for an annotation with several values, the last value read wins.
        /// </summary>
        public static IDictionary<Db.NumId, string> GetAnnotNames(Db.QualaraDb db, IEnumerable<Db.NumId> annotIds, string geneNameQualifier) {
            var ret = new Dictionary<Db.NumId, string>();
            foreach(var ids in annotIds.SplitInClause()) {
                using(var rs = db.SelectB("select annot_id, value from genbank_annot_qualifier where annot_Id in(:ids<list(numid)>) and qualifier=:qualifier" , "ids", ids.CastList<NumId>() , "qualifier", geneNameQualifier)) {
                    while(rs.NextRow()) {
                        ret[rs.GetNumId("annot_id")] = rs.GetString("value");
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Collects the values of one qualifier for the annotations on genome DNAs that have a map
        /// in the map set.
        /// </summary>
        public static IDictionary<Db.NumId, string> GetAnnotNames(Db.QualaraDb db, string geneNameQualifier, NumId mapSetId) {
           var ret = new Dictionary<Db.NumId, string>();
            using(var rs = db.SelectB("select annot_id,value from genbank_annot_qualifier join gdna_annot using(annot_id) join mk_map using(genome_dna_id) where qualifier=:qualifier and map_set_id=:mapSetId", "qualifier", geneNameQualifier, "mapSetId", mapSetId)) {
                while(rs.NextResult()) {
                    ret[rs.GetNumId("annot_id")] = rs.GetString("value");
                }
            }
            return ret;
        }

        /// <summary>
        /// Counts qualifier rows by qualifier name over the annotations of a map set, optionally
        /// limited to one named track.
        /// </summary>
        public static IDictionary<string, int> GetQualifierCounts(Db.QualaraDb db, Db.NumId mapSetId, string trackName = null) {
            var ret = new SafeDictionary<string, int>();
            if(trackName == null) {
                using(var rs = db.SelectB(@"select qualifier, count(0) cnt from genbank_annot_qualifier 
join gdna_annot using(annot_id) 
join mk_map using(genome_dna_id)
where map_set_id=:mapSetId
group by qualifier", "mapSetId", mapSetId)) {
                    while(rs.NextResult()) {
                        ret[rs.GetString("qualifier")] = rs.GetInt32("cnt");
                    }
                }
            } else {
                using(var rs = db.SelectB(@"select qualifier, count(0) cnt from genbank_annot_qualifier 
join gdna_annot using(annot_id) 
join mk_map using(genome_dna_id)
join track using(track_id)
where map_set_id=:mapSetId
and track_name=:trackName
group by qualifier", "mapSetId", mapSetId, "trackName", trackName)) {
                    while(rs.NextResult()) {
                        ret[rs.GetString("qualifier")] = rs.GetInt32("cnt");
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns true when the method is not flagged as cDNA in gdna_annot_method. When the
        /// scalar lookup returns false, the method is taken as unknown and ArgumentException is
        /// thrown, so a false result always means a cDNA method.
        /// </summary>
        public static bool IsCdsMethod(Db.QualaraDb db, string method) {
            if (QualaraDbHelper.SelectScalarBoolB(db, "select cdna_flg from gdna_annot_method where method = :method", out var flag, "method", method)) {
                return !flag;
            }
            throw new ArgumentException("Unknown GDNA_ANNOT_METHOD: " + method, nameof(method));
        }

        /// <summary>
        /// Lists every annotation method with its cDNA flag, in no set order.
        /// </summary>
        public static IList<AnnotMethod> LoadAnnotMethods(Db.QualaraDb db) {
            IList<AnnotMethod> ret = new List<AnnotMethod>();
            using (var rs = QualaraDbHelper.SelectB(db, "select method,cdna_flg from gdna_annot_method")) {
                while (rs.NextRow()) {
                    ret.Add(new AnnotMethod
                    {
                        Method = rs.GetString(0),
                        IsCdna = rs.GetBoolean(1)
                    });
                }
            }
            return ret;
        }

        #endregion GetEditMethods

        #region Introns and Exons

        /// <summary>
        /// Holds an annotation id, its genome DNA and its exon intervals behind get-only
        /// properties; T lets callers pick the collection type.
        /// </summary>
        public struct AnnotExonInfo<T> where T : ICollection<Interval>
        {
            public NumId GenomeDnaId { get; }
            public NumId AnnotId { get; }
            public T ExonIntervals { get; }

            public AnnotExonInfo(NumId genomeDnaId, NumId annotId, T exonIntervals)
            {
                GenomeDnaId = genomeDnaId;
                AnnotId = annotId;
                ExonIntervals = exonIntervals;
            }
        }


        #endregion Introns and Exons

        #region Insert/Delete

        /// <summary>
        /// Maps an orientation to the strand character stored in the database: DIR to '+', OPP to
        /// '-' and NO to 'M'; any other value throws.
        /// </summary>
        public static char OriToChar(ORI ori) {
            switch(ori) {
                case ORI.DIR:
                    return '+';
                case ORI.OPP:
                    return '-';
                case ORI.NO:
                    return 'M';
                default:
                    throw new ArgumentException("Unrecognized ORI: " + ori);
            }
        }

        public static ORI CharToOri(char c) {
          var oriNullable = TryParseCharToOri(c);
          if (!oriNullable.HasValue) {
            throw new ArgumentException($"Unrecognized character: {c}");
          }
          return oriNullable.Value;
        }

        /// <summary>
        /// Reverses OriToChar and also accepts '0' for NO, so 'M' and '0' both read as NO while NO
        /// is always written as 'M'. An unknown character gives null rather than an exception.
        /// </summary>
        public static ORI? TryParseCharToOri(char c) {
          switch (c) {
            case '+':
              return ORI.DIR;
            case '-':
              return ORI.OPP;
            case '0':
            case 'M':
              return ORI.NO;
            default:
              return null;
          }
        }

        /// <summary>
        /// Accepts only a one-character string: "+" gives DIR, while null, an empty string or "++"
        /// give null.
        /// </summary>
        public static ORI? StringToOri([CanBeNull] string oriStr) {
          if (oriStr == null || oriStr.Length != 1) {
            return null;
          }

          return TryParseCharToOri(oriStr[0]);
        }

        /// <summary>
        /// Writes one exon as a fragment row in the table's 1-based numbering: exon number 0
        /// spanning 0..99 becomes frag_no 1, start_pos 1 and end_pos 100.
        /// </summary>
        static void InsertGdnaAnnotFrag(Db.QualaraDb db, Db.NumId annotId, EvvoLia.Annotation.Exon ex) {
            Db.QualaraDbHelper.DmlB(db, @"insert into GDNA_ANNOT_FRAG (annot_id, frag_no, frag_type, start_pos, end_pos, strand) 
 values (:annotId, :fragNo, :fragType, :startPos, :endPos, :strand)",
 "annotId", annotId, "fragNo", ex.ExonNo + 1
 , "fragType", ex.GetExonTypeName()
 , "startPos", ex.Start + 1, "endPos", ex.End + 1
 , "strand", OriToChar(ex.Ori));
        }
        /// <summary>
        /// Inserts the annotation row, takes the annot_id the database returns, inserts one
        /// fragment per exon under that id, and stores the id in gc.GeneNo. Span ends are written
        /// 1-based.
        /// </summary>
        public static Db.NumId InsertGdnaAnnot(Db.QualaraDb db, Db.NumId processRunId, EvvoLia.Annotation.GeneCoords gc, bool isActive = true, bool isWrong = false) {
            var geneNo = new Db.NumId((Int32)QualaraDbHelper.InsertReturningB(db,
                                                                  @"insert into gdna_annot (run_id, genome_dna_id, method, strand, annot_start, annot_end, is_active, is_wrong) 
 values (:runId, :genomeDnaId, :method, :strand, :annotStart, :annotEnd, :isActive, :isWrong)
 returning annot_id into :annotId<numid,out>", "annotId",
                                                                  "runId", processRunId, "genomeDnaId", gc.GenomeDnaId, "method", gc.Method, "strand", (char)gc.Span.Ori,
                                                                  "annotStart", gc.Span.Start + 1, "annotEnd", gc.Span.End + 1,
                                                                  "isActive", isActive ? 1:0, "isWrong", isWrong ? 1:0));
            foreach(var ex in gc.Exons)
                InsertGdnaAnnotFrag(db, geneNo, ex);
            gc.GeneNo = geneNo;
            return geneNo;
        }

        /// <summary>
        /// All qualifiers of 3999 characters or more are removed.
        /// </summary>
        public static NameValueCollection TrimQualifiers(NameValueCollection qual) {
            // For a key with several values, the NameValueCollection indexer returns them joined
            // by commas, so the length test applies to the joined string and the copy keeps it as
            // a single value.
            var ret = new NameValueCollection(qual.Count);
            foreach(var q in qual.AllKeys) {
                var v = qual[q];
                // Values of 3999 characters or more are dropped; null values are kept.
                if(v == null || v.Length < 3999)
                    ret.Add(q, v);
            }
            return ret;
        }

        /// <summary>
        /// Inserts an annotation that is not marked wrong, then links it in gdna_annot_seq to its
        /// sequence, identity, optional clone and sequence type, and returns the new annot_id.
        /// </summary>
        public static Db.NumId InsertOcdnaAnnot(Db.QualaraDb db, Db.NumId processRunId, EvvoLia.Annotation.GeneCoords gene, Db.NumId bioSeqId, Db.NumId? cloneId, Double pctIdentity, bool isActive, BioConstants.BioSequenceTypeId bioSequenceTypeId, bool isComplement = false) {
            var geneNo = InsertGdnaAnnot(db, processRunId, gene, isActive, false);
            Db.QualaraDbHelper.DmlB(db, @"insert into gdna_annot_seq (annot_id, bio_sequence_id, pct_identity, clone_id, bio_sequence_type_id, is_complement) values (:annotId, :bioSeqId, :pctIdentity, :cloneId, :bioTypeId, :isComplement)", "annotId", geneNo,
                                  "bioSeqId", bioSeqId,
                                  "pctIdentity", pctIdentity,
                                  "cloneId", cloneId,
                                  "bioTypeId", (int)bioSequenceTypeId,
                                  "isComplement", isComplement);
            return geneNo;
        }

        /// <summary>
        /// Stores the already compressed bytes as given in a single insert; GetOcdnaAlignment reads
        /// them back with DecompressLob.
        /// </summary>
        public static void InsertOcdnaAlignment(Db.QualaraDb db, Db.NumId annotId, byte[] compressedAlignment) {
            Db.QualaraDbHelper.DmlB(db, "insert into ocdna_alignment (annot_id, alignment) values (:annotId, :alignment)", "annotId", annotId, "alignment", compressedAlignment);
        }
        /// <summary>
        /// Streaming variant: it inserts an empty BLOB, gets a writable stream on it from the
        /// RETURNING clause, and copies the source in 10 KB chunks until Read returns 0. The blob
        /// stream is disposed when the copy ends. The source stream is neither rewound nor closed,
        /// so it must already be positioned at the start of the data.
        /// </summary>
        public static void InsertOcdnaAlignment(Db.QualaraDb db, Db.NumId annotId, Stream compressedStream) {
            using(var blob = db.InsertScalarB<Stream>(@"insert into ocdna_alignment(annot_id, alignment) values (:annotId, empty_blob()) 
 returning alignment into :alignment<blob,out>", "annotId", annotId)) {
                byte[] buffer = new byte[10 * 1024];
                while(true) {
                    int bytesRead = compressedStream.Read(buffer, 0, buffer.Length);
                    if(bytesRead <= 0)
                        break;
                    blob.Write(buffer, 0, bytesRead);
                }
            }
        }

        /// <summary>
        /// Records the curator's verdict in manual_annot under an id from id_seq and returns that
        /// id, then sets is_wrong and clears is_active and make_cdna on the annotation. Both
        /// statements run on the caller's connection, in this order.
        /// </summary>
        public static NumId MarkAnnotWrong(QualaraDb db, NumId annotId, NumId? baseAnnotId, string username, string reason) {
            NumId mkGeneId = new NumId((int)QualaraDbHelper.InsertReturningB(db, @"insert into manual_annot
                (manual_annot_id, annot_id, base_annot_id, notes, curator, is_wrong)
              values
                (id_seq.nextval, :annotId, :baseAnnotId, :reason, :username, 1)
              returning manual_annot_id into :manualAnnotId<int,out>", "manualAnnotId", "annotId", annotId, "baseAnnotId", baseAnnotId, "reason", reason, "username", username));
            QualaraDbHelper.DmlB(db, @"update gdna_annot set is_wrong=1, is_active=0, make_cdna=0 where annot_id=:annotId", "annotId", annotId);
            return mkGeneId;
        }

        /// <summary>
        /// Links two annotations both ways: each row's dup_annot_id gets the other annotation's id.
        /// </summary>
        public static void MarkDuplicateAnnots(Db.QualaraDb db, Db.NumId annotId1, Db.NumId annotId2) {
            var dupStatement = @"update gdna_annot set dup_annot_id = :dupId where annot_id = :origId";
            QualaraDbHelper.DmlB(db, dupStatement, "dupId", annotId1, "origId", annotId2);
            QualaraDbHelper.DmlB(db, dupStatement, "dupId", annotId2, "origId", annotId1);

        }

        public static void MarkAnnotInactive(QualaraDb db, NumId annotId) {
            QualaraDbHelper.DmlB(db, "update gdna_annot set is_active=0 where annot_id=:annotId", "annotId", annotId);
        }

        /// <summary>
        /// A null or empty value is stored as the text TRUE, so a flag-like qualifier without a
        /// value still gets a row.
        /// </summary>
        static void InsertGdnaAnnotQualifier(QualaraDb db, NumId annotId, string name, string value) {
            QualaraDbHelper.DmlB(db, @"insert into GENBANK_ANNOT_QUALIFIER(annot_id, qualifier, value) 
                        values (:annotId, :qualifier, :value)", "annotId", annotId, "qualifier", name, "value", string.IsNullOrEmpty(value) ? "TRUE" : value);
        }

        /// <summary>
        /// TrimQualifiers drops values of 3999 characters or more before insertion; each remaining
        /// key gives one row.
        /// </summary>
        public static void InsertGdnaAnnotQualifiers(Db.QualaraDb db, Db.NumId annotId, NameValueCollection qualifiers) {
            var qual = TrimQualifiers(qualifiers);
            foreach(string q in qual.AllKeys)
                InsertGdnaAnnotQualifier(db, annotId, q, qual[q]);
        }

        /// <summary>
        /// Returns the number of gdna_annot_seq rows updated, which is 0 when the annotation has no
        /// sequence link.
        /// </summary>
        public static int UpdateIdentity(Db.QualaraDb db, Db.NumId annotId, double pctIdentity) {
            return QualaraDbHelper.DmlB(db, "update gdna_annot_seq set pct_identity=:ident where annot_id=:annotId", "ident", pctIdentity, "annotId", annotId);
        }

        /// <summary>
        /// Replaces an annotation's fragments with gc.Exons and rewrites its span and method, keyed
        /// by gc.GeneNo. If the delete removes no fragment rows, the method returns 0 at once and
        /// leaves the annotation row untouched; otherwise it returns the count from the final
        /// update.
        /// </summary>
        public static int UpdateGdnaAnnot(QualaraDb db, EvvoLia.Annotation.GeneCoords gc) {
            //first delete all frags
            if(QualaraDbHelper.DmlB(db, "delete from gdna_annot_frag where annot_id = :annotId", "annotId", gc.GeneNo) == 0)
                return 0;

            //insert new frags
            foreach(var ex in gc.Exons)
                InsertGdnaAnnotFrag(db, gc.GeneNo, ex);

            return QualaraDbHelper.DmlB(db, @"update gdna_annot set annot_start = :annotStart, annot_end = :annotEnd, method = :method
                   where annot_id = :annotId", "annotStart", gc.Span.Start + 1, "annotEnd", gc.Span.End + 1, "method", gc.Method, "annotId", gc.GeneNo);
        }

        #endregion Insert/Delete


        #region XXXGetGeneCoords
    private static Interval GetCdsInterval(int annotStartRelative, int annotStartAbsolute, int? cdsStart, int? cdsEnd) {
      var diff = annotStartAbsolute - annotStartRelative;
      var cds = new Interval();
      if (cdsStart.HasValue) {
        cds.Start = cdsStart.Value + diff;
      }

      if (cdsEnd.HasValue) {
        cds.End = cdsEnd.Value + diff;
      }

      return cds;
    }

        /// <summary>
        /// Loads one annotation with its fragments ordered by start, all converted to 0-based.
        /// Fields other than the exons are read from the first row, and the CDS is set only when
        /// both ends are present. With no fragment rows, the result is still a GeneCoords, but with
        /// no exons, an INVALID_ID genome DNA and a null method.
        /// </summary>
        public static EvvoLia.Annotation.GeneCoords LoadSingleAnnot(Db.QualaraDb db, Db.NumId annotId) {
            const string loadAnnotStatement =
@"ga.genome_dna_id, ga.method, ga.cds_start, ga.cds_end, gaf.start_pos, gaf.end_pos";
            // load the json column value, if it exists
            bool jsonColumnExist = JsonColumnExist(db);
            var query = @"select " + (jsonColumnExist ? loadAnnotStatement + $", ga.{DB_GDNA_ANNOT_JSON_COLUMN}" : loadAnnotStatement) + @"
from gdna_annot ga
join gdna_annot_frag gaf using(annot_id)
where annot_id=:annotId
order by gaf.start_pos ";

            using(var rs = QualaraDbHelper.SelectB(db, query, "annotId", annotId)) {
                var exl = new List<Interval>();
                string method = null;
                Db.NumId genomeDnaId = Db.NumId.INVALID_ID;
                int? cdsStart=null;
                int? cdsEnd=null;

                AnnotMiscData jsonData = null;
                while (rs.NextRow()) {
                    if(exl.Count == 0) {
                        method = rs.GetString("method");
                        genomeDnaId = rs.GetNumId("genome_dna_id");
                        cdsStart = rs.GetInt32Nullable("cds_start");
                        cdsEnd = rs.GetInt32Nullable("cds_end");
                        if (jsonColumnExist) {
                            jsonData = AnnotMiscData.FromJsonString(rs.GetString(DB_GDNA_ANNOT_JSON_COLUMN));
                        }
                    }

                    exl.Add(new Interval(rs.GetInt32("start_pos") - 1, rs.GetInt32("end_pos") - 1));
                }
                Interval cds = null;
                if (cdsStart.HasValue && cdsEnd.HasValue)
                    cds = new Interval(cdsStart.Value - 1, cdsEnd.Value - 1);

                var ret = new EvvoLia.Annotation.GeneCoords(exl, annotId, genomeDnaId, method, cds);
                
                // Stored color and name from the JSON column are copied onto the result when
                // present.
                jsonData?.ApplyToGeneCoords(ret);

                return ret;
                }
            }
        /// <summary>
        /// Loads every annotation of a group. Rows come ordered by annot_id and then fragment
        /// start, so each annotation's fragments are consecutive. A change of annot_id closes the
        /// previous GeneCoords, and the last one is closed after the loop. Per-annotation fields,
        /// including the CDS and JSON data, are read from each annotation's first row and reset for
        /// the next.
        /// </summary>
        public static ICollection<EvvoLia.Annotation.GeneCoords> LoadAnnotsByGroupId(Db.QualaraDb db, Db.NumId groupId) {
      bool jsonColumnExist = JsonColumnExist(db);

const string loadAnnotsByGroupIdStatement = @"ga.annot_id, ga.genome_dna_id, ga.method, ga.group_id";
var loadGeneCodsStatement = @"SELECT " + (jsonColumnExist
                                               ? loadAnnotsByGroupIdStatement + $", ga.{DB_GDNA_ANNOT_JSON_COLUMN}, " +
                                                 @"ga.cds_start, ga.cds_end,
gaf.start_pos, gaf.end_pos
"
                                               : loadAnnotsByGroupIdStatement +
                                                 @", ga.cds_start, ga.cds_end,
gaf.start_pos, gaf.end_pos
") + @"FROM gdna_annot ga
JOIN gdna_annot_frag gaf ON ga.annot_id=gaf.annot_id
WHERE group_id=:groupId
ORDER BY ga.annot_id, gaf.start_pos";
      using (var rs = QualaraDbHelper.SelectB(db, loadGeneCodsStatement, "groupId", groupId)) {
        var genes = new List<EvvoLia.Annotation.GeneCoords>();
        var exl = new List<Interval>();
        Db.NumId curr = Db.NumId.INVALID_ID;//temporary annotId
        Db.NumId annotId = Db.NumId.INVALID_ID;
        string methodStr = null;
        Db.NumId genomeDnaId = Db.NumId.INVALID_ID;
        int? cdsStart=null;
        int? cdsEnd=null;
        Interval cds=null;
        AnnotMiscData jsonData = null;
        
        while(rs.NextRow()) {
          curr = rs.GetNumId("annot_id");
            // annotId starts as INVALID_ID, so the first row opens a group without emitting one.
            if(curr != annotId) {
              if(annotId.IsValid) {
                var gc = new EvvoLia.Annotation.GeneCoords(exl, annotId, genomeDnaId, methodStr, cds);
                jsonData?.ApplyToGeneCoords(gc);
                genes.Add(gc);
              }
              annotId = curr;
              methodStr = rs.GetString("method");
              genomeDnaId = rs.GetNumId("genome_dna_id");
              cdsStart = rs.GetInt32Nullable("cds_start");
              cdsEnd = rs.GetInt32Nullable("cds_end");
              if (cdsStart.HasValue && cdsEnd.HasValue) {
                cds = new Interval(cdsStart.Value-1, cdsEnd.Value-1);
              } else {
                cds=null;
              }
              jsonData = jsonColumnExist ? AnnotMiscData.FromJsonString(rs.GetString(DB_GDNA_ANNOT_JSON_COLUMN)) : null;
              exl = new List<Interval>();
            }
            exl.Add(new Interval(rs.GetInt32("start_pos") - 1, rs.GetInt32("end_pos") - 1));
          }
          if(annotId.IsValid) {
            var gc = new EvvoLia.Annotation.GeneCoords(exl, annotId, genomeDnaId, methodStr, cds);
            jsonData?.ApplyToGeneCoords(gc);
            genes.Add(gc);
          }
          return genes;
        }
      }
        /// <summary>
        /// Returns all qualifiers of an annotation sorted by name, or null rather than an empty
        /// collection when it has none. A repeated qualifier name adds another value under the same
        /// key.
        /// </summary>
        public static NameValueCollection LoadGdnaAnnotQualifiers(Db.QualaraDb db, NumId annotId) {
            using(var rs = QualaraDbHelper.SelectB(db, "select * from genbank_annot_qualifier where annot_id = :annotId order by qualifier", "annotId", annotId)) {
                if(!rs.NextRow())
                    return null;
                var ret = new NameValueCollection();
                do
                    ret.Add(rs.GetString("qualifier"), rs.GetString("value"));
                while(rs.NextRow());
                return ret;
            }
        }

        /*Will load GDNA_ANNOT_FRAG and GDNA_ANNOT in order to populate GeneCoords obj*/
        public static Db.QualaraResultSet SelectGeneCoordsB(Db.QualaraDb db, string annotQuery, params object[] p) {
            // Wraps the caller's query as a subquery, which must expose annot_id and annot_start,
            // and adds one row per fragment with f__-prefixed columns. Rows are ordered by
            // annot_start, annot_id and frag_no, so a reader can build genes from consecutive
            // rows. p holds the bind pairs for annotQuery, and the caller owns and must dispose
            // the returned result set.
            string sql = string.Format(@"select ga__.*,
                            f__.start_pos as f__start_pos, f__.end_pos as f__end_pos, 
                            f__.frag_no as f__frag_no, f__.frag_type as f__frag_type,
                            f__.strand as f__strand
                     from gdna_annot_frag f__, ({0}) ga__ 
                     where ga__.annot_id = f__.annot_id
                     order by ga__.annot_start, ga__.annot_id, f__.frag_no", annotQuery);
            return Db.QualaraDbHelper.SelectB(db, sql, p);
        }

        /// <summary>
        /// Writes a gene as text: a header of '&gt;' plus GeneNo, then one 1-based "start end" line
        /// per exon. For gene 42 with exons 0..99 and 200..299, the lines are "&gt;42", "1 100" and
        /// "201 300".
        /// </summary>
        public static string ToOcdna(EvvoLia.Annotation.GeneCoords gc) {
            var ocdna = new StringBuilder();
            ocdna.Append(">");
            ocdna.Append(gc.GeneNo);
            ocdna.AppendLine();
            foreach(var il in gc.Exons)
                ocdna.AppendLine(string.Format("{0} {1}", il.Start + 1, il.End + 1));
            return ocdna.ToString();
        }

        #endregion XXXGetGeneCoords

        /// <summary>
        /// Sets group_id on all the given annotations in one statement and returns the number of
        /// rows changed; the ids here are plain ints, while UpdateGroupId takes a NumId.
        /// </summary>
        public static int UpdateGroupIds(QualaraDb db, IList<int> annotIds, int groupId) {
            return QualaraDbHelper.DmlB(db, "update gdna_annot set group_id = :groupId where annot_id in (:annotIds<list(int)>)", "groupId", groupId, "annotIds", annotIds);
        }

        public static int UpdateGroupId(QualaraDb db, NumId annotId, int groupId) {
            return QualaraDbHelper.DmlB(db, "update gdna_annot set group_id = :groupId where annot_id = :annotId", "groupId", groupId, "annotId", annotId);
        }

        /// <summary>
        /// Counts phase-1 ESTs whose clones are linked through est_clone.sel_clone_id to the clone
        /// of the annotation's sequence link, limited to libraries from the two source ids
        /// formatted in below.
        /// </summary>
        const string estSql = @"SELECT /*+ first_rows */ COUNT (1)
                  FROM est
                 WHERE est.clone_id in
                         (SELECT cl2.ID
                            FROM gdna_annot_seq s, est_clone cl1, est_clone cl2, est_library l2
                           WHERE s.annot_id = :annotId
                             AND cl1.ID = s.clone_id
                             AND cl1.ID = cl2.sel_clone_id
                             AND cl2.lib_id = l2.ID
                             AND l2.source_id IN ('{0}', '{1}')
                             )
                   AND est.phase = 1";

        static string estSql2 = string.Format(estSql, "Alneto", "GenSet");
        /// <summary>
        /// Returns the EST count for the annotation, or -1 when the scalar query gives no value.
        /// </summary>
        public static int GetEstSupport(Db.QualaraDb db, int geneNo) {
            int ret;
            return QualaraDbHelper.SelectScalarIntB(db, estSql2, out ret, "annotId", geneNo) ? ret : -1;
        }

        /// <summary>
        /// Wraps the GeneCoords from LoadSingleAnnot in a Gene.
        /// </summary>
        public static EvvoLia.Gene GetGene(Db.QualaraDb db, Db.NumId annotId) {
            var gc = LoadSingleAnnot(db, annotId);
            return gc == null ? null : new EvvoLia.Gene(gc);
        }

        /// <summary>
        /// Lists the distinct non-cDNA methods used by one processing run; because of the cdna_flg
        /// filter, every entry has IsCdna false.
        /// </summary>
        [NotNull]
        public static List<AnnotMethod> GetMethods(Db.QualaraDb db, Db.NumId runId)
        {
            var result = new List<AnnotMethod>();
            var statement = @"select distinct method, cdna_flg from gdna_annot
             join gdna_annot_method using(method)
             where run_id=:runId
             and cdna_flg=0";

            using (Db.QualaraResultSet rs = QualaraDbHelper.SelectB(db, statement, "runId", runId)) {
                while (rs.NextRow()) {
                    result.Add(new AnnotMethod { Method =  rs.GetString("method"), IsCdna = rs.GetBoolean("cdna_flg")  });
                }
            }
            return result;
        }


        /// <summary>
        /// Updates table GDNA_ANNOT_METHOD. Removes a record of a given method.
        /// </summary>
        public static int DeleteAnnotMethod(Db.QualaraDb db, string methodName)
        {
            // A null or empty name deletes nothing and returns 0.
            if (string.IsNullOrEmpty(methodName)) return 0;
            return db.DmlB(@"
DELETE
FROM gdna_annot_method
WHERE method=:methodName", "methodName", methodName);
        }
        /// <summary>
        /// Updates all tables which contain a given method.
        /// </summary>
        public static int UpdateAnnotMethod(Db.QualaraDb db, string oldMethod, string newMethod)
        {
            // Renames a method in blast_genome, track and gdna_annot, in that order, and returns
            // only the gdna_annot row count. Table and column names are formatted into the text,
            // while the method values are bound.
            var updateStatement = @"
UPDATE {0}
SET {1}=:newMethod
WHERE {1}=:oldMethod";

              db.DmlB(string.Format(updateStatement, "blast_genome", "annot_method"), "newMethod", newMethod, "oldMethod", oldMethod);
              db.DmlB(string.Format(updateStatement, "track", "method"), "newMethod", newMethod, "oldMethod", oldMethod);
              return db.DmlB(string.Format(updateStatement, "gdna_annot", "method"), "newMethod", newMethod, "oldMethod", oldMethod);
        }
        #region AnnotMethods

        /// <summary>
        /// Loads a track's annotations with only their ids and 0-based exon intervals. Rows are
        /// ordered by annot_id, so the fragments of one annotation are consecutive; each change of
        /// id closes the previous GeneTrackCoords, and the last one is closed after the loop.
        /// Fragment order within an annotation is not fixed by the query, and the list is finally
        /// sorted by span left end.
        /// </summary>
        public static IList<EvvoLia.Annotation.GeneTrackCoords> GetAnnotsForTrackIdLight(Db.QualaraDb db, Db.NumId trackId)
        {
            var geneTrackCoordsList = new List<EvvoLia.Annotation.GeneTrackCoords>();
            using (var rs = db.SelectB(@"select annot_id, start_pos, end_pos from gdna_annot join gdna_annot_frag using(annot_id) where track_id=:trackId order by annot_id", "trackId", trackId)) {
                Db.NumId lastAnnotId = Db.NumId.INVALID_ID;
                EvvoLia.Annotation.GeneTrackCoords geneTrackCoords = null;
                List<Interval> exonsList = new List<Interval>();


                while (rs.NextResult()) {
                    var newAnnotId = rs.GetNumId("ANNOT_ID");
                    var start = rs.GetInt32("start_pos")-1;
                    var end = rs.GetInt32("end_pos")-1;

                    if (lastAnnotId != newAnnotId) {
                        if (exonsList.Any() && geneTrackCoords != null) {
                            geneTrackCoords.AssignExons(exonsList);
                            geneTrackCoordsList.Add(geneTrackCoords);
                        }
                        geneTrackCoords = new EvvoLia.Annotation.GeneTrackCoords {GeneNo = newAnnotId, TrackId = trackId};
                        exonsList = new List<Interval>();
                        lastAnnotId = newAnnotId;
                    }

                    exonsList.Add(new Qualara.Common.Interval(start, end));

                }

                if (geneTrackCoords != null && exonsList.Any()) {
                    geneTrackCoords.AssignExons(exonsList);
                    geneTrackCoordsList.Add(geneTrackCoords);
                }

            }

            return geneTrackCoordsList.OrderBy(g => g.Span.Left).ToList();
        }

        /// <summary>
        /// Schema probe for the JSON column; the loaders and GetAnnotDetails call it on each use so
        /// they work with or without the column.
        /// </summary>
        public static bool JsonColumnExist(Db.QualaraDb db) {
            return QualaraDbHelper.ColumnsExist(db, "gdna_annot", new[] {DB_GDNA_ANNOT_JSON_COLUMN});
        }
        /// <summary>
        /// Adds the JSON column with provider-specific DDL: VARCHAR2(4000 BYTE) on Oracle and
        /// VARCHAR(4000) on MySQL, with the description as the column comment. Returns true if the
        /// column already exists or the statements succeed, and false if any statement throws;
        /// after success, the connection's command text cache is flushed.
        /// </summary>
        public static bool CreateJsonColumn(Db.QualaraDb db) {
            if (JsonColumnExist(db))
                return true;

            var statements = new List<string>();

            switch (db.DbProvider) {
                case QualaraDbProvider.Oracle:
                    statements.Add(
                        $"ALTER TABLE gdna_annot ADD {DB_GDNA_ANNOT_JSON_COLUMN} VARCHAR2(4000 BYTE) NULL");
                    statements.Add(
                        $"COMMENT on column gdna_annot.{DB_GDNA_ANNOT_JSON_COLUMN} is '{DB_GDNA_ANNOT_JSON_COLUMN_DESCRIPTION}'");
                break;

                case QualaraDbProvider.MySQL:
                    statements.Add(
                        $"ALTER TABLE gdna_annot ADD COLUMN {DB_GDNA_ANNOT_JSON_COLUMN} VARCHAR(4000) NULL DEFAULT NULL COMMENT '{DB_GDNA_ANNOT_JSON_COLUMN_DESCRIPTION}'");
                break;
            }

            try {
                foreach (var statement in statements) {
                    db.DmlB(statement);
                }
            }
            catch (Exception) {
                return false;
            }


            db.CommandTextCache.FlushAll();
            return true;
        }
        

        /// <summary>
        /// Extra per-annotation data kept as JSON in the optional column: an ARGB color and a
        /// display name.
        /// </summary>
        public class AnnotMiscData
        {
            [DataMember(Name = "Color")]
            public int Color;

            [DataMember(Name = "Name")]
            public string Name;

            /// <summary>
            /// Null or empty text gives null, so callers handle a missing value and absent data the
            /// same way.
            /// </summary>
            public static AnnotMiscData FromJsonString(string json) {
                return string.IsNullOrEmpty(json) ? null : JSONParser.FromJson<AnnotMiscData>(json);
            }

            public string ToJsonString() {
                return JSONWriter.ToJson(this);
            }

            /// <summary>
            /// Returns null when the gene has neither a color nor a name, so nothing needs storing;
            /// otherwise only the parts that are set get filled in.
            /// </summary>
            public static AnnotMiscData FromGeneCoords(GeneCoords gene) {
                if (gene.Color == System.Drawing.Color.Empty && string.IsNullOrEmpty(gene.Span.Name))
                    return null;

                var ret = new AnnotMiscData();
                if (gene.Color != System.Drawing.Color.Empty)
                    ret.Color = gene.Color.ToArgb();
                if (!string.IsNullOrEmpty(gene.Span.Name))
                    ret.Name = gene.Span.Name;
                return ret;
            }

            /// <summary>
            /// A Color of 0 counts as unset and is not applied, and an empty name is skipped as
            /// well, so existing values on the gene stay.
            /// </summary>
            public void ApplyToGeneCoords(GeneCoords gene) {
                if (Color != default)
                    gene.Color = System.Drawing.Color.FromArgb(Color);
                if (!string.IsNullOrEmpty(Name))
                    gene.Span.Name = Name;
            }
        }
    }
    #endregion AnnotMethods
}
