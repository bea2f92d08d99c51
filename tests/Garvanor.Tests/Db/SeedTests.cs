using System;
using System.Collections.Generic;
using System.Linq;
using MySql.Data.MySqlClient;
using Xunit;

namespace Garvanor.Tests.Db
{
    /// <summary>
    /// The DAOs' own queries, each of one kind, run against the database that db/setup.sh loads
    /// (schema.sql and seed.sql), in the form the MySql plug-in sends them (:name as @name, nvl as
    /// ifnull). The connection string comes from GARVANOR_DB_CONNECTION.
    /// </summary>
    public class SeedTests
    {
        static readonly string ConnectionString =
            Environment.GetEnvironmentVariable("GARVANOR_DB_CONNECTION")
            ?? "Server=localhost;Port=3306;Database=garvanor;Uid=garvanor;Pwd=garvanor";

        static List<object[]> Query(string sql, params object[] namesAndValues)
        {
            using (var conn = new MySqlConnection(ConnectionString))
            {
                conn.Open();
                return Query(conn, null, sql, namesAndValues);
            }
        }

        static List<object[]> Query(MySqlConnection conn, MySqlTransaction txn, string sql, params object[] namesAndValues)
        {
            using (var cmd = new MySqlCommand(sql, conn, txn))
            {
                for (int i = 0; i < namesAndValues.Length; i += 2)
                    cmd.Parameters.AddWithValue("@" + namesAndValues[i], namesAndValues[i + 1]);
                var rows = new List<object[]>();
                using (var rs = cmd.ExecuteReader())
                {
                    while (rs.Read())
                    {
                        var row = new object[rs.FieldCount];
                        rs.GetValues(row);
                        rows.Add(row);
                    }
                }
                return rows;
            }
        }

