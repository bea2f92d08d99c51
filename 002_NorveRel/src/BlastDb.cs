/*
 * Static queries against the genome map database that list BLAST genomes, name BLAST subjects,
 * list chromosomes and copy map and annotation details onto BLAST hits. Before listing, the code
 * checks whether BLAST_GENOME has a MAP_SET_ID column and picks the join, extra columns and
 * display text to match. Hits are enriched in two steps: the distinct genome DNA or annotation ids
 * of the hits are looked up in one query, then each returned row is copied onto every hit with its
 * id. Overloads without a database argument open a connection from MapDb.ConnectionString and
 * dispose it afterwards.
 */
using Qualara.Db;
using NorveRel.Blast;
using NorveRel.CommonModels;
using NorveRel.Search;
using System.Collections.Generic;
using System.Linq;
using System;

namespace NorveRel
{
    public static class BlastDb
    {
        /// <summary>
        /// With the column, map sets are joined by MAP_SET_ID and genomes with a null MAP_SET_ID
        /// are left out; without it, map sets are joined by organism and genome DNA run. Either way
        /// only active map sets are kept, and rows are sorted by organism name, then run id.
        /// </summary>
        private static IList<BlastGenome> QueryBlastGenome(QualaraDb db, bool hasMapSetIdColumn)
        {
            string selectMapSetId = hasMapSetIdColumn ? ", BG.MAP_SET_ID as map_set_id, MS.ACCESSION_NO as map_set_accession, MS.DISPLAY_NAME as map_set_name" : "";
            string joinClause = hasMapSetIdColumn ? "ms.MAP_SET_ID = bg.MAP_SET_ID " : "ms.organism_id = bg.organism_id AND MS.GENOME_DNA_RUN_ID = BG.GENOME_DNA_RUN_ID ";
            string whereClause = hasMapSetIdColumn ? " where BG.MAP_SET_ID is not null " : "";

            // DISTINCT merges rows that differ only in which active map set matched, as in the
            // organism and run join where no map set column is selected.
            string sql = $"SELECT DISTINCT bg.organism_id, bg.chrom_version, bg.annot_method, bg.seq_type, o.name, version_name, pr.date_created, bg.genome_dna_run_id {selectMapSetId} " +
                        $"FROM blast_genome bg " +
                        "INNER JOIN organism o ON o.id = bg.organism_id " +
                        "INNER JOIN process_run pr ON pr.run_id = bg.genome_dna_run_id " +
                        $"INNER JOIN map_set ms ON {joinClause} AND ms.is_active = 1 " +
                        $"{whereClause} " +
                        "ORDER BY o.name, bg.genome_dna_run_id";

            var blastGenomes = new List<BlastGenome>();
            using (var rs = QualaraDbHelper.SelectB(db, sql))
            {
                foreach (var r in rs)
                {
                    var chromVersion = r.GetInt32Nullable("chrom_version");
                    var name = r.GetString("name");
                    DateTime date = r.GetDateTime("date_created");
                    // A stored version name wins; otherwise chrom_version 3 gives "v.3 - "
                    // followed by month abbreviation, two-digit day, comma and year of the run's
                    // creation, and a null chrom_version gives "v.0". The month name follows the
                    // current culture.
                    string version = r.GetString("version_name") ?? "v." + (chromVersion ?? 0) + " - " + date.ToString("MMM' 'dd', 'yyyy");
                    var blastGenome = new BlastGenome
                    {
                        OrganismId = r.GetNumId("organism_id"),
                        ChromosomeVersion = chromVersion ?? 0,
                        AnnotMethod = r.GetString("annot_method"),
                        SequenceType = r.GetString("seq_type"),
                        DisplayText = $"{name} ({version})",
                        GenomeDnaRunId = r.GetNumId("genome_dna_run_id"),
                    };
                    // When the column exists, the map set name overrides the organism-and-version
                    // text built above, and the trimmed accession stands in when that name is null
                    // or empty.
                    if (hasMapSetIdColumn)
                    {
                        blastGenome.MapSetId = r.GetNumIdNullable("map_set_id");
                        blastGenome.MapSetAccession = r.GetString("map_set_accession");
                        blastGenome.MapSetAccession = blastGenome.MapSetAccession.Trim();
                        blastGenome.DisplayText = r.GetString("map_set_name");
                        if (string.IsNullOrEmpty(blastGenome.DisplayText))
                        {
                            blastGenome.DisplayText = blastGenome.MapSetAccession;
                        }
                    }
                    blastGenomes.Add(blastGenome);
                }
            }
            return blastGenomes;
        }

