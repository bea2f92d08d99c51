/*
 * Fetches the qualifiers attached to mappings, either those of one QTL or those of one marker, as
 * MappingQualifier lists. Both methods build the same select over mk_mapping and mapping_qualifier
 * plus a display-name join supplied by QualifierDb. They differ only in the where clause and its
 * bind variable, and both leave row conversion to QualifierDb.GetMappingQualifiersList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Db;
using NorveRel.CommonModels;

namespace NorveRel.Mappings
{
    public static class MappingsQualifierDb
    {
        public static IList<MappingQualifier> GetQtlMappingQualifiers(QualaraDb crsDb, NumId qtlId)
        {
            // The null check runs before the SQL is built because JoinQualifierDisplay also takes
            // crsDb.
            if (crsDb == null)
                throw new ArgumentNullException(nameof(crsDb));

            // nvl gives display_text the raw qual_name whenever the joined display_name is null.
            string sql = @"select mq.qual_name, nvl(qd.display_name,mq.qual_name) as display_text, mq.qual_value, mm.mapping_id, qd.qual_table " +
                               @" from mk_mapping mm " +
                               @" inner join mapping_qualifier mq on mm.mapping_id=mq.mapping_id " +
                               QualifierDb.JoinQualifierDisplay(crsDb, "mq.qual_name", NorveRel.Common.QualifierTables.MAPPING_QUALIFIER, "qd") +
                               @" where mm.qtl_id=:qtlId ";

            // The bind name passed here has to match :qtlId in the SQL, and the return value is
            // computed before the using block disposes the reader.
            using (var dataReader = QualaraDbHelper.SelectB(crsDb, sql, "qtlId", qtlId))
            {
                return QualifierDb.GetMappingQualifiersList(dataReader);
            }
        }

        public static IList<MappingQualifier> GetMarkerMappingQualifiers(QualaraDb crsDb, NumId markerId)
        {
            if (crsDb == null)
                throw new ArgumentNullException(nameof(crsDb));

            string sql =
                @"select mq.qual_name, nvl(qd.display_name,mq.qual_name) as display_text, mq.qual_value, mm.mapping_id, qd.qual_table " +
                @" from mk_mapping mm" +
                @" inner join mapping_qualifier mq on mm.mapping_id = mq.mapping_id " +
                QualifierDb.JoinQualifierDisplay(crsDb, "mq.qual_name", NorveRel.Common.QualifierTables.MAPPING_QUALIFIER, "qd") +
                @" where mm.marker_id = :markerId";

            // Binds by name to :markerId, following the same read-then-dispose order as the QTL
            // version.
            using (var dataReader = QualaraDbHelper.SelectB(crsDb, sql, "markerId", markerId))
            {
                return QualifierDb.GetMappingQualifiersList(dataReader);
            }
        }
    }
}
