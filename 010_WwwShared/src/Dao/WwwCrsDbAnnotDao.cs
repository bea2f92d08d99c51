/*
 * Reads gene annotation data from the relational annotation schema and turns it into details,
 * ortholog, display and coordinate objects. Each instance method opens one connection, disposes it
 * afterwards and hands `con.Db` to a `QualaraDb` overload, so callers that already hold a database
 * can reuse it. Annotation details are built in two passes: one joined query fills coordinates,
 * organism and map data, then `FillAnnotTrackAndNameAndFunction` adds gene name and function from
 * qualifier rows that `organism_config` selects. Orthologs follow the same route through
 * placeholder details, and the results are copied back onto each ortholog. Track display and name
 * loading use `PropertyStore` to pick the qualifier that holds the gene name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EvvoLia.Annotation;
using Qualara.Common;
using Qualara.Db;
using NorveRel;
using NorveRel.DataStore;
using NorveRel.Qualifier;
using WwwShared.Annotation;

namespace WwwShared.Dao
{
    /// <summary>
    /// `OpenConnection` comes from `CrsDbDao`. Every instance method wraps exactly one call in its
    /// own `using` block, so no connection outlives a call.
    /// </summary>
    public class WwwCrsDbAnnotDao : CrsDbDao, IWwwQualaraDbAnnotDao, IWwwAnnotDetailsProvider
    {
        /// <summary>
        /// Supplies the organism config that `GetNameFunctionQualNameForTrack` reads. It must be
        /// assigned before `LoadAnnotTrackData` with names or `LoadAnnotNames` reaches a track that
        /// resolves to both an organism and a map set, because that method dereferences it without
        /// a null check.
        /// </summary>
        public PropertyStore PropertyStore { get; set; }

        /// <summary>
        /// Returns null when no row satisfies all the joins for the id, otherwise the first row
        /// found. Name and function are then filled while the track id from the main query stays
        /// untouched.
        /// </summary>
        public WwwAnnotDetails GetWwwAnnotDetails(NumId annotId)
        {
            using (var con = OpenConnection())
            {
                List<WwwAnnotDetails> annots = GetWwwAnnotDetails(con.Db, new[] { annotId }).ToList();
                if (annots.Count == 0)
                {
                    return null;
                }

                FillAnnotTrackAndNameAndFunction(con.Db, annots, false);

                return annots[0];
            }
        }

        /// <summary>
        /// Ids are deduplicated before querying, and the result follows database order, not input
        /// order. Name and function are added through the shared fill step on the same connection.
        /// </summary>
        public ICollection<WwwAnnotDetails> GetWwwAnnotDetails(IEnumerable<NumId> annotIds)
        {
            using (var con = OpenConnection())
            {
                IList<WwwAnnotDetails> list = GetWwwAnnotDetails(con.Db, annotIds.Distinct());

                FillAnnotTrackAndNameAndFunction(con.Db, list);

                return list;
            }
        }

        public static IList<WwwAnnotDetails> GetWwwAnnotDetails(QualaraDb db, IEnumerable<NumId> annotIds)
        {
            // The `JSON` column is selected only when `AnnotDb` reports that it exists, so the
            // same query runs on schemas with or without it.
            bool includeJson = AnnotDb.JsonColumnExist(db);
            string query = @"
select 
    gam.cdna_flg, 
    ga.method, 
    gdv.genome_dna_id, 
    strand, 
    ga.annot_start as startpos, 
    ga.annot_end as endpos, 
    ga.cds_start as cdsStart, 
    ga.cds_end as cdsEnd, 
    gdv.organism_id, 
    o.name, 
    o.cultivar,
    gdv.version_no
    , t.track_id
    , ga.annot_id 
    , ga.method
    , ms.map_set_id 
    , mm.map_id
    , mm.map_name
    , ms.display_name
" + (includeJson ? ", ga.JSON \n" : "") + 
@"from 
    gdna_annot ga
    , track t
    , genome_dna_vw gdv
    , mk_map mm 
    , map_set ms 
    , organism o
    , gdna_annot_method gam
where
    gdv.genome_dna_id = ga.genome_dna_id
    and o.id=gdv.organism_id
    and gam.method = ga.method
    and ga.method = t.method
    and t.map_id = mm.map_id
    and mm.genome_dna_id = gdv.genome_dna_id 
    and ms.map_set_id = mm.map_set_id
    and ga.annot_id in (:annotIds<list(numid)>)";

            var list = new List<WwwAnnotDetails>();

            // `SplitInClause` breaks the ids into parts that fit one `in` list. Each part runs the
            // same query, and its rows are appended to one list.
            foreach (var annotIdsPart in annotIds.SplitInClause())
            {
                using (var rs = db.SelectB(query, "annotIds", annotIdsPart))
                {
                    while (rs.NextRow())
                    {
                        var an = new WwwAnnotDetails();
                        an.AnnotId = rs.GetNumId("annot_id");
                        an.Method = rs.GetString("method");
                        an.gDnaId = rs.GetNumId("genome_dna_id");
                        an.Strand = rs.GetString("strand");
                        an.StartPos = rs.GetInt32("startpos");
                        an.EndPos = rs.GetInt32("endpos");
                        an.OrganismId = rs.GetNumId("organism_id");
                        an.Organism = rs.GetString("name");
                        an.Cultivar = rs.GetString("cultivar");
                        an.GenomeVersion = rs.GetInt32Nullable("version_no");
                        an.CdnaFlag = rs.GetBoolean("cdna_flg");
                        an.CdsStart = rs.GetInt32Nullable("cdsStart");
                        an.CdsEnd = rs.GetInt32Nullable("cdsEnd");
                        an.TrackId = rs.GetNumId("track_id");
                        an.MapId = rs.GetNumId("map_id");
                        an.MapSetId = rs.GetNumId("map_set_id");
                        an.MapName = rs.GetString("map_name");
                        an.MapSetName = rs.GetString("display_name");

                        // For a non-cDNA method with no stored CDS, the whole annotation span
                        // becomes the CDS. For example, start 1200 and end 3400 with null
                        // `cds_start`/`cds_end` give CDS 1200–3400. For cDNA methods, null stays
                        // null.
                        if (an.CdsStart == null && !an.CdnaFlag)
                        {
                            an.CdsStart = an.StartPos;
                        }
                        if (an.CdsEnd == null && !an.CdnaFlag)
                        {
                            an.CdsEnd = an.EndPos;
                        }

                        if (includeJson)
                        {
                            // Misc data is read only when the JSON parses to a non-null object.
                            // Its color is copied as is.
                            var miscData = AnnotDb.AnnotMiscData.FromJsonString(rs.GetString("JSON"));
                            if (miscData != null)
                            {
                                an.ColorArgb = miscData.Color;
                                // A name taken from the JSON wins over qualifier names, because
                                // the fill step only sets `Name` while it is still null.
                                if (miscData.Name != null)
                                {
                                    an.Name = miscData.Name;
                                }
                            }
                        }

                        list.Add(an);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Adds gene name and function, and optionally the track id, to details that already carry
        /// an `AnnotId`. Callers may pass details holding only an id, as the ortholog path does.
        /// The qualifier values come from a second query, run in id batches, and are written
        /// straight into the passed objects.
        /// </summary>
        public static void FillAnnotTrackAndNameAndFunction(QualaraDb db, IEnumerable<WwwAnnotDetails> annotsDetails, bool fillTrackId = false)
        {
            var dict = new Dictionary<NumId, WwwAnnotDetails>();
            foreach (var a in annotsDetails)
            {
                // The dictionary keeps one details object per id, the last one given. Only that
                // object receives values.
                dict[a.AnnotId] = a;
            }

            // The batches are drawn from the dictionary keys, so each id is queried once.
            foreach (var annotIdsPart in dict.Keys.SplitInClause())
            {
                // The query keeps qualifiers whose name equals a `GeneName` or `GeneFunction`
                // config value of the `ANNOTATION_SEARCH` feature. A config row with null
                // `organism_id` or null `map_set_id` matches any organism or map set, so general
                // and specific settings can both contribute rows.
                string nameQuery = @"
select distinct
   ga.annot_id
   , ga.track_id 
   , gaq.qualifier as qual_name
   , gaq.value as qual_value
   , oc.config_key
FROM 
   gdna_annot ga
   join track t on t.track_id = ga.track_id
   join mk_map mm on mm.map_id = t.map_id
   join map_set ms on ms.map_set_id = mm.map_set_id
   join genbank_annot_qualifier gaq on gaq.annot_id = ga.annot_id,
   organism_config oc
where
   oc.app_feature = 'ANNOTATION_SEARCH'
   and (oc.organism_id=ms.organism_id or oc.organism_id IS NULL)
   and (oc.map_set_id=ms.map_set_id or oc.map_set_id IS NULL)
   and (oc.config_key = 'GeneName' or oc.config_key = 'GeneFunction')
   and gaq.qualifier = oc.config_value
   and ga.annot_id in (:annotIds<list(numid)>) order by annot_id";

                using (var rsNames = db.SelectB(nameQuery, "annotIds", annotIdsPart))
                {
                    while (rsNames.NextRow())
                    {
                        var annotId = rsNames.GetNumId("annot_id");
                        // Rows whose id is not in the dictionary are skipped.
                        if (dict.TryGetValue(annotId, out var annot))
                        {
                            // Only the ortholog path asks for the track id, because its details
                            // objects start as placeholders. A null track_id leaves the
                            // existing value.
                            if (fillTrackId)
                            {
                                var trackId = rsNames.GetNumIdNullable("track_id");
                                if (trackId != null)
                                {
                                    annot.TrackId = trackId.Value;
                                }
                            }
                            var qualVal = rsNames.GetString("qual_value");
                            var confKey = rsNames.GetString("config_key");
                            // Blank values are ignored. Otherwise the first non-blank value seen
                            // per id fills `Name` or `Function`, and later rows never overwrite
                            // it. The query orders only by annot id, so the choice among several
                            // matching qualifiers follows the row order the database returns.
                            if (!string.IsNullOrWhiteSpace(qualVal))
                            {
                                if (annot.Name == null && confKey == "GeneName")
                                {
                                    annot.Name = qualVal;
                                }
                                else if (annot.Function == null && confKey == "GeneFunction")
                                {
                                    annot.Function = qualVal;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects orthologs of one annotation from `marker_relation` in either direction. Only
        /// pairs ranked 10 or better both ways, and only active map sets, are kept. The results are
        /// sorted by organism name, then rank, reverse rank and annot id.
        /// </summary>
        public static IList<WwwOrtholog> GetWwwOrthologs(QualaraDb db, NumId annotId)
        {
            var orthologs = new List<WwwOrtholog>();
            // The second union branch swaps `rank_no` and `rank_no_rev`, so `rank_no` is always
            // seen from the queried annotation's side. Positions are shifted by 1, so an
            // `annot_start` of 1 becomes `startPos` 0. `map_length` counts both ends, so a map
            // from 1 to 100 has length 100.
            using (var rs = db.SelectB(@"
select 
    mr.annot_id, 
    ga.method, 
    ms.map_set_id, 
    mm.map_id, 
    t.track_id,
    o.name, 
    mm.map_name, 
    pvalue, 
    nvl(mr.rank_no, 1) rank_no, 
    nvl(mr.rank_no_rev, 1) rank_no_rev, 
    mr.analysis, 
    abs(mm.end_pos - mm.start_pos + 1) as map_length, 
    (annot_start - 1) as startPos, 
    (annot_end - 1) as endPos,
    log10_pvalue,
    ms.display_name as map_set_name
     
from 
   (select to_annot_id as annot_id, pvalue, rank_no, rank_no_rev, analysis, log10_pvalue 
            from marker_relation 
            where from_annot_id = :annotId 
            and rank_no<=10 and rank_no_rev<=10
            union 
            select from_annot_id, pvalue, rank_no_rev, rank_no, analysis, log10_pvalue
            from marker_relation 
            where to_annot_id = :annotId 
            and rank_no<=10 and rank_no_rev<=10
            ) mr 
    , track t
    , gdna_annot ga
    , genome_dna_vw gdv
    , mk_map mm 
    , map_set ms 
    , organism o
where ms.is_active = 1 
    and ga.method = t.method
    and t.map_id = mm.map_id
    and ga.annot_id=mr.annot_id 
    and gdv.genome_dna_id = ga.genome_dna_id
    and mm.genome_dna_id = gdv.genome_dna_id 
    and ms.map_set_id = mm.map_set_id 
    and o.id=gdv.organism_id
order by o.name, mr.rank_no, mr.rank_no_rev, mr.annot_id", "annotId", annotId))
            {
                // Each row becomes one ortholog. An annotation can appear in several rows when its
                // method matches more than one track on the same genome DNA.
                while (rs.MoveNext())
                {
                    orthologs.Add(CreateWwwOrtholog(rs));
                }
            }

            // Track id, gene name and function are refreshed on the same connection before the
            // list is returned.
            PopulateWwwOrthologsWithTrackIdNameFunction(db, orthologs);

            return orthologs;
        }

        /// <summary>
        /// Opens a connection only for the duration of the static query.
        /// </summary>
        public IList<WwwOrtholog> GetWwwOrthologs(NumId annotId)
        {
            using (var con = OpenConnection())
            {
                return GetWwwOrthologs(con.Db, annotId);
            }
        }

        /// <summary>
        /// Builds one ortholog from the current row. It is public so other ortholog queries can
        /// reuse it, provided they return the same column names. The `log10_pvalue` column may be
        /// absent.
        /// </summary>
        public static WwwOrtholog CreateWwwOrtholog(QualaraResultSet rs)
        {
            double? logPValue = null;
            // When `log10_pvalue` exists and is non-null, it takes precedence over the plain
            // p-value column.
            if (rs.HasColumn("log10_pvalue"))
            {
                logPValue = rs.GetPowerOf10ValueNullable("log10_pvalue");
            }

            // `PValue` falls back to `pValue` only when no log value was read.
            var orth = new WwwOrtholog(null)
            {
                AnnotId = rs.GetNumId("annot_id"),
                Method = rs.GetString("method"),
                MapSetId = rs.GetNumId("map_set_id"),
                MapSetName = rs.GetString("map_set_name"),
                MapId = rs.GetNumId("map_id"),
                Organism = rs.GetString("name"),
                MapName = rs.GetString("map_name"),
                StartPos = rs.GetInt32("startPos"),
                EndPos = rs.GetInt32("endPos"),
                PValue = logPValue ?? rs.GetDoubleNullable("pValue"),
                Rank = rs.GetInt32("rank_no"),
                ReverseRank = rs.GetInt32("rank_no_rev"),
                MapLength = rs.GetInt32("map_length"),
                Analysis = rs.GetString("analysis")
            };

            // Null and zero p-values skip the correction and stay as read.
            if (orth.PValue != null && orth.PValue != 0)
            {
                orth.PValue = NorveRel.Common.ListCompressorHelper.CorrectDoublePenalty(orth.PValue.Value, new decimal(0.0005));
            }

            // This track id comes from the main query.
            // `PopulateWwwOrthologsWithTrackIdNameFunction` may replace it later.
            orth.TrackId = rs.GetNumId("track_id");

            return orth;
        }

        /// <summary>
        /// Returns before opening a connection when there is nothing to fill.
        /// </summary>
        public void PopulateWwwOrthologsWithTrackIdNameFunction(ICollection<WwwOrtholog> orthologs)
        {
            if (orthologs == null || orthologs.Count == 0)
            {
                return;
            }
            using (var con = OpenConnection())
            {
                PopulateWwwOrthologsWithTrackIdNameFunction(con.Db, orthologs);
            }
        }

        /// <summary>
        /// Works in place. Each ortholog whose annot id is found gets the track id, gene name and
        /// function resolved for that id.
        /// </summary>
        public static void PopulateWwwOrthologsWithTrackIdNameFunction(QualaraDb db, ICollection<WwwOrtholog> orthologs)
        {
            if (orthologs == null || orthologs.Count == 0)
            {
                return;
            }
            // Placeholder details carrying the id and the ortholog's track id are enough here,
            // because Fill adds the name and function and may update the track.
            var annots = orthologs.GroupBy(o => o.AnnotId)
                .Select(g => new WwwAnnotDetails() { AnnotId = g.Key, TrackId = g.First().TrackId }).ToList();

            // `fillTrackId` is true, so a non-null `track_id` from the qualifier query replaces
            // the placeholder's track id.
            FillAnnotTrackAndNameAndFunction(db, annots, true);

            // Keys are unique because the placeholders were grouped by annot id. Orthologs that
            // share an id therefore all receive the same values.
            var annotDict = annots.ToDictionary(a => a.AnnotId);
            foreach (var o in orthologs)
            {
                if (annotDict.TryGetValue(o.AnnotId, out var annot))
                {
                    // Orthologs whose annotation has no track in the name query keep their own
                    // track id, and get NumId.INVALID_ID rather than null when they have none.
                    o.TrackId = annot.TrackId ?? NumId.INVALID_ID;
                    o.GeneName = annot.Name;
                    o.GeneFunction = annot.Function;
                }
            }
        }

        /// <summary>
        /// Get qual name for the track depending from organism and mapset
        /// </summary>
        private KeyValuePair<List<string>, List<string>>? GetNameFunctionQualNameForTrack(QualaraDb db, NumId trackId)
        {
            // Resolves the track to its map set and that map set's organism, which together select
            // the organism config used for qualifier names.
            string query = @"
select
   ms.organism_id
   , ms.map_set_id
from 
   track tr
   join mk_map mm on mm.map_id = tr.map_id
   join map_set ms on ms.map_set_id = mm.map_set_id
where
   tr.track_id = :trackId";

            NumId? orgId = null;
            NumId? mapSetId = null;
            // Only the first row is read. An unknown track leaves both ids null.
            using (var rs = db.SelectB(query, "trackId", trackId))
            {
                if (rs.NextRow())
                {
                    orgId = rs.GetNumIdNullable("organism_id");
                    mapSetId = rs.GetNumIdNullable("map_set_id");
                }
            }

            // Both ids are required. If either is null, the method returns null without consulting
            // `PropertyStore`.
            if (orgId != null && mapSetId != null)
            {
                var names = new List<string>();
                var funcs = new List<string>();
                var qKey = new OrganismConfigKey(mapSetId, orgId, null);
                // Entries are split by config key into name and function qualifier lists. Null
                // values are dropped, and list order follows the store's order.
                foreach (var kv in PropertyStore.GetOrganismConfigItems("ANNOTATION_SEARCH", qKey))
                {
                    if (kv.ConfigKey == "GeneName" && kv.ConfigValue != null)
                    {
                        names.Add(kv.ConfigValue);
                    }
                    if (kv.ConfigKey == "GeneFunction" && kv.ConfigValue != null)
                    {
                        funcs.Add(kv.ConfigValue);
                    }
                }
                // Null is returned when the config yields no name and no function qualifier, so
                // callers test for null rather than for empty lists.
                if (names.Count > 0 || funcs.Count > 0)
                {
                    return new KeyValuePair<List<string>, List<string>>(names, funcs);
                }
            }
            return null;
        }

        /// <summary>
        /// Load data needed for annot track display
        /// </summary>
        public ICollection<WwwGeneCoords> LoadAnnotTrackData(NumId trackId, bool withNames = true)
        {
            using (var con = OpenConnection())
            {
                return LoadAnnotTrackData(con.Db, trackId, withNames);
            }
        }

        /// <summary>
        /// Load data needed for annot track display
        /// </summary>
        public ICollection<WwwGeneCoords> LoadAnnotTrackData(QualaraDb db, NumId trackId, bool withNames = true)
        {
            // `{0}` receives extra select columns and `{1}` an optional join. Rows come ordered by
            // strand, annot id and fragment midpoint, so every fragment of one annotation arrives
            // consecutively.
            bool jsonExists = AnnotDb.JsonColumnExist(db);
            string query = @"
select
    ga.annot_id
    , gaf.start_pos st
    , gaf.end_pos en
    , ga.strand
    , ga.group_id
    , gam.cdna_flg
    , ga.cds_start as cdsStart
    , ga.cds_end as cdsEnd
    , ga.annot_start as startpos
    , ga.annot_end as endpos
    {0}
from
    gdna_annot ga
    join gdna_annot_frag gaf on ga.annot_id = gaf.annot_id
    join gdna_annot_method gam on gam.method = ga.method
    {1}
where
    ga.track_id = :trackId
order by
    ga.strand
    , ga.annot_id
    , gaf.start_pos + gaf.end_pos";

            // Parameters alternate name and value, as `SelectB` receives them. `qualName` is
            // appended only when the name join is added.
            var par = new List<object>();
            par.Add("trackId");
            par.Add(trackId);

            // The default columns keep `primary_name` present, so the reader below works whether
            // or not names are requested.
            string cols = ", null as primary_name, null as primary_function";
            string joins = "";
            
            if (withNames)
            {
                // name
                var qual = GetNameFunctionQualNameForTrack(db, trackId);
                // Only name qualifiers are used here. The first non-empty one chooses which
                // qualifier value becomes the gene name.
                var qualNames = qual?.Key;
                if (qualNames != null && qualNames.Count > 0)
                {
                    string qualName = qualNames.FirstOrDefault(n => !string.IsNullOrEmpty(n));
                    if (qualName != null)
                    {
                        cols = ", gaqN.value as primary_name";
                        // A left join keeps annotations that lack that qualifier, and they get a
                        // null `primary_name`.
                        joins = "left join genbank_annot_qualifier gaqN on ga.annot_id = gaqN.annot_id and gaqN.qualifier = :qualName";
                        par.Add("qualName");
                        par.Add(qualName);
                    }
                }
            }
            if (jsonExists)
            {
                // Appended after the name columns, so the JSON column is present in either case.
                cols += ", ga.JSON";
            }

            // Fills both placeholders. Without names, `{1}` becomes empty and no join is added.
            query = string.Format(query, cols, joins);
            var list = new List<WwwGeneCoords>();
            using (var rs = db.SelectB(query, par.ToArray()))
            {
                // `INVALID_ID` acts as a sentinel, so the first row always starts a new gene.
                var geneCoords = new WwwGeneCoords() { GeneNo = NumId.INVALID_ID };
                List<Interval> exons = null;
                while (rs.NextRow())
                {
                    var annotId = rs.GetNumId("annot_id");

                    // A change of annot id closes the previous gene by assigning its collected
                    // fragments as exons.
                    if (geneCoords.GeneNo != annotId)
                    {
                        // new gene
                        if (exons != null)
                        {
                            geneCoords.AssignExons(exons);
                        }
                        var isCdna = rs.GetBoolean("cdna_flg");
                        var cdsStart = rs.GetInt32Nullable("cdsStart");
                        var cdsEnd = rs.GetInt32Nullable("cdsEnd");
                        if (cdsStart == null && !isCdna)
                        {
                            cdsStart = rs.GetInt32("startpos");
                        }
                        if (cdsEnd == null && !isCdna)
                        {
                            cdsEnd = rs.GetInt32("endpos");
                        }
                        // Start and end are normalized, so a CDS stored as 1800 to 900 becomes
                        // Interval(900, 1800). If either end is still null, as for cDNA methods
                        // without stored CDS, the span stays null.
                        var cds = (cdsStart != null && cdsEnd != null) ? new Interval(Math.Min(cdsStart.Value,cdsEnd.Value), Math.Max(cdsStart.Value, cdsEnd.Value)) : null;
                        geneCoords = new WwwGeneCoords() {GeneNo = annotId, CdsSpan = cds, GroupId = rs.GetNumIdNullable("group_id"), GeneName = rs.GetString("primary_name")};
                        list.Add(geneCoords);
                        exons = new List<Interval>();

                        // JSON data is read once per gene. Its name is used only when the
                        // qualifier gave none, while its color is always applied.
                        if (jsonExists)
                        {
                            var miscData = AnnotDb.AnnotMiscData.FromJsonString(rs.GetString("JSON"));
                            if (miscData != null)
                            {
                                geneCoords.ColorArgb = (uint)miscData.Color;
                                if (string.IsNullOrEmpty(geneCoords.GeneName))
                                {
                                    geneCoords.GeneName = miscData.Name;
                                }
                            }
                        }
                    }

                    // Every row adds one fragment to the current gene, including the first row of
                    // that gene.
                    exons.Add(new Interval(rs.GetInt32("st"), rs.GetInt32("en")));
                }

                // The last gene has no following id change, so its exons are assigned here.
                // `exons` stays null when the query returned no rows.
                if (exons != null)
                {
                    geneCoords.AssignExons(exons);
                }
            }

            // Genes are returned ordered by the left end of their `Span`, not by the query's
            // strand/id order.
            list.Sort((x, y)=>x.Span.Left - y.Span.Left);
            return list;
        }

        /// <summary>
        /// Lists the distinct, non-blank methods of `ANNOT_TRACK` tracks in one active map set.
        /// </summary>
        public ICollection<string> GetAllMethods(NumId mapSetId)
        {
            string query = @"
   select
      distinct t.method
   from
      track t
      join mk_map mm on t.map_id= mm.map_id
      join map_set ms on mm.map_set_id=ms.map_set_id
   where
      mm.map_set_id=:mapSetId
      and t.track_type = 'ANNOT_TRACK'
      and ms.is_active = 1
";
            var list = new List<string>();
            using (var con = OpenConnection())
            using (var rs = con.Db.SelectB(query, "mapSetId", mapSetId))
            {
                while (rs.NextResult())
                {
                    var method = rs.GetString("method");
                    if (!string.IsNullOrWhiteSpace(method))
                    {
                        list.Add(method);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Returns true when the method's `cdna_flg` is not 1, and false when it is 1 or the method
        /// has no row.
        /// </summary>
        public bool IsMethodCDS(string method)
        {
            string query = @"
   select
      gm.cdna_flg
   from
      gdna_annot_method gm
   where
      gm.method=:method
";
            using (var con = OpenConnection())
            using (var rs = con.Db.SelectB(query, "method", method))
            {
                if (rs.NextResult())
                {
                    return rs.GetInt32("cdna_flg") != 1;
                }
            }

            return false;
        }

        /// <summary>
        /// Find all annots of method in mapSetId. If withCdsOnly==true only annots with a cds are returned.
        /// </summary>
        public IList<GeneCoords> GetAllAnnots(NumId mapSetId, string method, bool withCdsOnly = false)
        {
            // When `withCdsOnly` is set, annotations missing either CDS end are filtered out in
            // SQL.
            string andCondCds = withCdsOnly ? "and cds_start is not null and cds_end is not null" : "";

            string query = @"
   select
      ga.annot_id
      , ga.genome_dna_id
      , gaf.start_pos
      , gaf.end_pos
      , ga.cds_start
      , ga.cds_end
      , gaf.strand
   from
      gdna_annot ga
      join gdna_annot_frag gaf on ga.annot_id = gaf.annot_id
      join mk_map mm on ga.genome_dna_id = mm.genome_dna_id
      join map_set ms on mm.map_set_id = ms.map_set_id
   where
      ga.method=:method
      and mm.map_set_id=:mapSetId
      and ms.is_active = 1  " + andCondCds + @"
   order by
      ga.annot_id
";
            var list = new List<GeneCoords>();
            using (var con = OpenConnection())
            using (var rs = con.Db.SelectB(query, "method", method, "mapSetId", mapSetId))
            {
                // Rows arrive ordered by annot id, so one pass groups fragments per gene.
                // `INVALID_ID` makes the first row start a gene.
                NumId prevAnnotId = NumId.INVALID_ID;
                GeneCoords geneCoords = null;
                
                while (rs.Read())
                {
                    NumId annotId = rs.GetNumId("annot_id");
                    NumId gDnaId = rs.GetNumId("genome_dna_id");
                    // Stored positions are turned into 0-based ones, so `start_pos` 101 becomes
                    // 100.
                    int st = rs.GetInt32("start_pos") - 1;
                    int en = rs.GetInt32("end_pos") - 1;
                    string strand = rs.GetString("strand");
                    
                    int? cdsStart = rs.GetInt32Nullable("cds_start");
                    int? cdsEnd = rs.GetInt32Nullable("cds_end");

                    if (prevAnnotId != annotId)
                    {
                        // new gene
                        if (geneCoords != null)
                        {
                            geneCoords.ReorderExons();
                            list.Add(geneCoords);
                        }
                        geneCoords = new GeneCoords(annotId, gDnaId, method);
                        if (cdsStart != null && cdsEnd != null)
                        {
                            // The CDS is shifted the same way, so it lines up with the exons. It
                            // is set only when both ends are present.
                            geneCoords.CdsSpan = new Interval(cdsStart.Value - 1, cdsEnd.Value - 1);
                        }
                        prevAnnotId = annotId;
                    }

                    var exon = new Exon(st, en);
                    // A one-base exon gets its orientation from the fragment strand. "+" gives
                    // `DIR`, and any other value gives `OPP`.
                    if (st == en)
                    {
                        exon.Ori = strand == "+" ? ORI.DIR : ORI.OPP;
                    }
                    geneCoords?.AddExonOnly(exon);
                }

                // Flushes the final gene. With no rows, the list stays empty.
                if (geneCoords != null)
                {
                    geneCoords.ReorderExons();
                    list.Add(geneCoords);
                }
                
                return list;
            }
        }

        /// <summary>
        /// Same grouping and 0-based conversion as `GetAllAnnots`, but selected by annot id instead
        /// of by method and map set. No method is known here, so genes get an empty method.
        /// </summary>
        public IList<GeneCoords> GetGeneCoords(IList<NumId> annotIds)
        {
            string query = @"
   select
      ga.annot_id
      , ga.genome_dna_id
      , gaf.start_pos
      , gaf.end_pos
      , ga.cds_start
      , ga.cds_end
      , gaf.strand
   from
      gdna_annot ga
      join gdna_annot_frag gaf on ga.annot_id = gaf.annot_id
   where
      ga.annot_id in (:annotlist<list(numid)>)
   order by
      ga.annot_id
";
            var list = new List<GeneCoords>();
            using (var con = OpenConnection())
            using (var rs = con.Db.SelectB(query, "annotlist", annotIds))
            {
                NumId prevAnnotId = NumId.INVALID_ID;
                GeneCoords geneCoords = null;

                while (rs.Read())
                {
                    NumId annotId = rs.GetNumId("annot_id");
                    NumId gDnaId = rs.GetNumId("genome_dna_id");
                    int st = rs.GetInt32("start_pos") - 1;
                    int en = rs.GetInt32("end_pos") - 1;
                    string strand = rs.GetString("strand");

                    int? cdsStart = rs.GetInt32Nullable("cds_start");
                    int? cdsEnd = rs.GetInt32Nullable("cds_end");

                    if (prevAnnotId != annotId)
                    {
                        // new gene
                        if (geneCoords != null)
                        {
                            geneCoords.ReorderExons();
                            list.Add(geneCoords);
                        }
                        geneCoords = new GeneCoords(annotId, gDnaId, "");
                        if (cdsStart != null && cdsEnd != null)
                        {
                            geneCoords.CdsSpan = new Interval(cdsStart.Value - 1, cdsEnd.Value - 1);
                        }
                        prevAnnotId = annotId;
                    }

                    var exon = new Exon(st, en);
                    if (st == en)
                    {
                        exon.Ori = strand == "+" ? ORI.DIR : ORI.OPP;
                    }
                    geneCoords?.AddExonOnly(exon);
                }

                if (geneCoords != null)
                {
                    geneCoords.ReorderExons();
                    list.Add(geneCoords);
                }

                return list;
            }
        }

        /// <summary>
        /// Returns the `run_id` of the genome DNA behind the map set's maps. Null is returned when
        /// there is no row or the value is null. With several distinct run ids, only the first
        /// returned is used.
        /// </summary>
        public NumId? GetGenomeDnaRunId(NumId mapSetId)
        {
            string query = @"
   select
      distinct
      gdv.run_id
   from
      map_set ms
      join mk_map mm on mm.map_set_id = ms.map_set_id
      join genome_dna_vw gdv on gdv.genome_dna_id=mm.genome_dna_id
   where
      ms.map_set_id=:mapSetId
";
            using (var con = OpenConnection())
            using (var rs = con.Db.SelectB(query, "mapSetId", mapSetId))
            {
                if (rs.NextResult())
                {
                    return rs.GetNumIdNullable("run_id");
                }
            }

            return null;
        }

        /// <summary>
        /// Load annot names
        /// </summary>
        public ICollection<KeyValuePair<NumId, string>> LoadAnnotNames(NumId trackId)
        {
            // Opens a connection for the duration of the name lookup.
            using (var con = OpenConnection())
            {
                return LoadAnnotNames(con.Db, trackId);
            }
        }

        /// <summary>
        /// Load annot names
        /// </summary>
        public ICollection<KeyValuePair<NumId, string>> LoadAnnotNames(QualaraDb db, NumId trackId)
        {
            // The inner join means only annotations that carry the chosen qualifier appear in the
            // result.
            string query = @"
select
    ga.annot_id
    , gaqN.value as primary_name
from
    gdna_annot ga
    join genbank_annot_qualifier gaqN on ga.annot_id = gaqN.annot_id and gaqN.qualifier = :qualName
where
    ga.track_id = :trackId
";

            var list = new List<KeyValuePair<NumId, string>>();
            var par = new List<object>();
            par.Add("trackId");
            par.Add(trackId);

            // name
            var qual = GetNameFunctionQualNameForTrack(db, trackId);
            var qualNames = qual?.Key;
            // Without a configured name qualifier, an empty list is returned and no query runs.
            if (qualNames == null || qualNames.Count == 0)
            {
                return list;
            }
            string qualName = qualNames.FirstOrDefault(n => !string.IsNullOrEmpty(n));
            if (qualName == null)
            {
                return list;
            }

            par.Add("qualName");
            par.Add(qualName);

            // Each row yields one id/name pair. An annotation with several values of that
            // qualifier appears once per value.
            using (var rs = db.SelectB(query, par.ToArray()))
            {
                while (rs.NextRow())
                {
                    var annotId = rs.GetNumId("annot_id");
                    var primaryName = rs.GetString("primary_name");
                    list.Add(new KeyValuePair<NumId, string>(annotId, primaryName));
                }
            }
            return list;
        }

        /// <summary>
        /// Load group names
        /// </summary>
        public ICollection<KeyValuePair<NumId, string>> LoadAnnotNamesForGroups(NumId trackId)
        {
            using (var con = OpenConnection())
            {
                return LoadAnnotNamesForGroups(con.Db, trackId);
            }
        }

        /// <summary>
        /// Load group names
        /// </summary>
        public static ICollection<KeyValuePair<NumId, string>> LoadAnnotNamesForGroups(QualaraDb db, NumId trackId)
        {
            // Group names come from `gdna_annot_group`, which is read only when the table exists.
            string query = @"
select
   gag.group_id,
   gag.primary_name
from
   gdna_annot_group gag
where
   track_id = :trackId
";

            var list = new List<KeyValuePair<NumId, string>>();

            // When the table is missing, an empty list is returned instead of running the query.
            if (!QualaraDbHelper.TablesExist(db, new[] { "gdna_annot_group" }))
            {
                return list;
            }

            var par = new List<object>();
            par.Add("trackId");
            par.Add(trackId);

            using (var rs = db.SelectB(query, par.ToArray()))
            {
                while (rs.NextRow())
                {
                    // The key here is a group id, not an annot id, although the pair type matches
                    // `LoadAnnotNames`.
                    var annotId = rs.GetNumId("group_id");
                    var primaryName = rs.GetString("primary_name");
                    list.Add(new KeyValuePair<NumId, string>(annotId, primaryName));
                }
            }
            return list;
        }

    }
}
