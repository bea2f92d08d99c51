/*
 * Reads synteny, target-organism, qualifier, ortholog and gene-coordinate data from the database
 * and returns it as in-memory lists, dictionaries and sets. Each public method opens its own
 * connection with OpenConnection(true), runs parameterized SQL and copies every row out before the
 * connection is disposed. Large id collections are split with SplitInClause and queried one chunk
 * at a time. LoadPartialGeneCoords runs its exon query on a background task, with a second
 * connection, while genes load on the calling thread. Small immutable types at the end hold
 * ortholog preview rows and synteny ribbons.
 */
using System.Collections.Generic;
using System.Linq;
using NorveRel.Tree;
using EvvoLia.Annotation;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.Exceptions;
using static NorveRel.CommonModels.Maps;
using JetBrains.Annotations;

namespace NorveRel.Synteny
{
    /// <summary>
    /// Each method opens and disposes its own connection, so no connection state is shared between
    /// calls.
    /// </summary>
    [UsedImplicitly]
    public class QualaraDbSyntenyDao : CrsDbDao, ISyntenyDao
    {
        #region Fields

        /// <summary>
        /// The RIGHT OUTER JOIN keeps every mk_map row even when it has no map set or organism, and
        /// nvl turns a missing chromosome into -1. The trailing space lets more SQL be appended
        /// directly.
        /// </summary>
        private const string SYNTENY_QUERY_BASE =
            @"select mvs.match, 
            mk_map.map_name,
            mk_map.map_id,
            mk_map.original_id,
            map_set.distance_unit,
            mk_map.start_pos,
            mk_map.end_pos,
            (mk_map.end_pos - mk_map.start_pos) as map_length,
            mk_map.genome_dna_id,
            mk_map.description   AS map_description,
            mk_map.accession_no  AS map_accession,
            mk_map.order_no      AS map_order_no,
            map_set.map_set_id,
            map_set.display_name AS map_set_name,
            map_set.accession_no AS map_set_accession,
            map_set.description  AS map_set_description,
            map_set.map_type,
            map_set.organism_id,
            map_set.chrom_version,
            organism.name AS organism_name,
            organism.cultivar,
            mk_map.centro_pos,
            genome_dna_vw.version_no AS genome_version,
            ' ' AS chrom_name,
            nvl(genome_dna_vw.chromosome_id,-1) as chromosome_id,
            genome_dna_vw.seq_len
         FROM organism
            INNER JOIN map_set ON organism.id = map_set.organism_id
            RIGHT OUTER JOIN mk_map ON map_set.map_set_id = mk_map.map_set_id
            LEFT OUTER JOIN genome_dna_vw ON mk_map.genome_dna_id = genome_dna_vw.genome_dna_id ";

        /// <summary>
        /// Matches a map when its genome DNA is either end of an mv_synteny row that involves
        /// :genomeDnaId. Only physical map sets of the target organism pass, with the strongest
        /// match counts first.
        /// </summary>
        private static readonly string SYNTENY_QUERY = SYNTENY_QUERY_BASE +
            $" inner join mv_synteny mvs on mk_map.genome_dna_id in (mvs.to_genome_dna_id, mvs.from_genome_dna_id) where :genomeDnaId in (from_genome_dna_id, to_genome_dna_id) and map_set.organism_id = :targetOrganismId and map_set.map_type = '{MapType.Physical}' order by mvs.match desc";

        /// <summary>
        /// Lists organisms that have an active physical map set, leaving out the organism that owns
        /// :mapId. If :mapId matches no map, the subquery yields NULL, the != test is never true
        /// and no organisms come back.
        /// </summary>
        private static readonly string SELECT_ORGANISMS_BASE =
            $"select distinct(organism_id), name from map_set ms inner join organism on id = organism_id where ms.is_active=1 and map_type = '{MapType.Physical}' and organism_id !=  (select organism_id from mk_map inner join map_set using (map_set_id) where map_id = :mapId)order by name";

        #endregion

        #region ISyntenyDao Members

        //Synteny feature can only query genome which has molecular map;
        //Hence, this method won't return any results if the $genomeDnaId is that of a organism without molecular map, e.g. sunflower has no gene map;
        public IList<SyntenyMapItem> GetSynteny(NumId genomeDnaId, NumId targetOrganismId)
        {
            var mapItems = new List<SyntenyMapItem>();
            using (var conn = OpenConnection(true))
            {
                // Parameters are passed as alternating name and value arguments.
                using (var rs = QualaraDbHelper.SelectB(conn.Db, SYNTENY_QUERY, "genomeDnaId", genomeDnaId,
                    "targetOrganismId",
                    targetOrganismId))
                {
                    while (rs.MoveNext())
                    {
                        var mapItem = Tree.MapGridViewControlDb.CreateMapGridViewItem(rs);
                        // Each result row gives both the map item and the match count of its
                        // mv_synteny row.
                        mapItems.Add(new SyntenyMapItem { MapItem = mapItem, MatchCount = rs.GetInt32("match") });
                    }
                }
            }

            return mapItems;
        }

