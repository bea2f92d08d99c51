/*
 * Reads and writes sequencing data for map sets: chromosomes, genotypes, SNP tiles, coverage,
 * association scores and qualifiers. Most public methods open their own connection with
 * OpenConnection, either hand it to the static helpers NgsDb, CoverageDb and SnpDao or run SQL
 * written here, and dispose it before returning. Calls share no state besides the two static
 * insert statements. LoadSnpTilesInRegion consumes StreamSnpTilesInRegion, and
 * ExtractVariantsInRegion passes this object to SnpUtils so it can load tiles back through it.
 * Queries that can also read the VCF tile tables call SnpDao.VCFTablesExists first and add those
 * tables only when it is true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.Diagnostics;
using Qualara.GUI.QuickSearchGrid;
using NorveRel.CommonModels;
using NorveRel.QuantModels;
using NorveRel.Snp;
using NorveRel.SnpModels;
using JetBrains.Annotations;
using static Qualara.Db.QualaraDbHelper;

namespace NorveRel.Ngs
{
   [UsedImplicitly]
   public class CrsDbNgsDao : CrsDbDao, INgsDaoInsertable
   {
      /// <summary>
      /// AddRange enumerates the helper's result while the connection is still open, so the caller
      /// gets a list that no longer needs the connection.
      /// </summary>
      public IList<NgsMapSet> GetNgsMapSets()
      {
         List<NgsMapSet> all = new List<NgsMapSet>();
         using (IQualaraDbConnection db = OpenConnection())
         {
            all.AddRange(NgsDb.GetNgsMapSets(db.Db));
         }

         return all;
      }

      /// <summary>
      /// Genotypes, their field names (through the out parameter) and all chromosomes of the map
      /// set are read first; null is passed as the library filter. The field tree is then read only
      /// for a valid map set id.
      /// </summary>
      public FetchGenotypesResult FetchGenotypes(NumId mapSetId)
      {
         using (IQualaraDbConnection db = OpenConnection())
         {
            IList<GenotypeItem> genotypes = NgsDb.GetGenotypesJoin(db.Db, mapSetId, out ICollection<string> fieldNames);
            IList<NgsBaseChromModel> chromosomes = NgsDb.GetChromosomesForMapSet(db.Db, mapSetId, null);
            FetchGenotypesResult result = new FetchGenotypesResult(mapSetId, genotypes, chromosomes, fieldNames);

            if (mapSetId.IsValid)
            {
               try
               {
                  // nvl treats a row with no map_set_id as matching, so the result holds the nodes
                  // shared by all map sets plus those of this map set; the left outer joins keep
                  // nodes that have no qualifier or visibility row.
                  string fieldTreeQuery = @"
select
   node_id
   , display_text
   , qual_name
   , parent_id
from qualifier_display_node
   left outer join qualifier_display using (qual_id)
   left outer join qualifier_display_node_vis using (node_id)
where
   nvl(map_set_id, :mapSetId) = :mapSetId";
                  using (QualaraResultSet rs = QualaraDbHelper.SelectB(db.Db, fieldTreeQuery, "mapSetId", mapSetId))
                  {
                     result.FieldTree = new FieldTree
                     {
                        Nodes = rs.Select(row => new FieldNode
                        {
                           NodeId = row.GetNumId("node_id"),
                           ParentId = row.GetNumIdNullable("parent_id"),
                           FieldName = row.GetString("qual_name"),
                           NodeLabel = row.GetString("display_text")
                        }).ToList()
                     };
                  }
               }
               catch (Exception ex)
               {
                  // Any error whose message contains "does not exist", in any case, leaves the
                  // result without a field tree; every other error goes back to the caller.
                  if (ex.Message.ToLowerInvariant().Contains("does not exist"))
                  {
                     result.FieldTree = null;
                  }
                  else
                  {
                     // A bare throw rethrows with the original stack trace.
                     throw;
                  }
               }
            }

            return result;
         }
      }


      public IDictionary<NumId, int> GetSnpCounts(NumId mapSetId, ICollection<NumId> dnaLibIds)
      {
         using (IQualaraDbConnection db = OpenConnection())
         {
            return NgsDb.GetGenotypeSnpCounts(db.Db, dnaLibIds);
         }
      }

      /// <summary>
      /// A data kind is read only when its flag is set. When it is read but the helper returns null
      /// or has no entry for the library, an empty model takes its place, so a null model means
      /// "not requested" and an empty one means "requested, nothing stored".
      /// </summary>
      public LoadTilesResult LoadLowResTiles(NumId genomeDnaId, NumId dnaLibId, bool loadSnps, bool loadCoverage)
      {
         // The helpers take a collection of libraries, so the single library is wrapped in a
         // one-element array and its entry is looked up again afterwards.
         NumId[] singleLib = {dnaLibId};

         using (IQualaraDbConnection db = OpenConnection())
         {
            LowResSnpModel lowResSnpModel = null;
            if (loadSnps)
            {
               IDictionary<NumId, LowResSnpModel> snpTiles = NgsDb.GetSnpTilesForGenotypes(db.Db, singleLib, genomeDnaId, true);
               if (snpTiles == null || !snpTiles.TryGetValue(dnaLibId, out lowResSnpModel))
               {
                  lowResSnpModel = new LowResSnpModel(new List<SnpTile>(), true);
               }
            }

            LowResCoverageModel lowResCoverage = null;
            if (loadCoverage)
            {
               IDictionary<NumId, LowResCoverageModel> coverageTiles = CoverageDb.GetLowResCoverage(db.Db, singleLib, genomeDnaId);

               if (coverageTiles == null || !coverageTiles.TryGetValue(dnaLibId, out lowResCoverage))
               {
                  lowResCoverage = new LowResCoverageModel(dnaLibId, new Dictionary<int, SumMaxBin>());
               }
            }

            LoadTilesResult ret = new LoadTilesResult
            {
               LowResTiles = lowResSnpModel,
               SnpTilesLoaded = lowResSnpModel != null,
               LowResCoverage = lowResCoverage,
               CoverageLoaded = lowResCoverage != null
            };

            return ret;
         }
      }

      public IList<SnpTile> LoadHighResTiles(NumId genomeDnaId, ICollection<NumId> dnaLibIds, int tileStartPos,
         ICollection<SnpPloidFormat> ploidFormats)
      {
         using (IQualaraDbConnection db = OpenConnection())
         {
            return SnpDao.GetHighResTiles(db.Db, genomeDnaId, dnaLibIds, tileStartPos, ploidFormats);
         }
      }

      /// <summary>
      /// The start and end nucleotides are wrapped in an Interval for the helper; the result is
      /// keyed by library id.
      /// </summary>
      public IDictionary<NumId, Tuple<byte[], bool>> LoadCompressedCoverage(NumId genomeDnaId, IEnumerable<NumId> dnaLibraryIds, int startNuc, int endNuc)
      {
         using (IQualaraDbConnection db = OpenConnection())
         {
            return SnpDao.GetCompressedCoverage(db.Db, genomeDnaId, new Interval(startNuc, endNuc), dnaLibraryIds);
         }
      }

      public SumMaxBin LoadGlobalMaxCoverage(NumId genomeDnaId, ICollection<NumId> dnaLibraryIds)
      {
         using (IQualaraDbConnection db = OpenConnection())
         {
            return CoverageDb.GetGlobalMaxCoverage(db.Db, genomeDnaId, dnaLibraryIds);
         }
      }

      /// <summary>
      /// Returns the map set's contigs that have SNP data for at least one requested library, plus
      /// one bit array per library with a bit for each contig's position in Contigs. Example:
      /// contigs [A, B, C] where library L has rows for A and C only gives L the bits 1, 0, 1.
      /// </summary>
      public ContigsWithSnps LoadContigsWithSnps(NumId mapSetId, IList<NumId> dnaLibraryIds)
      {
         using (IQualaraDbConnection db = OpenConnection())
         {
            List<NgsBaseChromModel> contigs = new List<NgsBaseChromModel>();
            Dictionary<NumId, BitArray> genotypes = new Dictionary<NumId, BitArray>();

            // A null or empty library list returns empty collections without querying.
            if (dnaLibraryIds == null || dnaLibraryIds.Count == 0)
            {
               return new ContigsWithSnps { Contigs = contigs, Genotypes = genotypes };
            }

            string selectContig = @"
SELECT distinct
   gdv.genome_dna_id
   , end_pos
   , map_name
   , m.map_id
   , order_no
FROM mk_map m
   JOIN genome_dna_vw gdv ON gdv.genome_dna_id = m.genome_dna_id
-- LEFT OUTER JOIN chromosome c ON c.chromosome_id = g.chromosome_id 
WHERE map_set_id = :mapSetId
";
            // The gdv alias is the genome_dna_vw row of the outer contig query, so this subquery
            // is evaluated once per contig.
            string snpExistQuery = @"
SELECT
   1
FROM lib_genome_pair lgp
   JOIN snp_bin sb ON sb.lib_genome_pair_id = lgp.lib_genome_pair_id
WHERE lgp.genome_dna_id = gdv.genome_dna_id
   AND lgp.dna_library_id IN (:dnaLibIds<list(numid)>)
";
            string ploidSnpExistQuery = @"
SELECT
   1
FROM dna_library dl
   JOIN vcf_tile vt ON vt.dna_library_id = dl.dna_library_id
   JOIN vcf_line_head vlh ON vt.head_id = vlh.head_id
WHERE vlh.genome_dna_id = gdv.genome_dna_id
   AND vt.dna_library_id IN (:dnaLibIds<list(numid)>)
";

            // The VCF tile source is added with UNION only when its tables exist.
            string ponyExistsQuery = SnpDao.VCFTablesExists(db.Db)
               ? snpExistQuery + " UNION " + ploidSnpExistQuery
               : snpExistQuery;


            // The contig query ends with its WHERE clause, so the EXISTS test is appended as one
            // more AND condition.
            string existQuery = " AND EXISTS (" + ponyExistsQuery + ")";

            using (QualaraResultSet rs = QualaraDbHelper.SelectB(db.Db, selectContig + existQuery, "mapSetId", mapSetId, "dnaLibIds", dnaLibraryIds))
            {
               while (rs.NextRow())
               {
                  contigs.Add(NgsDb.CreateNgsBaseChromModel(rs, false));
               }
            }

            // Maps each genome DNA id to its position in contigs. If one genome appears in several
            // contig rows, the last position wins.
            Dictionary<NumId, int> genomeDnaIndex = new Dictionary<NumId, int>();
            for (int i = 0; i < contigs.Count; i++)
            {
               genomeDnaIndex[contigs[i].GenomeDnaId] = i;
            }

            // A query with no contigs would have an empty genome id list, so it is not run and
            // every library is left without a bit array.
            if (dnaLibraryIds.Count > 0 && genomeDnaIndex.Count > 0)
            {
               string querySnp = @"
SELECT
   dna_library_id
   , genome_dna_id
FROM lib_genome_pair
WHERE genome_dna_id IN (:genomeDnaIds<list(numid)>)
   AND dna_library_id IN (:dnaLibIds<list(numid)>)";
               string queryPonySnp = @"
SELECT
   dna_library_id
   , genome_dna_id
FROM vcf_tile vt
JOIN vcf_line_head vlh ON vt.head_id = vlh.head_id
WHERE genome_dna_id IN (:genomeDnaIds<list(numid)>)
   AND dna_library_id IN (:dnaLibIds<list(numid)>)";

               string query = SnpDao.VCFTablesExists(db.Db) ? querySnp + " UNION " + queryPonySnp : querySnp;

               // ORDER BY applies to the whole UNION and groups the rows by library, so a new bit
               // array is started each time the library id changes. UNION also removes duplicate
               // library and genome pairs.
               using (QualaraResultSet rs = QualaraDbHelper.SelectB(db.Db, query + " ORDER BY dna_library_id", "genomeDnaIds", genomeDnaIndex.Keys.ToList(), "dnaLibIds", dnaLibraryIds))
               {
                  NumId prevDnaId = NumId.INVALID_ID;
                  BitArray bitArray = null;
                  while (rs.NextRow())
                  {
                     NumId dnaLibraryId = rs.GetNumId("dna_library_id");
                     // The null check starts the first array even when the first row's id happens
                     // to equal INVALID_ID.
                     if (dnaLibraryId != prevDnaId || bitArray == null)
                     {
                        bitArray = new BitArray(contigs.Count, false);
                        genotypes[dnaLibraryId] = bitArray;
                        prevDnaId = dnaLibraryId;
                     }

                     NumId genomeDnaId = rs.GetNumId("genome_dna_id");
                     // Rows whose genome is not in the index are ignored.
                     if (genomeDnaIndex.TryGetValue(genomeDnaId, out int index))
                     {
                        bitArray.Set(index, true);
                     }
                  }
               }
            }
            return new ContigsWithSnps { Contigs = contigs, Genotypes = genotypes };
         }
      }

      /// <summary>
      /// The qualifier counts as qualitative only when a type is given and is not numeric, so a
      /// null type is treated as numeric. With fewer libraries than minGenotypesCount nothing is
      /// queried and an empty score list is returned.
      /// </summary>
      public SnpModels.LoadScoresResult LoadAssociationScores(NumId genomeDnaId, IEnumerable<NumId> dnaLibraryIds, string qualifierName, Type qualifierDataType,
         int minGenotypesCount, float minPValue, float maxPValue)
      {
         bool isQualitative = qualifierDataType != null && !QualaraUtil.IsNumeric(qualifierDataType);

         IDictionary<int, float> trait;
         NormScale scale;
         List<NumId> dnaLibIds = dnaLibraryIds.ToList();
         if (dnaLibIds.Count >= minGenotypesCount)
         {
            using (IQualaraDbConnection db = OpenConnection())
            {
               trait = NgsDb.GetGenotypeScores(db.Db, genomeDnaId, qualifierName, dnaLibIds, !isQualitative, minGenotypesCount);
            }

            // The scale's upper bound is raised to the highest score. Example: maxPValue 5 with a
            // top score of 7.2 gives NormScale(minPValue, 7.2); with no scores the default 0
            // leaves the bound at 5.
            scale = new NormScale(minPValue, Math.Max(maxPValue, trait.MaxOrDefault(s => s.Value, 0f)));
         }
         else
         {
            trait = new SparseSortedList<float>();
            scale = new NormScale(minPValue, maxPValue);
         }

         return new LoadScoresResult(trait, scale) { IsQualitative = isQualitative };
      }

      /// <summary>
      /// An iterator: the connection is opened at the first MoveNext and held until enumeration
      /// ends or the enumerator is disposed, so callers must finish or dispose it. Each item pairs
      /// a library id with a tile.
      /// </summary>
      public IEnumerable<KeyValuePair<NumId, SnpTile>> StreamSnpTilesInRegion(NumId genomeDnaId, Interval region, ICollection<NumId> dnaLibsToSkip = null)
      {
         using (IQualaraDbConnection conn = OpenConnection())
         {
            // A tile matches if it contains the start position (pos ≤ start ≤ pos + tileSize) or
            // begins inside [start, end]. Both region bounds are shifted by one before binding.
            string query = @"
select
   sb.pos as pos
   , lgp.dna_library_id as dna_library_id
   , sb.snp_count as snp_count
   , sb.block as block
from snp_bin sb
join lib_genome_pair lgp on sb.lib_genome_pair_id=lgp.lib_genome_pair_id where genome_dna_id = :genomeDnaId " +
                         "  and (:startPos >= pos and :startPos <= pos + :tileSize or" +
                         "        pos >= :startPos and pos <= :endPos) ";
            List<object> param = new List<object>
            {
               "genomeDnaId", genomeDnaId, "startPos", region.Left + 1, "endPos", region.Right + 1,
               "tileSize", SnpDao.SNP_TILE_SIZE
            };
            // Listed libraries are left out of the query; a null or empty list leaves out none.
            if (dnaLibsToSkip != null && dnaLibsToSkip.Count > 0)
            {
               query += " and dna_library_id not in (:dnaLibIds<list(numid)>)";
               param.Add("dnaLibIds");
               param.Add(dnaLibsToSkip.ToArray());
            }

            bool any = false;
            using (QualaraResultSet rs = Qualara.Db.QualaraDbHelper.SelectB(conn.Db, query, param.ToArray()))
            {
               while (rs.NextRow())
               {
                  any = true;
                  yield return new KeyValuePair<NumId, SnpTile>(rs.GetNumId("dna_library_id"),
                     SnpDao.PopulateSnpTile(rs, genomeDnaId));
               }
            }

            // The multiploid VCF tiles are read only when the snp_bin query returned no rows at
            // all and the VCF tables exist, so a region with any snp_bin rows never reads VCF
            // tiles.
            if (!any && SnpDao.VCFTablesExists(conn.Db))
            {
               string ploidQuery = SnpDao.GetSnpTileMultiploidQuery(conn.Db) +
                                   " where genome_dna_id = :genomeDnaId " +
                                   "  and (:startPos >= pos and :startPos <= pos + :tileSize or" +
                                   "        pos >= :startPos and pos <= :endPos) ";
               // The parameters repeat those of the first query because the filters are the same.
               List<object> ploidParams = new List<object>
               {
                  "genomeDnaId", genomeDnaId, "startPos", region.Left + 1, "endPos", region.Right + 1,
                  "tileSize", SnpDao.SNP_TILE_SIZE
               };
               if (dnaLibsToSkip != null && dnaLibsToSkip.Count > 0)
               {
                  ploidQuery += " and dna_library_id not in (:dnaLibIds<list(numid)>)";
                  ploidParams.Add("dnaLibIds");
                  ploidParams.Add(dnaLibsToSkip.ToArray());
               }

               using (QualaraResultSet rs = Qualara.Db.QualaraDbHelper.SelectB(conn.Db, ploidQuery, ploidParams.ToArray()))
               {
                  while (rs.NextRow())
                  {
                     yield return new KeyValuePair<NumId, SnpTile>(rs.GetNumId("dna_library_id"),
                        SnpDao.PopulateSnpTileMultiploid(rs, genomeDnaId));
                  }
               }
            }
         }
      }

      /// <summary>
      /// Groups the streamed tiles by library. ret[pair.Key] is used without a prior check, and the
      /// lambda supplies a new set for each library. Each set uses TILE_POS_COMPARER, so when two
      /// tiles of a library compare equal, HashSet.Add keeps the first one and drops the later one.
      /// </summary>
      public IDictionary<NumId, ICollection<SnpTile>> LoadSnpTilesInRegion(NumId genomeDnaId, Interval region, ICollection<NumId> dnaLibsToSkip = null)
      {
         SafeDictionary<NumId, ICollection<SnpTile>> ret = new SafeDictionary<NumId, ICollection<SnpTile>>(
            () => new HashSet<SnpTile>(SnpTile.TILE_POS_COMPARER));
         foreach (var pair in StreamSnpTilesInRegion(genomeDnaId, region, dnaLibsToSkip))
         {
            ret[pair.Key].Add(pair.Value);
         }

         return ret;
      }

      public IList<NgsBaseChromModel> LoadContigs(ICollection<NumId> genomeDnaIds)
      {
         using (IQualaraDbConnection conn = OpenConnection())
         {
            return NgsDb.LoadContigs(conn.Db, genomeDnaIds);
         }
      }

      /// <summary>
      /// Trim removes the leading line break so the statement starts with INSERT.
      /// </summary>
      private static readonly string INSERT_QUALIFIER_SCRIPT =
         ("\r\nINSERT INTO QUALIFIER_DISPLAY (QUAL_NAME, DISPLAY_NAME, IS_VISIBLE, DATA_TYPE, VALUE_FORMAT, IS_SHOWN_FIRST)\r\nVALUES (:QualifierName, :DisplayName, :IsVisible, :DataType, :ValueFormat, :IsShownFirst)")
         .Trim();

      /// <summary>
      /// The parameter spelled DnaLIbraryId must match the name bound in InsertDnaLibraryQualifier
      /// exactly.
      /// </summary>
      private static readonly string INSERT_DNA_LIBRARY_QUALIFIER_SCRIPT =
         "\r\nINSERT INTO DNA_LIBRARY_QUALIFIER (DNA_LIBRARY_ID, QUAL_NAME, QUAL_VALUE) VALUES (:DnaLIbraryId, :QualifierName, :QualifierValue)".Trim();

      /// <summary>
      /// Passes this DAO to SnpUtils, which loads the tiles through it and returns the variant
      /// strings keyed by an int. Deletions are written with deletionSymbol, '-' by default.
      /// </summary>
      public IDictionary<int, ICollection<string>> ExtractVariantsInRegion(NumId genomeDnaId, Interval region, ICollection<NumId> dnaLibsToSkip = null, char deletionSymbol = '-')
      {
         return SnpUtils.LoadTilesAndExtractVariants(this, genomeDnaId, region, dnaLibsToSkip, deletionSymbol);
      }

      public IList<QualifierInfo> GetGenotypeQualifiers()
      {
         using (IQualaraDbConnection db = OpenConnection())
         {
            return NgsDb.GetGenotypeQualifiers(db.Db);
         }
      }

      public IList<NgsBaseChromModel> GetChromosomesForMapSet(NumId mapSetId, ICollection<NumId> dnaLibIds = null)
      { 
         using (IQualaraDbConnection db = OpenConnection())
         {
            return NgsDb.GetChromosomesForMapSet(db.Db, mapSetId, dnaLibIds);
         }
      }

      public IDictionary<string, NumId> GetIdsForDnaLibraryNames(ICollection<string> dnaLibraryNames)
      {
         using (IQualaraDbConnection db = OpenConnection())
         {
            return NgsDb.GetIdsForDnaLibraryNames(db.Db, dnaLibraryNames);
         }
      }

      /// <summary>
      /// Reads a library's qualifiers by library name; the next overload reads them by library id.
      /// </summary>
      public IList<DnaLibraryQualifierInfo> GetDnaLibraryQualifiersForDnaLibrary(string dnaLibraryName)
      {
         using (IQualaraDbConnection db = OpenConnection())
         {
            return NgsDb.GetDnaLibraryQualifiersForDnaLibrary(db.Db, dnaLibraryName);
         }
      }

      public IList<DnaLibraryQualifierInfo> GetDnaLibraryQualifiersForDnaLibrary(NumId dnaLibraryId)
      {
         using (IQualaraDbConnection db = OpenConnection())
         {
            return NgsDb.GetDnaLibraryQualifiersForDnaLibrary(db.Db, dnaLibraryId);
         }
      }

      /// <summary>
      /// Binds each QualifierInfo property to the matching named parameter of
      /// INSERT_QUALIFIER_SCRIPT.
      /// </summary>
      public void InsertQualifier(QualifierInfo qualifier)
      {
         string dataType = QualifierInfo.TranslateDataTypeToDBCompatibleString(qualifier.DataType); // do not trust that extensions are handling this properly
         using (IQualaraDbConnection db = OpenConnection(false))
         {
            db.Db.DmlB(INSERT_QUALIFIER_SCRIPT,
               "QualifierName", qualifier.Name,
               "DisplayName", qualifier.Label,
               "IsVisible", qualifier.IsVisible,
               "DataType", dataType,
               "ValueFormat", qualifier.ValueFormat,
               "IsShownFirst", qualifier.IsShownFirst);
         }
      }

      /// <summary>
      /// Adds one qualifier value for one library, with one row per call.
      /// </summary>
      public void InsertDnaLibraryQualifier(NumId dnaLibraryId, string qualifierName, string qualifierValue)
      {
         using (IQualaraDbConnection db = OpenConnection(false))
         {
            db.Db.DmlB(INSERT_DNA_LIBRARY_QUALIFIER_SCRIPT,
               "DnaLIbraryId", dnaLibraryId,
               "QualifierName", qualifierName,
               "QualifierValue", qualifierValue);
         }
      }
   }
}