        /// <summary>
        /// Returns the same list as GetBlastGenomeInfo but without the flag that tells which join
        /// was used.
        /// </summary>
        [Obsolete("Use GetBlastGenomeInfo")]
        public static IList<BlastGenome> GetBlastGenome(QualaraDb crsDb)
        {
            bool hasMapSetIdColumn = MapSetIdColumnExistsInBlastGenome(crsDb);
            return QueryBlastGenome(crsDb, hasMapSetIdColumn);
        }

        /// <summary>
        /// One column check feeds both the flag and the query, so the flag always describes how the
        /// returned genomes were read.
        /// </summary>
        public static BlastGenomeInfo GetBlastGenomeInfo(QualaraDb crsDb)
        {
            bool hasMapSetIdColumn = MapSetIdColumnExistsInBlastGenome(crsDb);
            return new BlastGenomeInfo
            {
                BlastDbNameContainsMapSetAccession = hasMapSetIdColumn,
                BlastGenomes = QueryBlastGenome(crsDb, hasMapSetIdColumn)
            };
        }

        /// <summary>
        /// Reads only the first matching row and returns null when there is none. With a map set id
        /// the result is the map set name, or the trimmed accession if the name is empty. Otherwise
        /// it is "name (version)", where a missing version name becomes "v." plus the chromosome
        /// version, without the date that QueryBlastGenome adds.
        /// </summary>
        public static string GetNameForBlastSubject(QualaraDb db, NumId organismId, NumId? mapSetId = null)
        {
            string mapSql = mapSetId != null ? " and ms.map_set_id=:mapSetId" : "";
            string blastSql =
              $"select bg.organism_id, o.name, bg.version_name, bg.chrom_version{(mapSetId != null ? ", ms.accession_no as map_set_accession, ms.display_name as map_set_name" : "")} " +
              "FROM blast_genome bg " +
              "INNER JOIN organism o ON o.id = bg.organism_id " +
              $"INNER JOIN map_set ms ON ms.organism_id = bg.organism_id WHERE bg.organism_id=:organismId {mapSql}";
            // Parameters are passed as alternating name and value entries, and mapSetId is bound
            // only when the SQL refers to it.
            object[] parameters = mapSetId != null
                ? new object[] { "organismId", organismId, "mapSetId", mapSetId.Value }
                : new object[] { "organismId", organismId };

            using (var rs = db.SelectB(blastSql, parameters))
            {
                if (rs.MoveNext())
                {
                    string subject_alt = string.Empty;
                    if (mapSetId != null)
                    {
                        subject_alt = rs.GetString("map_set_name");
                        if (string.IsNullOrEmpty(subject_alt))
                        {
                            subject_alt = rs.GetString("map_set_accession").Trim();
                        }
                    }
                    else
                    {
                        var chromVersion = rs.GetInt32Nullable("chrom_version");
                        var name = rs.GetString("name");
                        string version = rs.GetString("version_name") ?? "v." + (chromVersion ?? 0);
                        subject_alt = $"{name} ({version})";
                    }
                    return subject_alt;
                }
            }
            return null;
        }

        public static bool MapSetIdColumnExistsInBlastGenome(QualaraDb db)
        {
            const string tableName = "BLAST_GENOME";
            string[] columnNames = new[] { "MAP_SET_ID" };
            bool exists = QualaraDbHelper.ColumnsExist(db, tableName, columnNames);
            return exists;
        }

        /// <summary>
        /// Opens its own connection for one call; the list is fully built before the connection is
        /// disposed.
        /// </summary>
        public static List<ChromosomeInfo> GetChromosomes(NumId organismId, NumId genomeDnaRunId)
        {
            using (QualaraDb crsDb = new QualaraDb(MapDb.ConnectionString))
            {
                return GetChromosomes(crsDb, organismId, genomeDnaRunId);
            }
        }
        
