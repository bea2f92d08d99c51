/*
 * Runs static ORGANISM queries and inserts on a QualaraDb the caller supplies, so nothing here
 * opens, closes or commits; the caller owns the connection and the transaction. Apart from
 * InsertOrganism, the statements match those of CrsDbOrganismDao. The sequence-returning methods
 * are iterators whose query runs only when enumeration begins, so the db must stay open until
 * enumeration ends. The single-row lookups return the first match or null.
 */
using System.Collections.Generic;
using EvvoLia;
using Qualara.Db;
using JetBrains.Annotations;

namespace NorveRel
{
    public class OrganismDb
    {

        /// <summary>
        /// Yields only IS_LIMS_ORGANISM = 1 rows ordered by NAME, reading each row as it is
        /// enumerated.
        /// </summary>
        public static IEnumerable<Organism> GetLimsOrganisms(QualaraDb db)
        {
            const string sql = @"SELECT ID, TAXONOMY_NUM, NAME, COMMON_NAME
                    FROM ORGANISM
                    WHERE IS_LIMS_ORGANISM = 1
                    ORDER BY NAME";


            foreach (QualaraResultSet rs in QualaraDbHelper.SelectB(db, sql))
            {
                // Columns are read by name, so the SELECT list and these reads must change
                // together.
                NumId Id = rs.GetNumId("ID");
                int taxNum = rs.GetInt32("TAXONOMY_NUM");
                string name = rs.GetString("NAME");
                string commonName = rs.GetString("COMMON_NAME");

                yield return new Organism(Id, taxNum, name, commonName);
            }
        }

        public static Organism GetOrganismFromOrganismId(QualaraDb db, NumId organismId)
        {
            const string sql = @"SELECT TAXONOMY_NUM, NAME, COMMON_NAME
                    FROM ORGANISM 
                    WHERE ID = :organismId";

            foreach (QualaraResultSet rs in QualaraDbHelper.SelectB(db, sql,
                "organismId", organismId))
            {
                int taxNum = rs.GetInt32("TAXONOMY_NUM");
                string name = rs.GetString("NAME");
                string commonName = rs.GetString("COMMON_NAME");

                // Returns the first row found; the result reuses the organismId argument rather
                // than reading ID back.
                return new Organism(organismId, taxNum, name, commonName);
            }
            return null;
        }
        public static Organism GetOrganismFromMapSetId(QualaraDb db, NumId mapSetId)
        {
            const string sql = @"SELECT ORGANISM_ID, TAXONOMY_NUM, NAME, COMMON_NAME
                    FROM MAP_SET
                    JOIN ORGANISM ON ID = ORGANISM_ID
                    WHERE MAP_SET_ID = :mapSetId";

            foreach (QualaraResultSet rs in QualaraDbHelper.SelectB(db, sql,
                "mapSetId", mapSetId))
            {
                // Takes the organism from the first joined row, with its ID read from the MAP_SET
                // side.
                NumId organismId = rs.GetNumId("ORGANISM_ID");
                int taxNum = rs.GetInt32("TAXONOMY_NUM");
                string name = rs.GetString("NAME");
                string commonName = rs.GetString("COMMON_NAME");

                return new Organism(organismId, taxNum, name, commonName);
            }
            return null;
        }

        /// <summary>
        /// Lazy iterator.
        /// </summary>
        public static IEnumerable<Organism> GetOrganismFromTaxId(QualaraDb db, int taxId)
        {
            const string sql = @"SELECT ID, NAME, COMMON_NAME
                    FROM ORGANISM
                    WHERE TAXONOMY_NUM = :taxId";

            // Yields every organism with this taxonomy number; nothing is read until the caller
            // enumerates.
            foreach (QualaraResultSet rs in QualaraDbHelper.SelectB(db, sql,
                "taxId", taxId))
            {
                var id = rs.GetNumId("ID");
                var name = rs.GetString("NAME");
                var commonName = rs.GetString("COMMON_NAME");

                yield return new Organism(id, taxId, name, commonName);
            }
        }

        /// <summary>
        /// Insert new organisms into ORGANISM table
        /// </summary>
        /// <param name="db">database connection</param>
        /// <param name="organisms">list of orgaisms that has to be added to database</param>
        /// <returns> Number of rows inserted into ORGANISM table</returns>
        public static int InsertOrganisms(QualaraDb db, IEnumerable<Organism> organisms)
        {
            // Counts affected rows by summing DmlB results; no commit is issued here, so
            // committing is left to the caller.
            int i = 0;
            const string sql =
                @"INSERT 
                    INTO ORGANISM (ID, TAXONOMY_NUM, NAME, COMMON_NAME)
                    VALUES (ID_SEQ.NEXTVAL, :taxonomyId, :name, :commonName)";

            // Each organism gets its ID from ID_SEQ.NEXTVAL, so an ID already set on it is
            // ignored; an exception stops the loop after the earlier inserts have run.
            foreach (Organism organism in organisms)
                i += QualaraDbHelper.DmlB(db, sql, "taxonomyId", organism.TaxonomyId, "name", 
                    organism.Name, "commonName", organism.CommonName);
            return i;
        }

        /// <summary>
        ///  Insert new organism into ORGANISM table
        /// </summary>
        public static NumId InsertOrganism(QualaraDb db, Organism organism) => 
            (NumId) QualaraDbHelper.InsertReturningB(db,
                @"INSERT 
                    INTO ORGANISM (ID, TAXONOMY_NUM, NAME, COMMON_NAME)
                    VALUES (ID_SEQ.NEXTVAL, :taxonomyId, :name, :commonName)
                    RETURNING ID into :organismId<numid,out>"
                , "organismId", new object[] {"taxonomyId", organism.TaxonomyId, "name", organism.Name, "commonName", organism.CommonName});
        
    }
}
