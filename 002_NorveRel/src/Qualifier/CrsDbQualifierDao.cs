/*
 * Answers qualifier queries from the database behind CrsDbDao. Each instance method opens a
 * read-only connection, passes its Db to one static query helper and returns that helper's result;
 * the using block disposes the connection once the result has been obtained, and no state is kept
 * between calls. MapQualifierExists instead takes an already open database and only checks whether
 * the MAP_QUALIFIER table exists.
 */
using System.Collections.Generic;
using System.Data.SQLite;

using Qualara.Db;

using NorveRel.CommonModels;
using NorveRel.Common;

namespace NorveRel.Qualifier
{
    public class CrsDbQualifierDao : CrsDbDao, IQualifierDao
    {
        public IList<OrganismConfigRow> LoadOrganismConfig()
        {
            using (var con = OpenConnection(readOnly: true))
            {
                return OrganismConfigDb.LoadAllQualifierLinks(con.Db);
            }
        }

        public QualifierTabConfig LoadQualifierTabsInfo()
        {
            using (var con = OpenConnection(readOnly: true))
            {
                return QualifierDb.GetTabsInfo(con.Db);
            }
        }

        public IList<QualifierContent> GetMapQualifiers(NumId mapId)
        {
            using (var con = OpenConnection(readOnly: true))
            {
                return MapQualifierDb.GetMapQualifier(con.Db, mapId);
            }
        }

        public IDictionary<string, QualifierInfo> GetQualifierInfos(IList<string> qualNames, QualifierTables? filterType)
        {
            using (var con = OpenConnection(readOnly: true))
            {
                return QualifierDb.GetQualifierInfos(con.Db, qualNames, filterType);
            }
        }

        public static bool MapQualifierExists(QualaraDb db)
        {
            return QualaraDbHelper.TablesExist(db, "MAP_QUALIFIER");
        }
    }
}