        public static List<ChromosomeInfo> GetChromosomes(QualaraDb crsDb, NumId organismId, NumId genomeDnaRunId)
        {
            // Returns the chromosome maps (those with a chromosome id) of one genome DNA run and
            // organism, with the end position as length, in map order.
            using (var rs = QualaraDbHelper.SelectB(crsDb, @"select map_name,mk.end_pos
               from mk_map mk
               join genome_dna_vw gdv using(genome_dna_id)
               join map_set ms using(map_set_id)
               where gdv.run_id=:genomeDnaRunId
               and ms.organism_id=:organismId
               and chromosome_id is not null
               order by mk.order_no", "organismId", organismId, "genomeDnaRunId", genomeDnaRunId))
            {
                // ToList reads every row while the result set is still open; short names are then
                // set over the whole list in one call.
                List<ChromosomeInfo> chroms = rs.Select(rs1 => new ChromosomeInfo(rs1.GetString("map_name"), rs1.GetInt32("end_pos"))).ToList();
                ChromosomeInfo.SetShortName(chroms);
                return chroms;
            }
        }
        
        public static void GetGenomeDnaInfo(List<BlastResult> blastResults)
        {
            using (QualaraDb crsDb = new QualaraDb(MapDb.ConnectionString))
            {
                GetGenomeDnaInfo(crsDb, blastResults);
            }
        }

        /// <summary>
        /// Throws on a null list and skips the query for an empty one, so the IN list built below
        /// always has an entry.
        /// </summary>
        public static void GetGenomeDnaInfo(QualaraDb crsDb, IList<BlastResult> blastResults)
        {
            if (blastResults == null)
            {
                throw new ArgumentNullException(nameof(blastResults));
            }
            if (blastResults.Count == 0)
            {
                return;
            }
            
            // Distinct ids keep one entry per genome DNA even when many hits share it, e.g. 40
            // hits on 3 chromosomes send 3 ids.
            var genomeDnaIds = blastResults.Select(br => br.GenomeDnaId).Distinct().ToList();
            var genomeDnaInfos = GetGenomeDnaInfoForDnaId(crsDb, genomeDnaIds);
            AddBlastGenomeDnaInfo(blastResults, genomeDnaInfos);
        }

        /// <summary>
        /// Updates hits in place: each info row is copied onto every hit with the same genome DNA
        /// id, and the map name also serves as chromosome name. Hits without a row keep their
        /// values; if several rows share an id, the last row's values remain.
        /// </summary>
        public static void AddBlastGenomeDnaInfo(IList<BlastResult> blastResults, IList<BlastGenomeDnaInfo> genomeDnaInfos)
        {
            foreach (var r in genomeDnaInfos)
            {
                NumId id = r.GenomeDnaNumId;
                foreach (var br in blastResults.Where(br => br.GenomeDnaId == id))
                {
                    br.ChromosomeName = r.MapName;
                    br.MapSetId = r.MapSetId;
                    br.MapId = r.MapId;
                    br.MapName = r.MapName;
                    br.MapLength = r.MapLength;
                }
            }
        }
        
        /// <summary>
        /// One row per map of the given genome DNA ids whose map set is active; the list
        /// placeholder binds all ids at once, and no match gives an empty list.
        /// </summary>
        public static IList<BlastGenomeDnaInfo> GetGenomeDnaInfoForDnaId(QualaraDb crsDb, IList<NumId> distinctIds)
        {
            IList<BlastGenomeDnaInfo> genomeDnaInfoList = new List<BlastGenomeDnaInfo>();
            using (var rs = QualaraDbHelper.SelectB(crsDb, @"select map_name, map_id, map_set_id, end_pos AS map_length, genome_dna_id
                   from mk_map
                   join map_set ms using(map_set_id)
                   WHERE genome_dna_id in (:genDnaIds<list(numid)>) AND ms.is_active = 1", "genDnaIds", distinctIds))
            {
                while (rs.MoveNext())
                {
                    genomeDnaInfoList.Add(new BlastGenomeDnaInfo
                    {
                        MapSetId = rs.GetNumId("map_set_id"),
                        MapId = rs.GetNumId("map_id"),
                        MapName = rs.GetString("map_name"),
                        MapLength = rs.GetInt32("map_length"),
                        GenomeDnaNumId = rs.GetNumId("genome_dna_id")
                    });
                }
            }
            return genomeDnaInfoList;
        }

        /// <summary>
        /// The filtered, sorted list returned by the other overload is dropped here, so the
        /// caller's list is only updated in place, not filtered or reordered.
        /// </summary>
        public static void GetAnnotationInfo(List<BlastResult> blastResults)
        {
            using (QualaraDb crsDb = new QualaraDb(MapDb.ConnectionString))
            {
                GetAnnotationInfo(crsDb, blastResults);
            }
        }

        /// <summary>
        /// An empty input is returned as is without a query; otherwise the result is the new list
        /// built by AddBlastAnnotationInfo.
        /// </summary>
        public static IList<BlastResult> GetAnnotationInfo(QualaraDb crsDb, IList<BlastResult> blastResults)
        {
            if (blastResults == null)
            {
                throw new ArgumentNullException(nameof(blastResults));
            }
            if (blastResults.Count == 0)
            {
                return blastResults;
            }

            var distinctAnnotIds = blastResults.Select(br => br.AnnotId).Distinct().ToList();
            var annotInfos = GetAnnotInfoForAnnotId(crsDb, distinctAnnotIds);
            return AddBlastAnnotationInfo(blastResults, annotInfos);
        }

        /// <summary>
        /// Unlike AddBlastGenomeDnaInfo this builds a new list: a hit is kept only if an info row
        /// with a non-empty map name has its annotation id, and it is added once per such row. Hits
        /// are updated in place, the last matching row wins, and the result is sorted by score from
        /// highest, e.g. scores 50 and 80 come back as 80, 50.
        /// </summary>
        public static IList<BlastResult> AddBlastAnnotationInfo(IList<BlastResult> blastResults, IList<BlastAnnotationInfo> annotInfos)
        {
            // A null hit list yields an empty list instead of an exception.
            if (blastResults == null)
            {
                return new List<BlastResult>();
            }
            List<BlastResult> lobr = new List<BlastResult>(blastResults.Count);
            foreach (var r in annotInfos.Where(ba => !string.IsNullOrEmpty(ba.MapName)))
            {
                NumId id = r.AnnotId;
                // Hits match only the info rows with their own annot id.
                // Once filled, SubjectName takes the gene name.
                foreach (var br in blastResults.Where(br => br.AnnotId == id))
                {
                    lobr.Add(br);
                    br.GenomeDnaStart = r.StartPos;
                    br.GenomeDnaEnd = r.EndPos;
                    br.ChromosomeName = r.MapName;
                    br.MapSetId = r.MapSetId;
                    br.MapId = r.MapId;
                    br.MapName = r.MapName;
                    br.MapLength = r.MapLength;
                    br.AnnotMethod = r.Method;
                    br.SubjectName = r.GeneName;
                }
            }
            return lobr.OrderByDescending(nr => nr.Score).ToList();
        }

        /// <summary>
        /// Per annotation, reads start, end, method, map and map set, plus a gene name from the
        /// qualifier that the organism's ANNOTATION_SEARCH GeneName setting names. The setting is
        /// matched by organism with no genome version or the same one, or by map set; the left
        /// joins leave the gene name null when no setting or qualifier exists. Sorting by gene name
        /// decides which row AddBlastAnnotationInfo applies last.
        /// </summary>
        public static IList<BlastAnnotationInfo> GetAnnotInfoForAnnotId(QualaraDb crsDb, IList<NumId> distinctAnnotIds)
        {
            IList<BlastAnnotationInfo> annotationInfoList = new List<BlastAnnotationInfo>();
            using (var rs = QualaraDbHelper.SelectB(crsDb, @"select (annot_start) as startPos,
                  (annot_end) as endPos, method,
                  map_name,ms.map_set_id,mp.end_pos as map_Length,
                  map_id,
                  gaq.value as gname,
                  ga.annot_id
                  from gdna_annot ga
                  join genome_dna_vw gdv on gdv.genome_dna_id=ga.genome_dna_id
                  join mk_map mp on mp.genome_dna_id=gdv.genome_dna_id
                  join map_set ms on ms.map_set_id=mp.map_set_id
                  left join organism_config oc on ((oc.organism_id=ms.organism_id
                     and (oc.genome_version is null or ms.chrom_version=oc.genome_version) )
                           or( oc.map_set_id is not null and oc.map_set_id=ms.map_set_id))
                     and oc.app_feature='ANNOTATION_SEARCH' and oc.config_key='GeneName'
                  left join genbank_annot_qualifier gaq on gaq.annot_id=ga.annot_id and qualifier=oc.config_value 
                  where ga.annot_id in (:annots<list(numid)>)  
                  and ms.is_active = 1 order by gname",
                                                                "annots", distinctAnnotIds))
            {
                while (rs.MoveNext())
                {
                    annotationInfoList.Add(new BlastAnnotationInfo
                    {
                        StartPos = rs.GetInt32("startPos"),
                        EndPos = rs.GetInt32("endPos"),
                        MapSetId = rs.GetNumId("map_set_id"),
                        MapId = rs.GetNumId("map_id"),
                        MapName = rs.GetString("map_name"),
                        MapLength = rs.GetInt32("map_length"),
                        Method = rs.GetString("method"),
                        GeneName = rs.GetString("gname"),
                        AnnotId = rs.GetNumId("annot_Id")
                    });
                }
            }
            return annotationInfoList;
        }

        /// <summary>
        /// True only when exactly one row was deleted; no row or several rows give false, though in
        /// the latter case the rows are still deleted.
        /// </summary>
        public static bool DeleteBlastGenomeByRunId(QualaraDb db, NumId runId)
        {
            return db.DmlB("DELETE FROM BLAST_GENOME WHERE GENOME_DNA_RUN_ID=:runId", "runId", runId) == 1;
        }
    }
}