        // MapGridViewControlDb.GetGridViewItems, the maps of a map set
        [Fact]
        public void MapsOfAMapSetComeBackWithTheirGenomeAndOrganism()
        {
            var rows = Query(@"SELECT mk_map.map_name, mk_map.map_id, map_set.distance_unit, mk_map.start_pos, mk_map.end_pos,
            map_set.display_name AS map_set_name, map_set.map_type, organism.name AS organism_name,
            ifnull(genome_dna_vw.chromosome_id,-1) as chromosome_id, genome_dna_vw.seq_len
         FROM organism
            INNER JOIN map_set ON organism.id = map_set.organism_id
            RIGHT OUTER JOIN mk_map ON map_set.map_set_id = mk_map.map_set_id
            LEFT OUTER JOIN genome_dna_vw ON mk_map.genome_dna_id = genome_dna_vw.genome_dna_id
          where MAP_SET.map_set_id = @mapSetId order by mk_map.order_no", "mapSetId", 1L);

            Assert.Equal(new[] { "chr1", "chr2" }, rows.Select(r => (string)r[0]));
            Assert.All(rows, r => Assert.Equal("Arabidopsis thaliana", r[7]));
            Assert.Equal("bp", rows[0][2]);
            Assert.Equal("Physical", rows[0][6]);
            // the map spans its whole sequence
            Assert.Equal(Convert.ToDouble(rows[0][9]), Convert.ToDouble(rows[0][4]));
        }

        // MapSetTreeDb: the tree of map sets under their folder
        [Fact]
        public void MapSetTreeHoldsBothGenomesUnderOneFolder()
        {
            var rows = Query(@"select ifnull(mst1.display_name,ms.display_name) as node_name, mst1.id, mst1.parent_id, map_set_id
from map_set_tree mst1
left join map_set ms using(map_set_id) order by mst1.order_no");

            Assert.Equal(new[] { "Genomes", "Arabidopsis genome", "Brassica genome" }, rows.Select(r => (string)r[0]));
            Assert.Equal(rows[0][1], rows[2][2]);
        }

        // CrsDbMarkerDao: a marker's details and its mappings on every map
        [Fact]
        public void MarkerDetailsAndMappingsOnBothGenomes()
        {
            var details = Query(@"select ifnull(mt.display_text, mt.type_name) marker_type, 
o.name source_organism, source_id, m.description, m.primary_name, 
ifnull(at.display_text, at.assay_type_name) as assay_type
from marker m 
left outer join organism o on m.source_organism_id = o.id 
left outer join assay_type at on at.assay_type_name = m.assay_type 
inner join marker_type mt on mt.type_name = m.marker_type 
where m.marker_id = @markerId", "markerId", 3L).Single();
            Assert.Equal("Microsatellite", details[0]);
            Assert.Equal("At_ssr_201", details[4]);
            Assert.Equal("PCR assay", details[5]);

            var mappings = Query(@"select o.name as organism_name, ms.display_name as map_set_name, m.map_name, mm.map_start_pos, mm.map_end_pos, t.track_name from mk_mapping mm inner join track t on mm.track_id = t.track_id inner join mk_map m on m.map_id = t.map_id inner join map_set ms on ms.map_set_id = m.map_set_id inner join organism o on o.id = ms.organism_id where ms.is_active = 1 and mm.marker_id = @markerId order by organism_name, map_set_name, map_name", "markerId", 3L);
            Assert.Equal(new[] { "chr1", "A01" }, mappings.Select(r => (string)r[2]));
            Assert.All(mappings, r => Assert.Equal("Markers", r[5]));
        }

        // WwwCrsDbAnnotDao: the gene models of a track with their exons, and their sequence
        [Fact]
        public void GeneModelsOfATrackComeBackWithExonsAndSequence()
        {
            var rows = Query(@"select ga.annot_id, gaf.start_pos st, gaf.end_pos en, ga.strand, gam.cdna_flg, ga.annot_start as startpos, ga.annot_end as endpos, gaqN.value as primary_name
from gdna_annot ga
    join gdna_annot_frag gaf on ga.annot_id = gaf.annot_id
    join gdna_annot_method gam on gam.method = ga.method
    left join genbank_annot_qualifier gaqN on ga.annot_id = gaqN.annot_id and gaqN.qualifier = @qualName
where ga.track_id = @trackId
order by ga.strand, ga.annot_id, gaf.start_pos + gaf.end_pos", "qualName", "gene", "trackId", 2L);

            Assert.Equal(new[] { "AtGH1", "AtDW1", "AtFT1" }, rows.Select(r => (string)r[7]).Distinct());
            Assert.Equal(6, rows.Count);
            Assert.All(rows, r => Assert.InRange(Convert.ToInt32(r[1]), Convert.ToInt32(r[5]), Convert.ToInt32(r[6])));

            // CrsDbSequenceDao: the sequence the gene stands on
            var seq = Query("select seq, seq_len from genome_dna_vw where genome_dna_id = @genomeDnaId", "genomeDnaId", 1L).Single();
            Assert.Equal(Convert.ToInt32(seq[1]), ((string)seq[0]).Length);
            Assert.Matches("^[ACGT]+$", (string)seq[0]);
        }

        // AnnotationSearchDb and MarkerSearchDb: a keyword finds the gene and the marker
        [Fact]
        public void SearchFindsGenesByQualifierAndMarkersByName()
        {
            var genes = Query(@"select distinct ms.organism_id, ga.method, ga.annot_id, gaq.qualifier, substr(gaq.value,1,100) value, ms.map_set_id, mm.map_id, ga.annot_start as start_pos, ga.annot_end as end_pos, t.track_id, mm.map_name, abs(mm.end_pos - mm.start_pos + 1) as map_length, ms.display_name 
from map_set ms,  mk_map mm,  track t,  gdna_annot ga,  genbank_annot_qualifier gaq 
where ms.is_active = 1 and t.track_type = 'ANNOT_TRACK' and ga.method = t.method and mm.map_set_id = ms.map_set_id and t.map_id = mm.map_id and ga.genome_dna_id = mm.genome_dna_id and gaq.annot_id = ga.annot_id
  and gaq.qualifier IN (SELECT config_value FROM organism_config WHERE organism_id = ms.organism_id and map_set_id is null and genome_version is null AND config_key = 'GeneName'  and app_feature = 'ANNOTATION_SEARCH')
  and lower(gaq.value) like @kw", "kw", "%ft1%");
            Assert.Equal(new[] { "AtFT1", "BrFT1" }, genes.Select(r => (string)r[4]).OrderBy(s => s));

            var markers = Query(@"select o.name as organism_name, ms.display_name as map_set_name, map_id, track_id, t.track_name, t.track_type, map_set_id, m.map_name, mm.map_start_pos, mm.map_end_pos, ms.distance_unit, marker_id, mm.score, ifnull(mm.display_name, mr.primary_name) as marker_display_name, mr.marker_type as type_name, abs(m.start_pos - m.end_pos + 1) as map_length, mm.mapping_id, m.order_no as m_order_no, 100 as c_score from marker mr left join mk_mapping mm using(marker_id) left join track t using(track_id) left join mk_map m using(map_id) left join map_set ms using(map_set_id) left join organism o on o.id = ms.organism_id 
where marker_id in (select marker_id from marker_name where lower(display_name) like @kw)", "kw", "%ssr-201%");
            Assert.Equal(2, markers.Count);
            Assert.All(markers, r => Assert.Equal("At_ssr_201", r[13]));
        }

        // CrsDbQtlDao.GetQtlDetails: a QTL with its study, trait, flanking markers and interval
        [Fact]
        public void QtlDetailsJoinStudyTraitMarkersAndInterval()
        {
            var mappingId = Query("select mapping_id from mk_mapping where qtl_id = @qtlId", "qtlId", 1L).Single()[0];
            var row = Query(@"SELECT Round(avg_lod, 3) AS lod, q.qtl_name, s.study_name, t.treatment_name AS treatment, g.genotype_name,
             mp.genotype_name AS male_parent, fp.genotype_name AS female_parent, lm.primary_name AS left_marker, rm.primary_name AS right_marker,
             term_id, qtli.ext_start_pos, qtli.ext_end_pos, mk.map_start_pos, mk.map_end_pos, ORGANISM.NAME, m.Map_Name
             FROM qtl q
             JOIN mk_mapping mk using(qtl_id)
             INNER JOIN study s using (study_id)
             LEFT JOIN treatment t using(treatment_id)
             INNER JOIN genotype g using(genotype_id)
             LEFT JOIN genotype mp ON g.male_parent = mp.genotype_id
             LEFT JOIN genotype fp ON g.female_parent = fp.genotype_id
             LEFT JOIN marker lm ON q.left_marker_id = lm.marker_id
             LEFT JOIN marker rm ON q.right_marker_id = rm.marker_id
             LEFT JOIN qtl_confidence_interval qtli ON qtli.mapping_id = mk.mapping_id
             INNER JOIN track tk ON mk.track_id = tk.track_id
             INNER JOIN mk_map m ON tk.map_id = m.map_id
             INNER JOIN map_set ms ON ms.map_set_id = m.Map_set_id
             INNER JOIN organism ON organism.id = MS.ORGANISM_ID
            where mk.mapping_id = @mappingId", "mappingId", mappingId).Single();

            Assert.Equal("qPH1.1", row[1]);
            Assert.Equal("Seed QTL study", row[2]);
            Assert.Equal(new object[] { "Ler-0", "Col-0" }, new[] { row[5], row[6] });
            Assert.Equal(new object[] { "At_snp_101", "At_snp_102" }, new[] { row[7], row[8] });
            Assert.Equal("plant height", Query("select display_name from trait_term where term_id = @termId", "termId", row[9]).Single()[0]);
            Assert.True(Convert.ToDouble(row[10]) < Convert.ToDouble(row[12]) && Convert.ToDouble(row[13]) < Convert.ToDouble(row[11]));
        }

        // NgsDb.GetDnaLibraries and DbSnpProvider: the genotyped libraries of a map set and their SNPs
        [Fact]
        public void GenotypedLibrariesAndTheirSnps()
        {
            var libs = Query(@"select distinct dl.dna_library_id, dl.lib_name, dl.description
from lib_genome_pair lgp
   join dna_library dl on dl.dna_library_id=lgp.dna_library_id
   join mk_map mm on mm.genome_dna_id=lgp.genome_dna_id
where map_set_id = @mapSetId order by dl.dna_library_id", "mapSetId", 1L);
            Assert.Equal(new[] { "Col-0 resequencing", "Ler-0 resequencing" }, libs.Select(r => (string)r[1]));

            var pairId = Query("select lib_genome_pair_id from lib_genome_pair where genome_dna_id = @genomeDnaId and dna_library_id = @dnaLibraryId",
                "genomeDnaId", 1L, "dnaLibraryId", 2L).Single()[0];
            var snps = Query("select pos, var1, var2, is_reference from inf_snp where lib_genome_pair_id=@libGenomePairId order by pos", "libGenomePairId", pairId);
            Assert.Equal(new[] { 420, 1210, 2600, 3333, 4100 }, snps.Select(r => Convert.ToInt32(r[0])));
            // the SNP differs from the genome at its position
            var seq = (string)Query("select seq from genome_dna_vw where genome_dna_id = 1").Single()[0];
            Assert.All(snps, r => Assert.NotEqual(seq[Convert.ToInt32(r[0]) - 1].ToString(), (string)r[1]));
        }

        // QualaraDbSyntenyDao.GetSynteny and the plate's ribbons (SyntenyDb) and links (QualaraDbPlateDao)
        [Fact]
        public void SyntenyRibbonsAndLinksJoinTheTwoGenomes()
        {
            var synteny = Query(@"select mvs.match, mk_map.map_name, organism.name AS organism_name
         FROM organism
            INNER JOIN map_set ON organism.id = map_set.organism_id
            RIGHT OUTER JOIN mk_map ON map_set.map_set_id = mk_map.map_set_id
            LEFT OUTER JOIN genome_dna_vw ON mk_map.genome_dna_id = genome_dna_vw.genome_dna_id 
 inner join mv_synteny mvs on mk_map.genome_dna_id in (mvs.to_genome_dna_id, mvs.from_genome_dna_id) where @genomeDnaId in (from_genome_dna_id, to_genome_dna_id) and map_set.organism_id = @targetOrganismId and map_set.map_type = 'Physical' order by mvs.match desc",
                "genomeDnaId", 1L, "targetOrganismId", 2L).Single();
            Assert.Equal("A01", synteny[1]);
            Assert.Equal(2L, Convert.ToInt64(synteny[0]));

            var ribbons = Query(@"select t.track_connector_id, t.display_name, t.from_track_id, t.to_track_id, t.from_start_pos, t.from_end_pos, t.to_start_pos, t.to_end_pos, t.element_color, t.to_map_id
from track_connector t where (t.from_track_id = @t or t.to_track_id = @t) order by t.from_track_id, t.to_track_id, t.to_map_id, t.from_start_pos", "t", 2L);
            Assert.Equal(3L, Convert.ToInt64(ribbons.Single()[9]));

            var links = Query("select from_map_id, from_track_id, to_map_id, to_track_id from mv_track_links where from_map_id in (@fromMapId, @toMapId) and to_map_id in (@fromMapId, @toMapId) and from_map_id <> to_map_id",
                "fromMapId", 1L, "toMapId", 3L);
            Assert.Contains(links, r => Convert.ToInt64(r[1]) == 2 && Convert.ToInt64(r[3]) == 8);
            Assert.Contains(links, r => Convert.ToInt64(r[1]) == 1 && Convert.ToInt64(r[3]) == 7);
        }

        // CrsDbSessionDao: a session row, its environment and a performance event (null id on MySQL)
        [Fact]
        public void SessionRowsAreWrittenAndReadBack()
        {
            using (var conn = new MySqlConnection(ConnectionString))
            {
                conn.Open();
                using (var txn = conn.BeginTransaction())
                {
                    var now = new DateTime(2024, 2, 1, 9, 30, 0);
                    Query(conn, txn, "INSERT INTO USER_SESSION (USERNAME, DATETIME_START, EXPIRATION_TIME) VALUES (@username,@currentTime,@expirationTime)",
                        "username", "tester", "currentTime", now, "expirationTime", now);
                    var sessionId = Convert.ToInt64(Query(conn, txn, "SELECT LAST_INSERT_ID()").Single()[0]);
                    Query(conn, txn, "insert into environment_variable(session_id, variable_name, value) values(@sessionId, @variable, @value)",
                        "sessionId", sessionId, "variable", "OS", "value", "Linux");
                    Query(conn, txn, "insert into performance_event   (performance_event_id, session_id, operation, db_connection_key,    api_server_url, elapsed_millis, start_time, user_text) values   (null, @sessionId, @operation, @dbKey,    @serverUrl, @elapsed, @startTime, @userText)",
                        "sessionId", sessionId, "operation", "LoadMap", "dbKey", "DB.Local", "serverUrl", null, "elapsed", 12L, "startTime", now, "userText", null);

                    var session = Query(conn, txn, "select session_id, datetime_start,expiration_time,license_signature from user_session where session_id = @sessionId", "sessionId", sessionId).Single();
                    Assert.Equal(now, session[1]);
                    Assert.Equal(1L, Convert.ToInt64(Query(conn, txn, "select count(expiration_time) from user_session where expiration_time is not null").Single()[0]));
                    Assert.NotNull(Query(conn, txn, "select performance_event_id from performance_event where session_id = @sessionId", "sessionId", sessionId).Single()[0]);
                    txn.Rollback();
                }
            }
        }
    }
}
