/*
 * Reads and inserts ORGANISM rows through connections that each method opens from the inherited
 * factory. Queries use read-only connections; inserts use writable ones and commit before the
 * connection is disposed. The two sequence-returning methods are iterators, so no connection opens
 * until enumeration starts, and it stays open until enumeration finishes or the enumerator is
 * disposed. The single-row lookups return the first matching row, or null when none matches. The
 * read queries and the batch insert match OrganismDb's, which instead work on a caller-supplied
 * QualaraDb.
 */
using System.Collections.Generic;
using EvvoLia;
using Qualara.Db;
using NorveRel.CommonModels;

// ReSharper disable once CheckNamespace
namespace NorveRel
{
    public class CrsDbOrganismDao : CrsDbDao
    {
        /// <summary>
        /// Yields only rows flagged IS_LIMS_ORGANISM = 1, sorted by NAME; an abandoned enumeration
        /// must still be disposed for the connection to close.
        /// </summary>
        public IEnumerable<Organism> GetLimsOrganisms()
        {
            const string sql = @"SELECT ID, TAXONOMY_NUM, NAME, COMMON_NAME
                    FROM ORGANISM
                    WHERE IS_LIMS_ORGANISM = 1
                    ORDER BY NAME";


            using (var connection = OpenConnection()) 
            {
                foreach (QualaraResultSet rs in QualaraDbHelper.SelectB(connection.Db, sql))
                {
                    NumId Id = rs.GetNumId("ID");
                    int taxNum = rs.GetInt32("TAXONOMY_NUM");
                    string name = rs.GetString("NAME");
                    string commonName = rs.GetString("COMMON_NAME");

                    yield return new Organism(Id, taxNum, name, commonName);
                }
            }
        }

        public Organism GetOrganismFromOrganismId(NumId organismId)
        {
            const string sql = @"SELECT TAXONOMY_NUM, NAME, COMMON_NAME
                    FROM ORGANISM 
                    WHERE ID = :organismId";

            using (var connection = OpenConnection()) {

                foreach (QualaraResultSet rs in QualaraDbHelper.SelectB(connection.Db, sql,
                    "organismId", organismId))
                {
                    int taxNum = rs.GetInt32("TAXONOMY_NUM");
                    string name = rs.GetString("NAME");
                    string commonName = rs.GetString("COMMON_NAME");

                    // Returning inside the loop takes the first row and leaves the using block,
                    // closing the connection; the ID in the result is the argument itself.
                    return new Organism(organismId, taxNum, name, commonName);
                }
            }
            return null;
        }

        public  Organism GetOrganismFromMapSetId(NumId mapSetId)
        {
            const string sql = @"SELECT ORGANISM_ID, TAXONOMY_NUM, NAME, COMMON_NAME
                    FROM MAP_SET
                    JOIN ORGANISM ON ID = ORGANISM_ID
                    WHERE MAP_SET_ID = :mapSetId";

            using (var connection = OpenConnection()) {

                foreach (QualaraResultSet rs in QualaraDbHelper.SelectB(connection.Db, sql,
                    "mapSetId", mapSetId))
                {
                    // The organism ID comes from the MAP_SET row, so the result identifies the
                    // organism that the map set points to.
                    NumId organismId = rs.GetNumId("ORGANISM_ID");
                    int taxNum = rs.GetInt32("TAXONOMY_NUM");
                    string name = rs.GetString("NAME");
                    string commonName = rs.GetString("COMMON_NAME");

                    return new Organism(organismId, taxNum, name, commonName);
                }
            }

            return null;
        }

        /// <summary>
        /// Despite the singular name, yields every organism sharing the taxonomy number, each
        /// carrying taxId as passed in.
        /// </summary>
        public  IEnumerable<Organism> GetOrganismFromTaxId(int taxId)
        {
            const string sql = @"SELECT ID, NAME, COMMON_NAME
                    FROM ORGANISM
                    WHERE TAXONOMY_NUM = :taxId";

            using (var connection = OpenConnection()) {

                foreach (QualaraResultSet rs in QualaraDbHelper.SelectB(connection.Db, sql,
                    "taxId", taxId))
                {
                    var id = rs.GetNumId("ID");
                    var name = rs.GetString("NAME");
                    var commonName = rs.GetString("COMMON_NAME");

                    yield return new Organism(id, taxId, name, commonName);
                }
            }
        }