        public IEnumerable<KeyValuePair<NumId, string>> GetTargetOrganisms(NumId mapId)
        {
            var organismsCompared = new Dictionary<NumId, string>();
            using (var conn = OpenConnection(true))
            {
                // If an organism id occurs more than once, the last name read for it is kept.
                using (var rs = QualaraDbHelper.SelectB(conn.Db, SELECT_ORGANISMS_BASE, "mapId", mapId))
                foreach (var row in rs)
                    organismsCompared[row.GetNumId("organism_id")] = row.GetString("name");
            }

            return organismsCompared;
        }

        //The $trackName is descriptive so should not have hard-coded strings like 'CDS' because the synteny report user can choose different descriptive track to view;
        public IList<string> GetDistinctQualifiers(NumId mapSetId, string trackName)
        {
            var qualifiers = new List<string>();
            using (var conn = OpenConnection(true))
            {
                // Collects qualifiers from every map in the map set, but only for tracks whose
                // name equals trackName exactly.
                using (var rs = conn.Db.SelectB(@"select distinct qualifier from genbank_annot_qualifier gaq
join gdna_annot ga on ga.annot_id=gaq.annot_id
join track t on t.track_id=ga.track_id
join mk_map mp on mp.map_id=t.map_id
where mp.map_set_id=:mapSetId
and t.track_name=:trackName", "mapSetId", mapSetId, "trackName", trackName))
                {
                    while (rs.NextResult()) qualifiers.Add(rs.GetString("qualifier"));
                }
            }

            return qualifiers;
        }

        //With the rank_no filter we get rows with the best hits, filtering away the second best hits if any
        private static IList<OrthologRow> DoGetOrthologRows(
            QualaraDb db,
            NumId mapSetId1,
            string trackName1,
            NumId mapSetId2,
            string trackName2,
            int rowCount)
        {
            // The same alternating name and value array serves both query overloads.
            var paramMo = new object[]
            {
                "mapSetId1", mapSetId1,
                "mapSetId2", mapSetId2,
                "trackName1", trackName1,
                "trackName2", trackName2
            };

            // Pairs annotations linked through marker_relation, from trackName1 on map set 1 to
            // trackName2 on map set 2. A null rank counts as 1, so a pair is kept only when it is
            // a best hit in both directions.
            var paramSql = "SELECT /*+ first_rows */\r\n  ga1.annot_id annot_id1, ga1.track_id track_id1, ga1.annot_start start1, ga1.annot_end end1,\r\n  ga2.annot_id annot_id2, ga2.track_id track_id2, ga2.annot_start start2, ga2.annot_end end2\r\nFROM marker_relation mr\r\njoin gdna_annot ga1 on ga1.annot_id =mr.from_annot_id\r\njoin gdna_annot ga2 on ga2.annot_id =mr.to_annot_id \r\njoin mk_map mp1 on mp1.genome_dna_id=ga1.genome_dna_id\r\njoin mk_map mp2 on mp2.genome_dna_id=ga2.genome_dna_id \r\njoin track t1 ON t1.track_id=ga1.track_id\r\njoin track t2 ON t2.track_id=ga2.track_id\r\nWHERE mp1.map_set_id=:mapSetId1\r\nAND mp2.map_set_id=:mapSetId2\r\nAND t1.track_name=:trackName1\r\nAND t2.track_name=:trackName2\r\nand nvl(mr.rank_no, 1) = 1 and nvl(mr.rank_no_rev, 1) = 1\r\norder by ga1.genome_dna_id, ga1.annot_id, ga2.genome_dna_id, ga2.annot_id";

            // A rowCount of zero or below takes the overload that has no row-count argument.
            var rs = rowCount > 0 ? db.SelectWithFetchSizeB(rowCount, 0, paramSql, 1048576, paramMo) : db.SelectWithFetchSizeB(paramSql, 1048576, paramMo);

            // Copying the cursor results to memory; these results are independent of the connection afterwards
            var result = new List<OrthologRow>();
            using (rs)
            {
                // Rows are read in the query's genome and annotation order.
                while (rs.NextResult())
                    result.Add(ReadOrthologRow(rs));
            }

            return result;
        }

        /// <summary>
        /// Columns with suffix 1 become the first sub row and columns with suffix 2 the second.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static OrthologRow ReadOrthologRow(QualaraResultSet rs) =>
            new OrthologRow(
                ReadOrthologSubRow(rs, 1),
                ReadOrthologSubRow(rs, 2));

        /// <summary>
        /// The suffix is appended to each alias. For example, suffix 2 reads annot_id2, track_id2,
        /// start2 and end2.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static OrthologSubRow ReadOrthologSubRow(QualaraResultSet rs, int suffix) =>
            new OrthologSubRow(
                rs.GetNumId("annot_id" + suffix),
                rs.GetNumId("track_id" + suffix),
                rs.GetInt32("start" + suffix),
                rs.GetInt32("end" + suffix)
            );

        /// <summary>
        /// Queries the relation in both directions over one connection, so pairs stored only from
        /// map set 2 to map set 1 are also found.
        /// </summary>
        public IList<OrthologRow> GetOrthologRows(
            NumId mapSetId1, string trackName1, NumId mapSetId2, string trackName2, int rowCount)
        {
            // The counter is shared by both loops. Each loop adds a row before checking it against
            // rowCount.
            var rowCounter = 0;
            var result = new List<OrthologRow>();
            using (var conn = OpenConnection(true))
            {
                foreach (var row in DoGetOrthologRows(conn.Db, mapSetId1, trackName1, mapSetId2, trackName2, rowCount))
                {
                    result.Add(row);
                    if (rowCount > 0)
                    {
                        if (++rowCounter > rowCount) break;
                    }
                }

                foreach (var row in DoGetOrthologRows(conn.Db, mapSetId2, trackName2, mapSetId1, trackName1,
                    rowCount))
                {
                    // The reverse query puts map set 2 in X, so swapping keeps map set 1 in X for
                    // every returned row.
                    result.Add(new OrthologRow(row.Y, row.X));
                    if (rowCount > 0)
                    {
                        if (++rowCounter > rowCount) break;
                    }
                }
            }

            return result;
        }

        public IDictionary<NumId, string> GetQualifierSampleValuesForList(
            ICollection<NumId> annotIds, string qualifierName)
        {
            var results = new Dictionary<NumId, string>();
            using (var conn = OpenConnection(true))
            {
                // Ids are split into chunks small enough for one IN list each.
                var idPages = annotIds.SplitInClause();

                foreach (var idPage in idPages)
                {
                    using (var rs = conn.Db.SelectB(
                        @"select annot_id, value from genbank_annot_qualifier where annot_id in (:annots<list(numid)>) and qualifier=:qualName", "annots", idPage.ToList(), "qualName", qualifierName ))
                    {
                        while (rs.NextResult())
                        {
                            var annotId = rs.GetNumId("annot_id");
                            var value = rs.GetString("value");
                            // Several values for one annotation are joined with ";" in the order
                            // they are read. For example, "a" then "b" gives "a;b". Annotations
                            // without the qualifier get no entry.
                            if (results.TryGetValue(annotId, out var existing)) value = existing + ";" + value;

                            results[annotId] = value;
                        }
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Builds gene coordinates with CDS span and exons for the given annotations. Throws
        /// QualaraException if any gene has no exon rows.
        /// </summary>
        public ICollection<GeneCoords> LoadPartialGeneCoords(ICollection<NumId> annotIds)
        {
            // Both the exon task and the gene loop below go through the same chunks.
            var annotIdsChopped = annotIds.SplitInClause();

            var genes = new List<GeneCoords>();
            // Exons load on a separate task with their own connection while gene rows load below.
            var exonsTask = System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                var exonsDictionary = new MultiDictionary<NumId, Interval>();
                using (var conn = OpenConnection(true))
                {
                    foreach (var annotIdChopped in annotIdsChopped)
                    {
                        using (var rs = conn.Db.SelectB(
                            "select annot_id, start_pos, end_pos " +
                            "from gdna_annot_frag where annot_id in (:a<list(numid)>)", "a", annotIdChopped.ToList()))
                            while (rs.NextResult())
                                exonsDictionary.Add(
                                    rs.GetNumId("annot_id"),
                                    new Interval(rs.GetInt32("start_pos") - 1, rs.GetInt32("end_pos") - 1));
                    }
                }

                return exonsDictionary;
            });

            using (var conn = OpenConnection(true))
            {
                foreach (var annotIdChopped in annotIdsChopped)
                using (var rs = conn.Db.SelectB(@"
   select annot_id, genome_dna_id, cds_start, cds_end
   from gdna_annot
   where annot_id in (:a<list(numid)>)
   order by annot_id", "a", annotIdChopped.ToList()))
                    while (rs.NextRow())
                    {
                        // Ids that have no gdna_annot row produce no gene.
                        var gene = new GeneCoords(rs.GetNumId("annot_id"), rs.GetNumId("genome_dna_id"), string.Empty);
                        var cdsStart = rs.GetInt32Nullable("cds_start");
                        var cdsEnd = rs.GetInt32Nullable("cds_end");
                        // The CDS span is set only when both ends are present; otherwise CdsSpan
                        // keeps its default.
                        if (cdsStart.HasValue && cdsEnd.HasValue)
                            gene.CdsSpan = new Interval(cdsStart.Value - 1, cdsEnd.Value - 1);
                        genes.Add(gene);
                    }
            }

            // Result blocks until the exon task finishes and rethrows any task failure wrapped in
            // an AggregateException.
            var exons = exonsTask.Result;
            // One gene without exons makes the whole call throw, and no genes are returned.
            foreach (var gene in genes)
                if (exons.TryGetValue(gene.GeneNo, out var geneExons))
                    gene.AssignExons(geneExons);
                else
                    throw new QualaraException("No exons for annot " + gene.GeneNo);

            return genes;
        }

        /// <summary>
        /// Returns the subset of the given ids whose annotation method has cdna_flg = 0. The
        /// HashSet collapses duplicate ids.
        /// </summary>
        public ICollection<NumId> FilterCdsAnnots(ICollection<NumId> annotIds)
        {
            var result = new HashSet<NumId>();

            using (var conn = OpenConnection(true))
            {
                foreach (var annotIdsChunk in annotIds.SplitInClause())
                using (var rs = conn.Db.SelectB(
                    "select annot_id " +
                    "from gdna_annot join gdna_annot_method using(method) " +
                    "where cdna_flg = 0 and annot_id in (:a<list(numid)>)", "a", annotIdsChunk.ToList()))
                    while (rs.NextResult())
                        result.Add(rs.GetNumId(0));
            }

            return result;
        }

        #endregion
    }

    /// <summary>
    /// Holds one annotation of an ortholog preview with its map set, map, coordinates and extra
    /// column values. The dictionary is stored by reference, so later changes to it show through.
    /// </summary>
    public class OrthologPreviewSubRow
    {
        #region Constructors

        public OrthologPreviewSubRow(NumId annotId, string mapSetName, string mapName, int start, int end,
            IDictionary<string, object> columnValues)
        {
            AnnotId = annotId;
            MapSetName = mapSetName;
            MapName = mapName;
            Start = start;
            End = end;
            ColumnValues = columnValues;
        }

        #endregion

        #region Fields

        public readonly NumId AnnotId;
        public readonly string MapSetName;
        public readonly string MapName;
        public readonly int Start, End;
        public readonly IDictionary<string, object> ColumnValues;

        #endregion
    }

    /// <summary>
    /// A default instance of this struct has SubRows set to null.
    /// </summary>
    public struct OrthologPreviewRow
    {
        public readonly IList<OrthologPreviewSubRow> SubRows;
        public OrthologPreviewRow(IList<OrthologPreviewSubRow> subRows)
        {
            SubRows = subRows;
        }
    }

    /// <summary>
    /// Holds one synteny ribbon linking interval X to interval Y, with a color and a count.
    /// </summary>
    public struct RibbonRow
    {
        #region Fields

        public readonly SyntenyMapInterval X;
        public readonly SyntenyMapInterval Y;
        public readonly ColorRGB Color;
        public readonly int Count;

        #endregion

        #region Constructors

        public RibbonRow(SyntenyMapInterval x, SyntenyMapInterval y, ColorRGB color, int count)
        {
            X = x;
            Y = y;
            Color = color;
            Count = count;
        }

        #endregion

        public int ColorArgb => Color.ToArgb(255);

        #region View convenience 

        public string ColorName => Color.Name;
        /// <summary>
        /// Gives "=" when both intervals run the same way and "X" when they run opposite ways.
        /// Equal start and end count as ascending. For example, X 10→50 with Y 80→20 gives "X".
        /// </summary>
        public string OriText =>
            (X.StartPos <= X.EndPos) == (Y.StartPos <= Y.EndPos) ? "=" : "X";

        #endregion
    }
}
