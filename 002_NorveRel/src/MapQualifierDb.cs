/*
 * Reads the name and value qualifier pairs stored for one map, after first checking that the
 * map_qualifier table exists.
 */
using NorveRel.Qualifier;
using Qualara.Db;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Common;
using System.Data;

namespace NorveRel
{
    public static class MapQualifierDb
    {
        public static IList<QualifierContent> GetMapQualifier(QualaraDb crsDb, NumId mapId)
        {
            if (crsDb == null)
            {
                throw new ArgumentNullException("crsDb");
            }
            // Callers can tell a missing table, which gives null, from a map without qualifiers,
            // which gives an empty list.
            if (!CrsDbQualifierDao.MapQualifierExists(crsDb))
            {
                // It's a special case when we have to exclude the Map_Qualifiers if the table doesn't exist in the database.
                return null; // Intentional!!!
            }

            using (var rs = QualaraDbHelper.SelectB(crsDb, "select qual_name, qual_value from map_qualifier where map_id=:mapId",
                                          "mapId", mapId))
            {
                // ToList reads all rows before the result set is disposed; each row becomes one
                // QualifierContent.
                return rs.Cast<QualaraResultSet>().Select(rs1 => CreateMapQualifier(rs1)).ToList();
            }
        }

        private static QualifierContent CreateMapQualifier(QualaraResultSet rs)
        {
            if (rs == null)
            {
                throw new ArgumentNullException("rs");
            }

            return new QualifierContent(rs.GetString("qual_name"), rs.GetString("qual_value"));
        }
    }
}