        /// <summary>
        /// Insert new organisms into ORGANISM table
        /// </summary>
        /// <param name="organisms">list of organisms that has to be added to database</param>
        /// <returns> Number of rows inserted into ORGANISM table</returns>
        public  int InsertOrganisms(IEnumerable<Organism> organisms) {
            int i = 0;
            const string sql =
                @"INSERT 
                    INTO ORGANISM (ID, TAXONOMY_NUM, NAME, COMMON_NAME)
                    VALUES (ID_SEQ.NEXTVAL, :taxonomyId, :name, :commonName)";

            // Opens a writable connection and commits the rows, as InsertOrganism does.
            using (var connection = OpenConnection(false))
            {
                // Each organism is inserted with its own statement, and ID comes from
                // ID_SEQ.NEXTVAL, so any ID already on the Organism is not stored; i sums the row
                // counts that DmlB returns.
                foreach (Organism organism in organisms)
                    i += QualaraDbHelper.DmlB(connection.Db, sql, "taxonomyId", organism.TaxonomyId, "name", 
                        organism.Name, "commonName", organism.CommonName);

                // One commit covers all rows; an exception from any insert leaves this line
                // unreached.
                connection.Db.Commit();
            }
            return i;
        }

        /// <summary>
        ///  Insert new organism into ORGANISM table
        /// </summary>
        public  NumId InsertOrganism(NumId? organismId, NumId taxonomyId, string scientificName, string commonName, int? plantClassification)
        {
            string sql = null;
            NumId retVal = NumId.INVALID_ID;


            // Picks one of four statements: a given organismId is inserted as ID, otherwise the ID
            // column is omitted, and a given plantClassification fills DICOT. For example, a null
            // organismId with plantClassification 1 selects the third statement. Every variant
            // sets IS_LIMS_ORGANISM to 1 and returns the stored ID through the organismId out
            // parameter.
            if (organismId != null)
                sql = plantClassification != null ? 
                    @"INSERT INTO ORGANISM (ID, TAXONOMY_NUM, NAME, COMMON_NAME, DICOT, IS_LIMS_ORGANISM) VALUES(:organismId, :taxonomyId, :scientificName, :commonName, :plantClassification, 1) RETURNING ID INTO :organismId<numid,out>" : 
                    @"INSERT INTO ORGANISM (ID, TAXONOMY_NUM, NAME, COMMON_NAME, IS_LIMS_ORGANISM) VALUES(:organismId, :taxonomyId, :scientificName, :commonName, 1) RETURNING ID INTO :organismId<numid,out>" ;
            else
                sql = plantClassification != null ? 
                    @"INSERT INTO ORGANISM (TAXONOMY_NUM, NAME, COMMON_NAME, DICOT, IS_LIMS_ORGANISM) VALUES(:taxonomyId, :scientificName, :commonName, :plantClassification, 1) RETURNING ID INTO :organismId<numid,out>" : 
                    @"INSERT INTO ORGANISM (TAXONOMY_NUM, NAME, COMMON_NAME, IS_LIMS_ORGANISM) VALUES(:taxonomyId, :scientificName, :commonName, 1) RETURNING ID INTO :organismId<numid,out>" ;


            using (var connection = OpenConnection(false))
            {
                // The same full parameter list is passed for every variant, and the returned NumId
                // replaces the INVALID_ID default.
                retVal = connection.Db.InsertScalarB<NumId>(sql, "organismId", organismId, "taxonomyId", taxonomyId, "scientificName",
                scientificName, "commonName", commonName, "plantClassification", plantClassification);

                connection.Db.Commit();
            }

            return retVal;
        }
    }
}
