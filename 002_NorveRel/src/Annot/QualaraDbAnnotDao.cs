/*
 * Reads gene annotation data from the relational database: coordinates, qualifiers, orthologs,
 * related markers, expression values, display names, tile labels and alignment details. Most
 * public methods open their own connection through OpenConnection, run one or more SQL queries,
 * and dispose the connection before returning. LoadAnnotProperties works as a flag-driven
 * aggregator. It calls the other loaders in a fixed order, so later steps can reuse the annot
 * details, organism id and gene name found by earlier ones. Several queries check for optional
 * tables or columns, such as gdna_annot_group or gdna_annot.track_id, and build different SQL to
 * match. Positions are held 0-based in memory and sent to or read from SQL 1-based, so ranges are
 * shifted by one on the way in and out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using log4net;
using Qualara.Db;
using Qualara.Common;
using EvvoLia.Annotation;
using Qualara.Collections.Generic;
using EvvoLia.Sequence;
using Qualara.IO;
using Qualara.Blast;

using NorveRel.CommonModels;
using NorveRel.Common;
using NorveRel.Expression;
using NorveRel.Plate;
using NorveRel.Qualifier;
using NorveRel.Sequence;
using NorveRel.Search;
using JetBrains.Annotations;

namespace NorveRel.Annot
{
   /// <summary>
   /// Data access object for annotation data.
   /// </summary>
   [UsedImplicitly]
   public class QualaraDbAnnotDao : CrsDbDao, IAnnotDaoInternal
   {
      #region Constants
      /// <summary>
      /// Qualifier config value whose rows are left out of the gene-name part of labels, both in
      /// GetGeneLabel and in LoadAnnotLabelsInTile.
      /// </summary>
      public const string PARENT = "Parent";
      /// <summary>
      /// Both gene-name queries extend the organism-config gene-name view by appending " and ...",
      /// so that view text must end inside a where clause. The single form filters on one annot id;
      /// the list form takes a list-bound parameter and is read per annot_id by FormatAnnotNames.
      /// </summary>
      private static readonly string GENE_NAME_QUERY = OrganismConfigDb.GENE_NAME_VIEW + " and ga.annot_id = :annotId";
      private static readonly string GENE_NAMES_QUERY = OrganismConfigDb.GENE_NAME_VIEW + " and ga.annot_id in (:annotIds<list(numid)>)";

      /// <summary>
      /// Uses the ga alias, which BuildLabelSql gives to gdna_annot inside its inner query.
      /// </summary>
      private const string ANNOT_CLAUSE = "ga.annot_id = :annotId";
      private static readonly string LABEL_NEW_SELECT_ANNOT = BuildLabelSql(ANNOT_CLAUSE, true);
      private static readonly string LABEL_OLD_SELECT_ANNOT = BuildLabelSql(ANNOT_CLAUSE, false);

      private const string TILE_ORDER_BY = " order by annot_id";

      /// <summary>
      /// Overlap test for one chromosome and annotation method, taking 1-based window bounds. With
      /// leftNuc 101 and rightNuc 200, an annot spanning 150–400 matches on its start, 50–120
      /// matches on its end, and 50–400 matches because 101 falls between its bounds.
      /// </summary>
      private const string METHOD_TILE_CLAUSE = "ga.genome_dna_id = :genomeDnaId and method = :annotMethod and "
                                                + "( annot_start between :leftNuc and :rightNuc "
                                                + "or annot_end between :leftNuc and :rightNuc "
                                                + "or :leftNuc between annot_start and annot_end) ";

      /// <summary>
      /// The ordering by annot_id is required by LoadAnnotLabelsInTile. That method groups rows by
      /// watching for a change of annot id, so the rows of one annot must be contiguous.
      /// </summary>
      private static readonly string LABEL_NEW_SELECT_TILE = BuildLabelSql(METHOD_TILE_CLAUSE, true) + TILE_ORDER_BY;
      private static readonly string LABEL_OLD_SELECT_TILE = BuildLabelSql(METHOD_TILE_CLAUSE, false) + TILE_ORDER_BY;

      /// <summary>
      /// Same window test as the method clause, but it selects annotations by the track_id column
      /// instead of by chromosome and method.
      /// </summary>
      private const string TRACK_TILE_CLAUSE = "track_id = :trackId and "
                                               + "( annot_start between :leftNuc and :rightNuc "
                                               + "or annot_end between :leftNuc and :rightNuc "
                                               + "or :leftNuc between annot_start and annot_end) ";

      private static readonly string TRACK_LABEL_NEW_SELECT_TILE = BuildLabelSql(TRACK_TILE_CLAUSE, true) + TILE_ORDER_BY;
      private static readonly string TRACK_LABEL_OLD_SELECT_TILE = BuildLabelSql(TRACK_TILE_CLAUSE, false) + TILE_ORDER_BY;

      #endregion

      #region Annot data

      /// <summary>
      /// Public method to get the annotation properties.
      /// </summary>
      public AnnotProperties LoadAnnotProperties(LoadAnnotOptions requiredProperties, LoadAnnotOptions optionalProperties, NumId annotId,
                                                 NumId? mapId = null, NumId? mapSetId = null, bool addGeneName = false,
                                                 NumId? organismId = null, int? genomeVersion = null, int extra5 = 0, int extra3 = 0)
      {
         // Each flag bit is tested on its own, and any part not requested stays null. The blocks
         // run in this order because the expression step reuses organismId and AnnotDetails, the
         // unspliced step reuses GeneName, and the track-name step reuses gDnaId from earlier
         // steps.
         var properties = new AnnotProperties();

         // Get the annot details if its required or optional props
         if ((requiredProperties & LoadAnnotOptions.AnnotDetails) != 0)
         {
            properties.AnnotDetails = GetAnnotDetailsIfNeeded(properties.AnnotDetails, annotId);
            // When details are loaded, their organism id replaces any organismId passed in by the
            // caller.
            organismId = properties.AnnotDetails.OrganismId;
         }

         // Get the qualifier details
         if ((requiredProperties & LoadAnnotOptions.QualifierDetails) != 0)
         {
            properties.AnnotQualifiers = GetQualifierDetails(annotId);
         }

         // Get the related markers
         if ((requiredProperties & LoadAnnotOptions.RelatedMarkers) != 0)
         {
            properties.RelatedMarkers = GetRelatedMarkers(annotId);
         }

         // Get the expression data
         if ((requiredProperties & LoadAnnotOptions.ExpressionData) != 0)
         {
            // Expression rows are keyed by organism. When no organism id is known yet, the details
            // are fetched only to read it and are not stored in properties.
            if (!organismId.HasValue)
            {
               var details = GetAnnotDetailsIfNeeded(properties.AnnotDetails, annotId);
               organismId = details.OrganismId;
            }

            properties.ExpressionData = new ExpressionData
                                        {
                                           LinkedDictionary = GetExpressionData(annotId, organismId.Value)
                                        };
         }

         // Get the gene name
         if ((requiredProperties & LoadAnnotOptions.GeneName) != 0)
         {
            // This runs before the unspliced-sequence step, so the Dna object built there gets
            // this name. Without the GeneName flag that name is null.
            properties.GeneName = FormatAnnotName(annotId);
         }

         if ((requiredProperties & LoadAnnotOptions.OcdnaInfo) != 0)
         {
            properties.OcdnaInfo = GetOcdnaInfo(annotId);
         }

         // Taken from the loaded details when present. Otherwise it stays invalid until the
         // OverlappingGenes step fills it.
         NumId gDnaId = properties.AnnotDetails?.gDnaId ?? NumId.INVALID_ID;
         // The three flags share one connection and one loaded annotation record. The
         // AnnotTrackNames step sits inside this block, so it runs only when one of these three
         // flags is also set.
         if ((requiredProperties & (LoadAnnotOptions.Exons | LoadAnnotOptions.UnsplicedSequence | LoadAnnotOptions.OverlappingGenes)) != 0)
         {
            using (var conn = OpenConnection())
            {
               // A span whose start is less than or equal to its end counts as the plus strand. A
               // reversed span counts as minus.
               var gc = AnnotDb.LoadSingleAnnot(conn.Db, annotId);
               // Is plus strand?
               var isPlus = gc.Span.Start <= gc.Span.End;
               var loadedExons = gc.Exons.Select(ex => new Interval(ex.Start, ex.End)).ToList();
               // The exon span is the reference frame for the relative CDS positions computed
               // below.
               var span = ExonUtils.GenerateSpan(loadedExons);

               if ((requiredProperties & LoadAnnotOptions.Exons) != 0)
               {
                  properties.Exons = loadedExons;
                  properties.RawCdsSpan = gc.CdsSpan;
                  properties.RawMethod = gc.Method;
                  properties.RawGenomeDnaId = gc.GenomeDnaId;
               }

               if ((requiredProperties & LoadAnnotOptions.OverlappingGenes) != 0)
               {
                  // Overlaps are searched around the detail start and end positions. extra5 and
                  // extra3 are passed through unchanged.
                  var details = GetAnnotDetailsIfNeeded(properties.AnnotDetails, annotId);
                  if (!gDnaId.IsValid)
                     gDnaId = details.gDnaId;
                  var annotSpan = new Interval(details.StartPos, details.EndPos);
                  var overlaps = AnnotDb.LoadAnnotOverlaps(conn.Db, annotSpan, annotId, details.gDnaId, extra5, extra3);
                  properties.OverlappingGenes = overlaps;
               }

               if ((requiredProperties & LoadAnnotOptions.AnnotTrackNames) != 0)
               {
                  // Uses gDnaId, which is still INVALID_ID if details were never loaded and
                  // OverlappingGenes was not requested.
                  properties.AnnotTrackNames = AnnotDb.LoadAnnotTrackNames(conn.Db, annotId, gDnaId);
               }

               if ((requiredProperties & LoadAnnotOptions.UnsplicedSequence) != 0)
               {
                  string unsplicedSequenceAsDna = null;
                  if ((requiredProperties & LoadAnnotOptions.UnsplicedSequenceDna) != 0)
                  {
                     // extra5 and extra3 are passed by ref, so the read may change them. The
                     // updated extra5 is then used as the exon offset for capitalizing, and both
                     // updated values are stored in Extra5 and Extra3 below.
                     unsplicedSequenceAsDna = gc.ReadGdnaFragWithUtrs(conn.Db, ref extra5, ref extra3);
                     unsplicedSequenceAsDna = gc.CapitalizeExons(unsplicedSequenceAsDna, extra5);
                  }

                  // The CDS span stays null unless both CDS bounds are valid.
                  Interval unsplicedCdsSpan = null;
                  // Both CDS bounds must be valid before they reach the arithmetic below.
                  if (gc.IsCdsStartValid && gc.IsCdsEndValid)
                  {
                     // On the plus strand, offsets count from the left end of the exon span. On
                     // the minus strand they count back from the right end, mirroring the
                     // interval. For a span 100–200 with CDS 110–150, plus gives 10–50 and minus
                     // gives 50–90.
                     if (isPlus)
                     {
                        unsplicedCdsSpan = new Interval(gc.CdsSpan.Left - span.Left, gc.CdsSpan.Right - span.Left);
                     }
                     else
                     {
                        unsplicedCdsSpan = new Interval(span.Right - gc.CdsSpan.Right, span.Right - gc.CdsSpan.Left);
                     }
                  }

                  // UnsplicedDna is set only when the UnsplicedSequenceDna flag was also
                  // requested. Otherwise only the CDS span and the flank sizes are returned.
                  properties.UnsplicedSequence = new UnsplicedSeqDetails
                                                 {
                                                    UnsplicedDna = unsplicedSequenceAsDna == null
                                                                      ? null
                                                                      : new EvvoLia.Sequence.Dna(properties.GeneName, unsplicedSequenceAsDna),
                                                    UnsplicedCds = unsplicedCdsSpan,
                                                    Extra3 = extra3,
                                                    Extra5 = extra5
                                                 };
               }
            }
         }

         return properties;
      }

      public ICollection<NumId> GetTrackAnnotIds(NumId trackId)
      {
         var annotIds = new List<NumId>();
         // An invalid track returns an empty list without touching the database.
         if (!trackId.IsValid)
            return annotIds;

         using (var conn = OpenConnection())
         {
            string sql = "select annot_id from gdna_annot ga ";
            // If gdna_annot can be filtered by track_id, that column is used directly. Otherwise
            // the track is resolved through the map of the chromosome and a matching annotation
            // method.
            sql += AnnotDb.CanLoadByTrackId(conn.Db)
                      ? "where track_id = :trackId "
                      : @"join mk_map mp on mp.genome_dna_id=ga.genome_dna_id
join track t on t.map_id = mp.map_id and t.method = ga.method
where t.track_id = :trackId ";
            using (var rs = QualaraDbHelper.SelectB(conn.Db, sql, "trackId", trackId))
            {
               while (rs.NextRow())
                  annotIds.Add(rs.GetNumId(0));
            }
         }

         return annotIds;
      }

      public IList<AnnotProperties> LoadAnnotBasicInfoList(NumId groupId)
      {
         var annotInfos = new List<AnnotProperties>();
         using (var conn = OpenConnection())
         {
            var annots = AnnotDb.LoadAnnotsByGroupId(conn.Db, groupId);
            foreach (var annot in annots)
            {
               var loadedExons = annot.Exons.Select(ex => new Interval(ex.Start, ex.End)).ToList();
               var annotInfo = new AnnotProperties
                               {
                                 AnnotDetails = new AnnotDetails(),
                                 Exons = loadedExons
                               };
               annotInfo.AnnotDetails.AnnotId = annot.GeneNo;
               annotInfo.AnnotDetails.CdsStart = annot.CdsSpan?.Start;
               annotInfo.AnnotDetails.CdsEnd = annot.CdsSpan?.End;
               annotInfos.Add(annotInfo);
            }
         }

         return annotInfos;
      }

      public IDictionary<NumId, OrfInfo> GetOrfs(NumId mapId, NumId trackId, Interval nucRange)
      {
         var orfs = new Dictionary<NumId, OrfInfo>();
         // Returns an empty dictionary for an invalid track. The mapId argument plays no part in
         // the query.
         if (!trackId.IsValid)
            return orfs;

         using (var conn = OpenConnection())
         {
            string sql = "select annot_id, cds_start, cds_end " +
                         " from gdna_annot ga";
            sql += AnnotDb.CanLoadByTrackId(conn.Db) ? " where track_id = :trackId " :
               @" join mk_map mp on mp.genome_dna_id=ga.genome_dna_id
              join track t using (map_id) where t.track_id = :trackId
                and ga.method = t.method ";
            // Only annotations with both CDS bounds present are returned.
            sql += " and cds_start is not null and cds_end is not null ";
            // This overlap test is written with OR on both sides so it holds whichever way start
            // and end are ordered. For l=101 and r=200, a reversed annot 250–150 passes because
            // its end is ≤ 200 and its start is ≥ 101.
            sql += " and (annot_start <= :r or annot_end <= :r) " +
                   "  and (annot_start >= :l or annot_end >= :l) ";

            // Window bounds are shifted to 1-based here: a 0-based range of 99–199 queries l=100
            // and r=200.
            using (QualaraResultSet rs = QualaraDbHelper.SelectB(conn.Db, sql, "trackId", trackId, "l", nucRange.Left + 1, "r", nucRange.Right + 1))
            {
               while (rs.NextRow())
               {
                  var annotId = rs.GetNumId(0);
                  // CDS bounds are shifted back to 0-based. A later row with the same annot id
                  // replaces the earlier entry.
                  orfs[annotId] = new OrfInfo(annotId, rs.GetInt32(1) - 1, rs.GetInt32(2) - 1);
               }
            }
         }

         return orfs;
      }
      
      public IDictionary<NumId, string> GetLocusNames(NumId trackId, Interval nucRange)
      {
         using (var conn = OpenConnection())
         {
            // The schema is probed on each call. The group primary name, when that table exists,
            // takes precedence over the qualifier value through nvl.
            var groupsExist = QualaraDbHelper.TablesExist(conn.Db, "gdna_annot_group");
            var newForm = QualaraDbHelper.ColumnsExist(conn.Db, "gdna_annot", "track_id");

            string sql = @"
               select aq.annot_id, " + (groupsExist ? "nvl(ag.primary_name, aq.value) as value" : "aq.value") + @"
               from genbank_annot_qualifier aq 
               join gdna_annot a on a.annot_id = aq.annot_id";
            if (groupsExist)
            {
               sql += @"
               left join gdna_annot_group ag on ag.group_id = a.group_id ";
            }
            // In the newer schema, annotations carry track_id. In the older one, the track is
            // reached through the map and the method.
            if (newForm)
            {
               sql += @"
                  where a.track_id = :trackId";
            }
            else
            {
               sql += @"
                  join mk_map m on m.genome_dna_id = a.genome_dna_id
                  join track t on t.map_id = m.map_id
                  where t.track_id = :trackId
                    and a.method = t.method";
            }
            sql += @"
               and (annot_start <= :r or annot_end <= :r)
               and (annot_start >= :l or annot_end >= :l)
               ";
            // Finds the qualifier configured as GeneName for the track's map set. It accepts
            // config rows tied to that map set, or organism-wide rows whose genome version is
            // unset or equals the map set's chrom_version. A map set without chrom_version matches
            // only unversioned organism rows.
            string qualifierDisplaySql = @"
               select oc.config_value
               from organism_config oc, track t, mk_map m, map_set ms 
               where t.track_id = :trackId
               and m.map_id = t.map_id
               and m.map_set_id = ms.map_set_id
               and oc.app_feature = 'ANNOTATION_SEARCH' 
               and oc.config_key = 'GeneName' 
               and (
                  (oc.map_set_id is not null and oc.map_set_id = ms.map_set_id) or
                  (oc.map_set_id is null and oc.organism_id = ms.organism_id and (
                     (ms.chrom_version is null and oc.genome_version is null) or
                     (ms.chrom_version is not null and (oc.genome_version is null or oc.genome_version = ms.chrom_version)))
                  )
               )";
            // Only qualifiers named by that configuration are considered, and rows arrive grouped
            // by annot id.
            sql += " and qualifier in (" + qualifierDisplaySql + ") order by annot_id";
            var result = new Dictionary<NumId, string>();
            using (var rs = conn.Db.SelectB(sql, "trackId", trackId, "l", nucRange.Left + 1, "r", nucRange.Right + 1))
            {
               while (rs.MoveNext())
               {
                  var annotId = rs.GetNumId("annot_id");
                  var s = rs.GetString("value");
                  // Null values are skipped. When an annot has several candidate names, the
                  // shortest one is kept: "ABC1" beats "ABC1-like protein".
                  if (s == null)
                     continue;
                  if (result.TryGetValue(annotId, out var oldValue))
                  {
                     if (s.Length < oldValue.Length)
                        result[annotId] = s;
                  }
                  else
                     result[annotId] = s;
               }
            }

            return result;
         }
      }

      private QualifierFormattingModel GetQualifierDetails(NumId annotId)
      {
         using (var conn = OpenConnection())
         {
            // The display text falls back to the raw qualifier name when the joined display table
            // has no entry for it.
            string sql =
               "select gaq.qualifier as qual_name, gaq.value as qual_value, " +
               "nvl(qd.display_name,gaq.qualifier) as display_text, qd.qual_table " +
               "from genbank_annot_qualifier gaq " +
               QualifierDb.JoinQualifierDisplay(conn.Db, "gaq.qualifier", QualifierTables.GENBANK_ANNOT_QUALIFIER) +
               " where gaq.annot_id = :annotId";
            using (QualaraResultSet rs = QualaraDbHelper.SelectB(conn.Db, sql, "annotId", annotId))
            {
               return new QualifierFormattingModel { Qualifiers = QualifierDb.GetQualifiersList(rs) };
            }
         }
      }

      public IDictionary<NumId, QualifierFormattingModel> GetQualifierDetailsDict(IList<NumId> annotIds)
      {
         var qualifierFormattingModels = new Dictionary<NumId, QualifierFormattingModel>();

         using (var conn = OpenConnection())
         {
            string sql = @"
select gaq.qualifier as qual_name
   , gaq.value as qual_value
   , nvl(qd.display_name,gaq.qualifier) as display_text
   , qd.qual_table
   , gaq.annot_id as annot_id
from genbank_annot_qualifier gaq
   " + QualifierDb.JoinQualifierDisplay(conn.Db, "gaq.qualifier", QualifierTables.GENBANK_ANNOT_QUALIFIER) + @"
where gaq.annot_id in (:annotIds<list(numid)>)";

            using (var rs = QualaraDbHelper.SelectB(conn.Db, sql, "annotIds", annotIds))
            {
               // Rows are grouped by annot id, and the dictionary is then filled in the order of
               // the ids passed in.
               var qualifiersPerAnnotId = QualifierDb.GetQualifiersListPerAnnotId(rs, annotIds);

               foreach (var annotId in annotIds)
               {
                  // Dictionary.Add throws if annotIds holds the same id twice.
                  qualifierFormattingModels.Add(annotId, new QualifierFormattingModel
                                                         {
                                                            Qualifiers = qualifiersPerAnnotId[annotId]
                                                         });
               }
            }
         }

         return qualifierFormattingModels;
      }

      /// <summary>
      /// get all the organism linked qualifier configuration for expansion.
      /// </summary>
      public IList<OrganismConfigRow> LoadOrganismConfig()
      {
         using (var conn = OpenConnection())
         {
            return OrganismConfigDb.LoadAllQualifierLinks(conn.Db);
         }
      }

      #endregion

      #region Annot Details

      /// <summary>
      /// Get the annot details if null was passed in.
      /// </summary>
      private AnnotDetails GetAnnotDetailsIfNeeded(AnnotDetails details, NumId annotId)
      {
         // The fetched details are only returned, so callers must store them themselves if they
         // want to reuse them.
         return details ?? GetAnnotDetails(annotId);
      }

      /// <summary>
      /// Get annotation details.
      /// </summary>
      /// <param name="annotId"> </param>
      /// <param name="mapId"> Annotation map id </param>
      /// <returns>AnnotDetails</returns>
      public AnnotDetails GetAnnotDetails(NumId annotId, NumId? mapId = null)
      {
         using (var conn = OpenConnection())
         {
            return AnnotDb.GetAnnotDetails(conn.Db, annotId);
         }
      }

      #endregion

      #region Qualifiers

      /// <summary>
      /// Get structure with all qualifier names and values for the gene.
      /// </summary>
      public IDictionary<string, string> GetQualifiers(NumId annotId)
      {
         // read from genbank_annot_qualifier
         var result = new Dictionary<string, string>();
         using (var conn = OpenConnection())
         {
            using (var rs = QualaraDbHelper.SelectB(conn.Db, "select qualifier, value from genbank_annot_qualifier where annot_id = :annotId", "annotId", annotId))
            {
               foreach (var r in rs)
               {
                  var qualifier = r.GetString("qualifier");
                  // codon_start is left out of the result. If a qualifier appears more than once,
                  // the last row read overwrites earlier ones.
                  if (qualifier == "codon_start")
                     continue;
                  result[qualifier] = r.GetString("value");
               }
            }
         }
         return result;
      }

      /// <summary>
      /// For specified list of annotIds, find their linked qualifier value. If an annotId cannot be found in the return value, it does not have the selected qualifier.
      /// </summary>
      /// <param name="qualifierName">the qualifier to locate gene identifier. i.e. gene</param>
      /// <param name="annotIds">the ids to search for</param>
      public IDictionary<NumId, string> GetQualifierValuesByAnnotIds(string qualifierName, IEnumerable<NumId> annotIds)
      {
         // Checks run in this order: null ids, then an empty sequence, then a blank qualifier name
         // after trimming.
         if (annotIds == null)
            throw new ArgumentNullException(nameof(annotIds));
         if (!annotIds.Any())
            throw new ArgumentException(@"Array is empty", nameof(annotIds));

         string qName = qualifierName.Trim();
         if (String.IsNullOrEmpty(qName))
            throw new ArgumentException(@"Qualifier name cannot be null or empty");

         var idValueDictionary = new Dictionary<NumId, string>();

         var idsContainers = QueryUtils.SplitInClause(annotIds); // this function will split the array into n array of up to 1000 in length

         foreach (var idGroup in idsContainers)
         {
            object[] values = new Object[] {
                                           "qualifierName", qName, 
                                           "annotIds", idGroup
                                       };

            // A new connection is opened for each batch, and the results of all batches go into
            // one dictionary.
            using (var conn = OpenConnection())
            {
               using (var rs = QualaraDbHelper.SelectB(conn.Db,
                  "select annot_id, value as qualifier_value from genbank_annot_qualifier where qualifier = :qualifierName" +
                  " and annot_id in (:annotIds<list(numid)>)", values))
               {
                  foreach (var r in rs)
                  {
                     var annotId = r.GetNumId("annot_id");
                     // If an annot has several values for the qualifier, the last row read wins.
                     idValueDictionary[annotId] = r.GetString("qualifier_value");
                  }
               }
            }
         }

         return idValueDictionary;
      }

      /// <summary>
      /// Retrieves possible values for a qualifier within the specified range (nuc range) of a track
      /// </summary>
      /// <param name="qualifierName">the qualifier to be retrieved</param>
      /// <param name="trackId">the track id</param>
      /// <param name="nucRange">the range within the track</param>
      public AnnotQualifierValues GetQualifierValuesByTrackId(string qualifierName, NumId trackId, Interval nucRange)
      {
         using (var conn = OpenConnection())
         {
            return new AnnotQualifierValues
                   {
                      QualifierValues = AnnotDb.GetQualifierValuesByTrackId(conn.Db, qualifierName, trackId, nucRange)
                   };
         }
      }
      #endregion

      #region Orthologs

      /// <summary>
      /// Get orthologs/paralogs for the specified gene.
      /// </summary>
      /// <param name="annotId">Gene id</param>
      /// <param name="maxRank">Max ortholog rank</param>
      /// <param name="onlyAnnotIds">When True does not join tables mk_map, pub_analysis, track, mk_track, organism,  mk_organism for performance</param>
      /// <returns>OrthologInfo struct array sorted by score (best to worst)</returns>
      public IList<Ortholog> GetOrthologs(NumId annotId, int maxRank, bool onlyAnnotIds)
      {
         // A query template with four placeholders: {0} is the side of marker_relation matched
         // against annotId, {1} is the side joined to gdna_annot, and {2} and {3} are the forward
         // and reverse rank columns. With nvl, a null rank counts as 1. Both ranks must be ≤
         // maxRank, so maxRank=1 keeps only pairs ranked best in both directions.
         string sql = @"select /*+ first_rows */ ga.annot_id" + (onlyAnnotIds ? "" :  ", ga.method, ms.map_set_id, mm.map_id, o.name, mm.map_name, " +
                                                                        "pvalue, nvl(mr.{2}, 1) rank_no, nvl(mr.{3}, 1) rank_no_rev, mr.analysis, " +
                                                                        "abs(mm.end_pos - mm.start_pos + 1) as map_length, " +
                                                                        "(annot_start - 1) as startPos, " +
                                                                        "(annot_end - 1) as endPos," +
                                                                        "log10_pvalue," +
                                                                        "ms.display_name map_set_name") +
                            " from marker_relation mr " +
                            "inner join gdna_annot ga on ga.annot_id=mr.{1}_annot_id " +
                            "inner join mk_map mm on mm.genome_dna_id = ga.genome_dna_id " +
                            "inner join map_set ms on ms.map_set_id = mm.map_set_id"+
                            (onlyAnnotIds ? "" : " inner join organism o on o.id=ms.organism_id") +
                            " where " +
                            "  mr.{0}_annot_id = :annotId " +
                            "  and ms.is_active = 1 " +
                            "  and ga.is_active = 1" +
                            "  and nvl(ga.is_wrong, 0) = 0" +
                            "  and nvl({2}, 1) <=:rank and nvl({3}, 1) <=:rank" //Order by function removed as query is expected to return <10 rows
            ;
         
         // The second query swaps sides and rank columns. The rank_no alias then always means the
         // rank seen from the queried gene, whichever side it sits on in marker_relation.
         var fromQuery = string.Format(sql, "from", "to", "rank_no", "rank_no_rev");
         var toQuery = string.Format(sql, "to", "from", "rank_no_rev", "rank_no");

         var orthologs = new Dictionary<NumId, Ortholog>();
         // Both directions run in parallel, each on its own connection. Their row lists are
         // flattened into one sequence.
         foreach (var orth in new[] { fromQuery, toQuery }.AsParallel().Select(q =>
         {
            using (var conn = OpenConnection())
            {
               var list = new List<Ortholog>();
               using (var rs = QualaraDbHelper.SelectB(conn.Db, q, "annotId", annotId, "rank", maxRank))
               {
                  while (rs.NextRow())
                     list.Add(CreateOrtholog(rs, onlyAnnotIds));
               }
               return list;
            }
         }).SelectMany(list=>list).ToList())
         {
            // When both directions return the same annot id, the first row seen is kept and the
            // other is dropped.
            if (!orthologs.ContainsKey(orth.AnnotId))
               orthologs[orth.AnnotId] = orth;
         }
         if (orthologs.Count == 0)
            return new List<Ortholog>();

         // update annot groups if exist
         if (!onlyAnnotIds)
         {
            // Gene names are filled in two passes. Group primary names come first, if the group
            // table exists. Then the qualifier configured as GeneName is used for the ids still
            // unnamed, or for all ids when there is no group table.
            ICollection<NumId> ids = orthologs.Keys;
            using (var conn = OpenConnection())
            {
               if (QualaraDbHelper.TablesExist(conn.Db, "GDNA_ANNOT_GROUP"))
               {
                  UpdateGeneNames(conn.Db, orthologs,
                     @"select annot_id, primary_name from gdna_annot_group 
  join gdna_annot using (group_id)
  where annot_id in (:ids<list(numid)>)", ids);
                  ids = orthologs.Values.Where(orth => string.IsNullOrEmpty(orth.GeneName)).Select(orth => orth.AnnotId).ToList();
               }
               // update gene names from qualifiers if exist
               if (ids.Count > 0)
               {
                  UpdateGeneNames(conn.Db, orthologs, @"select annot_id, gaq.value
from genbank_annot_qualifier gaq
join gdna_annot using (annot_id)
join mk_map m on m.genome_dna_id = gdna_annot.genome_dna_id
join map_set ms on ms.map_set_id = m.map_set_id
join organism_config oc
on ((oc.map_set_id is not null and ms.map_set_id = oc.map_set_id) or
(oc.map_set_id is null and oc.organism_id = ms.organism_id and (oc.genome_version is null or oc.genome_version = ms.chrom_version)))
where annot_id in (:ids<list(numid)>)
  and oc.app_feature = 'ANNOTATION_SEARCH' 
  and oc.config_key = 'GeneName'
  and oc.CONFIG_VALUE = gaq.qualifier", ids);
               }
            }
         }

         var result = orthologs.Values.ToList();
         // The final list is sorted with Ortholog.Compare. The dictionary order plays no part in
         // the result.
         result.Sort(Ortholog.Compare);
         return result;
      }

      /// <summary>
      /// Updates the orthologs in place. An empty name is ignored, and a new name replaces the
      /// current one only when the current one is empty or longer. Across both passes, this means
      /// the shortest non-empty name wins.
      /// </summary>
      private void UpdateGeneNames(QualaraDb db, Dictionary<NumId, Ortholog> orths, string query, ICollection<NumId> keys)
      {
         
         // split into chunks of up to 1000
         foreach(var batch in QueryUtils.SplitInClause(keys))
         {
            // The batch is cast to a NumId list so it can bind to the list(numid) parameter.
            using (var rs = db.SelectB(query, "ids", QualaraUtil.CastList<NumId>(batch)))
            {
               while (rs.NextRow())
               {
                  if (orths.TryGetValue(rs.GetNumId(0), out var orth))
                  {
                     var name = rs.GetString(1);
                     if (!String.IsNullOrEmpty(name))
                     {
                        if (string.IsNullOrEmpty(orth.GeneName) ||
                            orth.GeneName.Length > name.Length)
                           orth.GeneName = name;
                     }
                  }
               }
            }
         }
      }

      /// <summary>
      /// With onlyAnnotIds set, the query selects only annot_id, so reading any other column would
      /// fail. Only the id is read in that case.
      /// </summary>
      public static Ortholog CreateOrtholog(QualaraResultSet rs, bool onlyAnnotIds)
      {
         if (onlyAnnotIds)
         {
            return new Ortholog { AnnotId = rs.GetNumId("annot_id") };
         }
         // Calculate P-value
         double? pValue = null;
         if (rs.HasColumn("log10_pvalue"))
         {
            // When the log10 column is present, the p-value is rebuilt as 10 to that power, and
            // the plain pvalue column is used only as a fallback.
            pValue = rs.GetPowerOf10ValueNullable("log10_pvalue");
         }
         return new Ortholog
                {
                AnnotId = rs.GetNumId("annot_id"),
                Method  = rs.GetString("method"),
                   
                   // Map set id
                MapSetId = rs.GetNumId("map_set_id"),
                MapSetName = rs.GetString("map_set_name"),

                   // Map id
                MapId = rs.GetNumId("map_id"),
                Organism = rs.GetString("name"),
                MapName = rs.GetString("map_name"),
                   StartPos = rs.GetInt32("startPos"),
                   EndPos = rs.GetInt32("endPos"),

                   PValue = pValue ?? rs.GetDoubleNullable("pValue"),
                   Rank = rs.GetInt32("rank_no"),
                ReverseRank = rs.GetInt32("rank_no_rev"),
                MapLength = rs.GetInt32("map_length"),
                Analysis = rs.GetString("analysis")
                };
      }

      #endregion

      #region Related markers

      /// <summary>
      /// Get all the related markers for the gene region.
      /// </summary>
      public IList<RelatedMarker> GetRelatedMarkers(NumId annotId)
      {
         var relatedMarkers = new List<RelatedMarker>();

         // Selects markers on the from side of marker_relation that relate to this annot on the to
         // side, in active map sets only. The log10 filter keeps p-values at or below 1e-50. Rows
         // are ordered by organism, then p-value, map set and map.
         const string sql = "select   o.name organism, ms.display_name as mapset, map.map_name as map,   " +
                            "mm.map_start_pos, mm.map_end_pos, ms.distance_unit, m.marker_id,   " +
                            "abs(map.end_pos - map.start_pos + 1) as map_length, mm.score,   " +
                            "nvl(mm.display_name, m.primary_name) as display_name,   t.map_id, ms.map_set_id, mr.pvalue,   " +
                            "mm.mapping_id, t.track_id " +
                            "from marker_relation mr " +
                            "inner join mk_mapping mm on mm.marker_id = from_marker_id " +
                            "inner join marker m on m.marker_id = mm.marker_id " +
                            "inner join track t on t.track_id = mm.track_id " +
                            "inner join mk_map map on map.map_id = t.map_id " +
                            "inner join map_set ms on ms.map_set_id = map.map_set_id " +
                            "inner join organism o on o.id = ms.organism_id " +
                            "where     ms.is_active = 1 " +
                            "and to_annot_id = :annotId " +
                            "and from_marker_id is not null " +
                            "and mr.log10_pvalue <= -50 " + // remove all markers that has w=0.00002. Add this filter in sql to reduce the amount of data to be returned.
                            "order by organism, mr.pvalue, mapset, map";
         using (var conn = OpenConnection())
         {
            using (var rs = QualaraDbHelper.SelectB(conn.Db, sql, "annotId", annotId))
            {
               while (rs.MoveNext())
               {
                  relatedMarkers.Add(CreateRelatedMarker(rs));
               }
            }
         }

         return relatedMarkers;
      }

      public static RelatedMarker CreateRelatedMarker(QualaraResultSet rs)
      {
         // The distance unit decides whether the start and end positions get the 0-based shift.
         var distUnit = rs.GetString("distance_unit");
         // stored 1-based on bp maps, held 0-based as the other mapping readers hold them
         var startPos = (float)rs.GetDoubleNullable("map_start_pos").ToZeroBased(distUnit);
         var endPos = (float?)rs.GetDoubleNullable("map_end_pos").ToZeroBased(distUnit);

         return new RelatedMarker
                {
                Organism = rs.GetString("organism"),
                MapSetName = rs.GetString("mapset"),
                MapName = rs.GetString("map"),

                StartPos = startPos,
                EndPos = endPos,
                   DistanceUnit = distUnit,
                   Position = ModelUtils.GetLocationText(startPos, endPos, distUnit), // add calculated field

                MarkerId = rs.GetNumId("marker_id"),
                DisplayName = rs.GetString("display_name"),

                MapLength = rs.GetInt32("map_length"),
                PValue = rs.GetDouble("pValue"),
                Score = rs.GetDoubleNullable("score"),

                MapSetId = rs.GetNumId("map_set_id"),
                MapId = rs.GetNumId("map_id"),
                   MappingId = rs.GetNumId("mapping_id"),
                   TrackId = rs.GetNumIdNullable("track_id")
                };
      }

      #endregion

      #region Expression data
      
      /// <summary>
      /// Get expression data for the specified gene.
      /// </summary>
      public LinkedDictionary<string, double> GetExpressionData(NumId annotId, NumId organismId)
      {
         // The GeneName qualifier configured for the organism links the annot to expression rows
         // by gene name, compared case-insensitively. Rows arrive ordered by organ and are added
         // in that order; a repeated organ overwrites the earlier value.
         var result = new LinkedDictionary<string, double>();
         using (var conn = OpenConnection())
         {
            string sql =
               "select organ, expr from organism_config oc " +
               "inner join genbank_annot_qualifier gaq on gaq.qualifier = oc.config_value " +
               "inner join txp_prom_organ tpo " +
               "on lower(tpo.gbname) = lower(gaq.value) " +
               "where organism_id = :OrganismId and app_feature = 'ANNOTATION_SEARCH' " +
               "and config_key = 'GeneName' and gaq.annot_id = :annotId " +
               "order by organ";
            using (var rs = QualaraDbHelper.SelectB(conn.Db, sql, "OrganismId", organismId, "annotId", annotId))
            {
               foreach (var r in rs)
               {
                  result[r.GetString("organ")] = r.GetDouble("expr");
               }
            }
         }
         return result;
      }
      #endregion

      #region Exons

      /// <summary>
      /// Gets the sliced sequence.
      /// </summary>
      [Obsolete("QualaraDbAnnotDao should not read sequences. Use SequenceStore instead")]
      public SplicedSeq GetSplicedSeq(NumId annotId, bool addGeneName = false)
      {
         using (var conn = OpenConnection())
         {
            var gene = AnnotDb.GetGene(conn.Db, annotId);
            // CDS bounds are mapped from genome to spliced-transcript coordinates. A bound that
            // falls in an intron rounds to the end of the previous exon. A missing or invalid
            // bound stays null.
            int? cdsStart = gene.GeneCoords.CdsSpan == null || !gene.GeneCoords.CdsSpan.IsStartValid
                               ? null
                               : gene.GeneCoords.MapGenomeCoordinateToTranscript(
                                  gene.GeneCoords.CdsSpan.Start, GeneCoords.TranscriptPositionRoundMode.ROUND_TO_PREV_EXON_END);
            int? cdsEnd = gene.GeneCoords.CdsSpan == null || !gene.GeneCoords.CdsSpan.IsEndValid
                             ? null
                             : gene.GeneCoords.MapGenomeCoordinateToTranscript(
                                gene.GeneCoords.CdsSpan.End, GeneCoords.TranscriptPositionRoundMode.ROUND_TO_PREV_EXON_END);
            var seq = new SplicedSeq
                      {
                         SeqBuf = gene.GetSplicedSeq(conn.Db).SeqBuf,
                         Name = addGeneName ? FormatAnnotName(conn.Db, annotId, false) : null,
                         SplicedCdsStart = cdsStart == -1 ? null : cdsStart,
                         SplicedCdsEnd = cdsEnd == -1 ? null : cdsEnd
                      };

            return seq;
         }
      }
      #endregion

      #region Naming

      /// <summary>
      /// Format annotation name
      /// </summary>
      /// <param name="appendAnnotId">true - append annot id to gene name</param>
      private static string FormatAnnotName(QualaraDb db, NumId annotId, bool appendAnnotId)
      {
         // get any gene name - need between 1 and 3
         List<KeyValuePair<string, string>> geneNamesPerId = new List<KeyValuePair<string, string>>();

         // Collects the qualifier-based name candidates as pairs of qualifier name and value.
         using (var rs1 = db.SelectB(GENE_NAME_QUERY, "annotId", annotId))
         {
            while (rs1.NextRow())
            {
               geneNamesPerId.Add(new KeyValuePair<string, string>(rs1.GetString("qual_name"), rs1.GetString("qual_value")));
            }
         }
         var primaryNames = new List<KeyValuePair<string, string>>();
         // Primary group names are collected only when both group tables exist, and only rows
         // flagged is_primary are kept.
         if (QualaraDbHelper.TablesExist(db, "GDNA_ANNOT_GROUP", "GDNA_ANNOT_GROUP_NAME"))
         {
            using (var rs1 = db.SelectB(@"select name_type, group_name, is_primary from gdna_annot_group 
join gdna_annot_group_name using (group_id)
join gdna_annot using (group_id) where annot_id = :annotId", "annotId", annotId))
            {
               while (rs1.NextRow())
               {
                  if (rs1.GetBoolean("is_primary"))
                     primaryNames.Add(new KeyValuePair<string, string>(rs1.GetString("name_type"), rs1.GetString("group_name")));
               }
            }
         }
         // The preferred name is the longest qualifier value that is not also a primary group name
         // of the same type. If gene=ABC1 is primary and locus_tag=At1g01010 is not, the result is
         // At1g01010. If nothing is left, the longest qualifier value is used, then the longest
         // primary name.
         var nameQualifier = geneNamesPerId.Where(kvp => !primaryNames.Any(kvp2 => kvp2.Key == kvp.Key && kvp2.Value == kvp.Value))
            .ArgMax(kvp => kvp.Value.Length).Value;
         if (nameQualifier == null)
         {
            nameQualifier = geneNamesPerId.ArgMax(kvp => kvp.Value.Length).Value // take curated names
                             ?? primaryNames.ArgMax(kvp => kvp.Value.Length).Value; // take primary names
         }

         if (!appendAnnotId)
            return nameQualifier;
         
         // Only with appendAnnotId is the annot id combined with the chosen name.
         return GeneCoords.FormatGeneName(annotId, nameQualifier);
      }

      /// <summary>
      /// Format annotation name
      /// </summary>
      public string FormatAnnotName(NumId annotId)
      {
         using (var conn = OpenConnection())
         {
            return FormatAnnotName(conn.Db, annotId, false);
         }
      }

      private static IDictionary<NumId, string> FormatAnnotNames(QualaraDb db, IList<NumId> annotIds)
      {
         // A batch form of the same name choice: qualifier candidates and primary names are
         // grouped per annot id from two list-bound queries.
         var geneNamesPerId = new Dictionary<NumId, List<KeyValuePair<string, string>>>();
         using (var rs1 = db.SelectB(GENE_NAMES_QUERY, "annotIds", annotIds))
         {
            while (rs1.NextRow())
            {
               var annotId = rs1.GetNumId("annot_id");
               var kvp = new KeyValuePair<string, string>(rs1.GetString("qual_name"), rs1.GetString("qual_value"));
               if (!geneNamesPerId.ContainsKey(annotId))
                  geneNamesPerId.Add(annotId, new List<KeyValuePair<string, string>>());
               geneNamesPerId[annotId].Add(kvp);
            }
         }
         var primaryNames = new Dictionary<NumId, List<KeyValuePair<string, string>>>();
         if (QualaraDbHelper.TablesExist(db, "GDNA_ANNOT_GROUP", "GDNA_ANNOT_GROUP_NAME"))
         {
            using (var rs1 = db.SelectB(@"
select annot_id
   , name_type
   , group_name
   , is_primary
from gdna_annot_group
   join gdna_annot_group_name using (group_id)
   join gdna_annot using (group_id)
where annot_id in (:annotIds<list(numid)>)", "annotIds", annotIds))
            {
               while (rs1.NextRow())
               {
                  if (rs1.GetBoolean("is_primary"))
                  {
                     var annotId = rs1.GetNumId("annot_id");
                     var kvp = new KeyValuePair<string, string>(rs1.GetString("name_type"), rs1.GetString("group_name"));
                     if (!primaryNames.ContainsKey(annotId))
                        primaryNames.Add(annotId, new List<KeyValuePair<string, string>>());
                     primaryNames[annotId].Add(kvp);
                  }
               }
            }
         }

         // Ids with no rows get empty lists, so the lookups below cannot fail on a missing key.
         foreach (var annotId in annotIds)
         {
            if (!geneNamesPerId.ContainsKey(annotId))
               geneNamesPerId[annotId] = new List<KeyValuePair<string, string>>();
            if (!primaryNames.ContainsKey(annotId))
               primaryNames[annotId] = new List<KeyValuePair<string, string>>();
         }

         var result = new Dictionary<NumId, string>();
         foreach (var annotId in annotIds)
         {
            var gNames = geneNamesPerId[annotId];
            var primaryNamesPerId = primaryNames[annotId];
            var nameQualifier = gNames.Where(kvp => !primaryNamesPerId.Any(kvp2 => kvp2.Key == kvp.Key && kvp2.Value == kvp.Value))
                                      .ArgMax(kvp => kvp.Value.Length).Value;
            if (nameQualifier == null)
            {
               // Unlike the single-id form, this one ends with an empty string, so every requested
               // id gets a non-null entry.
               nameQualifier = gNames.ArgMax(kvp => kvp.Value.Length).Value // take curated names
                               ?? primaryNamesPerId.ArgMax(kvp => kvp.Value.Length).Value // take primary names
                               ?? "";
            }

            var name = nameQualifier;
            // Dictionary.Add throws if annotIds holds the same id twice.
            result.Add(annotId, name);
         }

         return result;
      }
      
      public IDictionary<NumId, string> FormatAnnotNames(IList<NumId> annotIds)
      {
         using (var conn = OpenConnection())
         {
            return FormatAnnotNames(conn.Db, annotIds);
         }
      }
      #endregion

      #region Splice

      /// <summary>
      /// Load single annotation record and split its protein.
      /// </summary>
      /// <param name="db">Database connection</param>
      /// <param name="annotId">Annotation ID</param>
      /// <param name="sequenceStore">Store to read the genomic sequence from</param>
      /// <param name="gc">Loaded annotation record</param>
      public static IDictionary<int, string> SplitProtein(QualaraDb db, NumId annotId, SequenceStore sequenceStore, out GeneCoords gc)
      {
         // Loads the annotation, reads the genomic fragment under its span, and splits the protein
         // from that sequence. The loaded record is handed back through gc so the caller can reuse
         // it.
         gc = AnnotDb.LoadSingleAnnot(db, annotId);
         var sf = sequenceStore.GetSequenceFragment(gc.GenomeDnaId, gc.Span);

         return gc.SplitProtein(sf.Sequence);
      }

      #endregion


      #region Ocdna

      public OcdnaInfo GetOcdnaInfo(NumId annotId)
      {
         var info = new OcdnaInfo();
         using (var conn = OpenConnection())
         {
            using (var rs = QualaraDbHelper.SelectB(conn.Db, @"select alignment from ocdna_alignment where annot_id=:annotId",
               "annotId", annotId))
            {
               // Only the first alignment row is used. With no row or a null blob, the result
               // stays empty and the transcript query below is skipped.
               var hasAlignment = rs.NextRow();
               if (hasAlignment)
               {
                  var blob = rs.GetBlob(0);
                  if (blob != null)
                  {
                     var bytes = QualaraUtil.ReadWholeStream(blob);
                     info.SamRecordBinary = bytes;

                     // The text alignment is parsed only when no SAM record can be obtained from
                     // the stored bytes.
                     if (info.SamRecord == null)
                     {
                        // The decompressed text gets a trailing newline before it is handed to the
                        // parser.
                        string sequenceAlignment = QualaraUtil.DecompressText(bytes) + Environment.NewLine;
                        var ocdnaAlignment = new OcdnaAlignment();
                        using (var inFile = new QualaraInFile(new StringStream(sequenceAlignment)))
                        {
                           ocdnaAlignment.Parse(inFile);
                           info.OcdnaAlignment = ocdnaAlignment;
                        }
                     }
                  }
               }
            }

            // Transcript identity and type are loaded only when a text alignment was parsed.
            if (info.OcdnaAlignment != null)
            {
               using (var rs = QualaraDbHelper.SelectB(conn.Db, @"select pct_identity, bio_sequence_id, description, nvl(is_complement,1)
                  from gdna_annot_seq gas
                  left join bio_sequence_type using(bio_sequence_type_id)
                  where annot_id=:annotId", "annotId", annotId))
               {
                  if (rs.NextRow())
                  {
                     info.Identity = rs.GetDouble(0);
                     info.TranscriptId = rs.GetNumId(1);
                     info.TranscriptType = rs.GetString(2);
                     // With nvl, a missing is_complement value counts as complement.
                     info.IsTranscriptComplement = rs.GetBoolean(3);
                  }
               }
            }
         }

         return info;
      }
      #endregion

      #region Tile Info

      /// <summary>
      /// The caller's where clause goes inside a distinct subquery that pairs each qualifier row
      /// with its organism and map set. The outer join then keeps rows whose qualifier is
      /// configured as GeneFunction or GeneName for that organism or map set.
      /// </summary>
      private static string BuildLabelSql(string whereClause, bool useNewTables)
      {
         useNewTables = true; // since we are using Hibernate, we usually don't know if the new or old tables are being used.
         if (useNewTables)
         {
            return @"
               select annot_id, value, config_key, config_value
               from (
                  select distinct gaq.annot_id, gaq.qualifier, gaq.value, gdv.organism_id, mm.map_set_id
                  from genbank_annot_qualifier gaq 
                  inner join gdna_annot ga on ga.annot_id = gaq.annot_id
                  inner join mk_map mm on mm.genome_dna_id = ga.genome_dna_id
                  join genome_dna_vw gdv on gdv.genome_dna_id = mm.genome_dna_id
                  where " + whereClause + @") q
               join organism_config oc 
                  on (oc.organism_id = q.organism_id or oc.map_set_id = q.map_set_id) and oc.config_value = q.qualifier
               where oc.app_feature = 'ANNOTATION_SEARCH' 
               and oc.config_key in ('GeneFunction', 'GeneName')";
         }
         string joinToQualifier = "where " + whereClause +
                                  " and app_feature = 'ANNOTATION_SEARCH' " +
                                  "and config_key in ('GeneFunction', 'GeneName') " +
                                  "and oc.config_value = gaq.qualifier";

         return "select distinct annot_id, config_key, value, config_value " +
                "from genbank_annot_qualifier gaq " +
                "inner join gdna_annot using(annot_id) " +
                "inner join gdna using(gdna_id) " +
                "inner join organism_config oc using(organism_id) " +
                joinToQualifier;
      }

      /// <summary>
      /// Get gene labels - function and name strings.
      /// </summary>
      /// <param name="annotId">annot id</param>
      public AnnotLabelDetails GetGeneLabel(NumId annotId)
      {
         // Builds one label for a single annot. Names and functions are each joined with ", ".
         var label = new AnnotLabelDetails {AnnotId = annotId};
         var names = new StringBuilder();
         var functions = new StringBuilder();

         using (var conn = OpenConnection())
         {
            QualaraResultSet rs;
            // If the first query throws for any reason, it is retried once with the alternative
            // query text.
            try
            {
               rs = QualaraDbHelper.SelectB(conn.Db, LABEL_NEW_SELECT_ANNOT, "annotId", annotId);
            }
            catch
            {
               rs = QualaraDbHelper.SelectB(conn.Db, LABEL_OLD_SELECT_ANNOT, "annotId", annotId);
            }
            using (rs)
            {
               while (rs.MoveNext())
               {
                  string key = rs.GetString("config_key");
                  string configValue = rs.GetString("config_value");
                  string value = rs.GetString("value");
                  // A function entry is prefixed with its qualifier unless that qualifier is
                  // "function". Rows note=kinase and function="binds ATP" give "note: kinase,
                  // binds ATP".
                  if ("GeneFunction".Equals(key))
                  {
                     if (functions.Length > 0) functions.Append(", ");
                     if (!"function".Equals(configValue, StringComparison.InvariantCultureIgnoreCase))
                        functions.Append(configValue).Append(": "); // do not put "FUNCTION" in parenthesis
                     functions.Append(value);
                  }
                  else if ("GeneName".Equals(key) && !PARENT.Equals(configValue))
                  {
                     if (names.Length > 0) names.Append(", ");
                     names.Append(value);
                  }
               }
            }
         }

         label.GeneFunction = functions.ToString();
         label.GeneName = names.ToString();
         return label;
      }

      /// <summary>
      /// Load all genes in the tile - gene name and gene function
      /// </summary>
      /// <param name="genomeDnaId">Chromosome id</param>
      /// <param name="nucRange">nuc range to load genes in the tile</param>
      /// <param name="trackId">track id for an organism</param>
      public byte[] LoadAnnotLabelsBlock(NumId genomeDnaId, string method, Interval nucRange, NumId trackId)
      {
         // The label sequence is lazy. It is enumerated inside CompressBytes and disposed in
         // finally, which closes the underlying reader and connection even when compression
         // throws. Errors from that dispose are swallowed.
         IEnumerable<AnnotLabelDetails> genes = null;
         try
         {
            genes = LoadAnnotLabelsInTile(genomeDnaId, method, nucRange, trackId);
            return AnnotLabelCompressor.CompressBytes(genes);
         }
         finally
         {
            try
            {
               (genes as IDisposable)?.Dispose();
            }
            catch
            {
            }
         }
      }
      /// <summary>
      /// An iterator: the query runs only when enumeration begins, and the connection stays open
      /// until enumeration ends or the iterator is disposed. The starting label with INVALID_ID is
      /// a sentinel meaning no annot has been seen yet.
      /// </summary>
      private IEnumerable<AnnotLabelDetails> LoadAnnotLabelsInTile(NumId genomeDnaId, string method, Interval nucRange, NumId trackId)
      {
         var label = new AnnotLabelDetails { AnnotId = NumId.INVALID_ID};
         var names = new LinkedSet<string>();
         var functions = new LinkedSet<string>();

         using (var conn = OpenConnection())
         {
            string sql;
            IList<object> parms = new List<object>(8);
            bool useNewTables = true; // since we are using Hibernate, we usually don't know if the new or old tables are being used.
            // Filtering by track is used only when the track is valid and the schema has
            // gdna_annot.track_id. Otherwise the chromosome id and method are used.
            if (trackId.IsValid && AnnotDb.CanLoadByTrackId(conn.Db))
            {
               sql = useNewTables ? TRACK_LABEL_NEW_SELECT_TILE : TRACK_LABEL_OLD_SELECT_TILE;
               parms.Add("trackId"); parms.Add(trackId);
            }
            else
            {
               sql = useNewTables ? LABEL_NEW_SELECT_TILE : LABEL_OLD_SELECT_TILE;
               parms.Add("genomeDnaId"); parms.Add(genomeDnaId);
               parms.Add("annotMethod"); parms.Add(method);
            }
            // The 0-based window is shifted to the 1-based bounds that the tile clauses expect.
            parms.Add("leftNuc"); parms.Add(nucRange.Left + 1);
            parms.Add("rightNuc"); parms.Add(nucRange.Right + 1);
            using (var rs = conn.Db.SelectB(sql, parms.ToArray()))
            {
               while (rs.MoveNext())
               {
                  var annotId = rs.GetNumId("annot_id");
                  var key = rs.GetString("config_key");
                  var configValue = rs.GetString("config_value");
                  var value = rs.GetString("value");
                  // Rows are ordered by annot_id, so a change of id means the previous annot is
                  // complete and its label is emitted. The sets are then cleared for the next
                  // annot.
                  if (annotId != label.AnnotId)
                  {
                     if (label.AnnotId.IsValid)
                     {
                        label.GeneName = QualaraUtil.JoinString(names, ", ");
                        label.GeneFunction = QualaraUtil.JoinString(functions, ", ");
                        yield return label;
                     }

                     label = new AnnotLabelDetails {AnnotId = annotId};
                     names.Clear();
                     functions.Clear();
                  }
                  if ("GeneFunction".Equals(key))
                  {
                     string f = configValue;
                     // Here the "function" qualifier is relabelled "Function" and kept as a
                     // prefix, whereas GetGeneLabel drops it.
                     if ("function".Equals(f, StringComparison.InvariantCultureIgnoreCase))
                        f = "Function";
                     functions.Add(f + ": " + value);
                  }
                  else if ("GeneName".Equals(key) && !PARENT.Equals(configValue))
                  {
                     names.Add(value);
                  }
               }
            }
         }
         // Emits the last annot, which the loop never flushes because no further id change follows
         // it.
         if (label.AnnotId.IsValid)
         {
            label.GeneName = QualaraUtil.JoinString(names, ", ");
            label.GeneFunction = QualaraUtil.JoinString(functions, ", ");
            yield return label;
         }
      }

      #endregion

      public IList<ScaffoldBpMapping> GetMappedBpScaffolds(NumId trackId)
      {
         using (var conn = OpenConnection())
         {
            // Passes the track id straight to the AnnotDb query on a fresh connection.
            return AnnotDb.GetMappedBpScaffolds(conn.Db, trackId);
         }
      }

      public ICollection<SelectedAnnotInfo> GetSelectedAnnots(IEnumerable<NumId> annotIds)
      {
         using (var conn = OpenConnection())
         {
            // The search results are cast to SelectedAnnotInfo items.
            return
               QualaraUtil.CastList<SelectedAnnotInfo>(AnnotationSearchDb.GetSelectedAnnots(conn.Db, annotIds));
         }
      }
      
      public IDictionary<string, bool> LoadCdnaMethods()
      {
         var result = new Dictionary<string, bool>();
         using (var conn = OpenConnection())
         {
            foreach (AnnotMethod annotMethod in AnnotDb.LoadAnnotMethods(conn.Db))
            {
               // Maps each method name to its cDNA flag. A repeated method name overwrites the
               // earlier entry.
               result[annotMethod.Method] = annotMethod.IsCdna;
            }
         }
         return result;
      }

      public IDictionary<string, NumId> GetAnnotIdsByMapSetAndProteinNames(NumId mapSetId, IList<string> proteinNames)
      {
         using (var conn = OpenConnection())
         {
            // Returns whatever the protein-name lookup in AnnotationSearchDb finds for this map
            // set.
            return AnnotationSearchDb.GetAnnotIdsByProteinNames(conn.Db, mapSetId, proteinNames);
         }
      }

      public CompressedOrthologCount LoadCompressedOrthologCount(NumId trackId)
      {
         using (var conn = OpenConnection())
         {
            // Returns null both when the ortholog table is absent and when the track has no row.
            // Only the first row's bytes are used.
            if (!QualaraDbAnnotTrackOrthologs.TableExist(conn.Db)) 
               return null;

            using (var rs = conn.Db.SelectB("select ortholog_data from track_ortholog where track_id = :trackId", "trackId", trackId))
            {
               if (rs.NextRow())
               {
                  return new CompressedOrthologCount
                         {
                            TrackId = trackId,
                            CompressedBytes = rs.GetBytes(0)
                         };
               }
            }
            return null;
         }
      }


      public IDictionary<NumId, int> GetMapTranslationCodeDict(ICollection<NumId> annotIds)
      {
         using (var conn = OpenConnection())
         {
            // Wraps the AnnotDb lookup of translation codes per annot on its own connection.
            return AnnotDb.GetMapTranslationCodeDict(conn.Db, annotIds);
         }
      }
   }
}
