using System;
using System.Collections.Generic;
using System.Linq;
using MySql.Data.MySqlClient;
using Xunit;

namespace Garvanor.Tests.Db
{
    /// <summary>
    /// The keyword search's own queries (the LIKE form it takes off Oracle) run against the
    /// database that db/setup.sh loads (schema.sql and seed.sql), in the form the MySql plug-in
    /// sends them (:name as @name, nvl as ifnull): through CrsDbSearchDao the keyword search first
    /// probes Oracle Text with contains(), which MariaDB refuses. The other kinds go through the
    /// DAO classes (NorveRel/SeededDbDaoTests). The connection string comes from
    /// GARVANOR_DB_CONNECTION.
    /// </summary>
    public class SeedTests
    {
        static readonly string ConnectionString =
            Environment.GetEnvironmentVariable("GARVANOR_DB_CONNECTION")
            ?? "Server=localhost;Port=3306;Database=garvanor;Uid=garvanor;Pwd=garvanor";

        static List<object[]> Query(string sql, params object[] namesAndValues)
        {
            using (var conn = new MySqlConnection(ConnectionString))
            using (var cmd = new MySqlCommand(sql, conn))
            {
                conn.Open();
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
    }
}
