/*
 * Reads qualifier metadata and builds SQL for joining QUALIFIER_DISPLAY. Tab configuration comes
 * from QUALIFIER_TAB and QUALIFIER_TAB_MAP and is empty when either table is missing. Qualifier
 * rows from result sets the caller runs pass through CreateQualifierDbRecord and then
 * ReadQualifierDbRecords or its per-annotation twin, which keep one record per qualifier name and
 * let a table-specific row displace a general one. The public list methods then turn those records
 * into QualifierContent or MappingQualifier objects. GetQualifierInfos queries display settings
 * itself, filters by table only when QUAL_TABLE exists, and resolves duplicate names by the same
 * preference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Db;
using NorveRel.Common;
using NorveRel.CommonModels;
using NorveRel.Qualifier;
using JetBrains.Annotations;

namespace NorveRel
{
    public static class QualifierDb
    {
        public const string QualifierDisplayTableName = "QUALIFIER_DISPLAY";

        public const string QualifierTabTableName = "QUALIFIER_TAB";

        public const string QualifierTabMapTableName = "QUALIFIER_TAB_MAP";
        /// <summary>
        /// True only when both tab tables exist; GetTabsInfo reads nothing otherwise.
        /// </summary>
        public static bool QualifierTabTablesExist(QualaraDb db) => QualaraDbHelper.TablesExist(db, QualifierTabTableName, QualifierTabMapTableName);

        public static QualifierTabConfig GetTabsInfo(QualaraDb db)
        {
            var tabList = new List<QualifierTabInfo>();
            var tabMapList = new List<QualifierTabMapping>();

            if (QualifierTabTablesExist(db))
            {
                using (QualaraResultSet tabRs = QualaraDbHelper.SelectB(db,
                    @"select * from QUALIFIER_TAB"))
                {
                    foreach (QualaraResultSet rs in tabRs)
                    {
                        tabList.Add(new QualifierTabInfo
                        {
                            TabId = rs.GetNumId("qual_tab_id"),
                            Label = rs.GetString("label"),
                            Description = rs.GetString("description")
                        });
                    }
                }

                using (QualaraResultSet mapRs = QualaraDbHelper.SelectB(db,
                    @"select * from QUALIFIER_TAB_MAP"))
                {
                    foreach (QualaraResultSet rs in mapRs)
                    {
                        QualifierTables? table = null;

                        // A null, empty or unrecognised qual_table leaves the mapping's table null
                        // instead of throwing.
                        if (Enum.TryParse(rs.GetString("qual_table"), out QualifierTables t))
                            table = t;
                        // A null order_no becomes 0 through GetValueOrDefault.
                        tabMapList.Add(new QualifierTabMapping
                        {
                            TabId = rs.GetNumIdNullable("qual_tab_id"),
                            QualifierName = rs.GetString("qual_name"),
                            MapSetId = rs.GetNumIdNullable("map_set_id"),
                            QualifierTable = table,
                            OrderInTab = rs.GetInt32Nullable("order_no").GetValueOrDefault()
                        });
                    }
                }
            }

            return new QualifierTabConfig
            {
                Tabs = tabList.ToDictionary(t => t.TabId),
                TabMappings = tabMapList
            };


        }

        public static bool QualifierDisplayQualTableExists(QualaraDb db) =>
            QualaraDbHelper.ColumnsExist(db, QualifierDisplayTableName, "QUAL_TABLE");

        /// <summary>
        /// Probes for the QUAL_TABLE column on every call and includes the table check only when
        /// that column exists, so the SQL works on schemas without it.
        /// </summary>
        public static string JoinQualifierDisplay(QualaraDb db, string mainTableJoinField,
            QualifierTables mainTable, string qualDispAlias = "qd") =>
            JoinQualifierDisplay(mainTableJoinField, mainTable, qualDispAlias,
                QualifierDisplayQualTableExists(db));

        public static string JoinQualifierDisplay(string mainTableJoinField, QualifierTables mainTable, string qualDispAlias = "qd", bool includeQualTableCheck = true)
        {
            string tableAlias = qualDispAlias;

            // Appends a dot to a non-empty alias, so columns are qualified as qd.qual_name; an
            // empty alias leaves them unqualified.
            if (!string.IsNullOrEmpty(tableAlias) && !tableAlias.EndsWith("."))
                tableAlias += ".";
            // For example, join field f.name, a mainTable value named X and alias qd give " left
            // join QUALIFIER_DISPLAY qd on (f.name = qd.qual_name and(qd.qual_table is null or
            // qd.qual_table = 'X')) "; the enum's name is inserted as text, and without the check
            // the clause closes right after qual_name.
            return " left join QUALIFIER_DISPLAY " + qualDispAlias 
                                                   + " on (" + mainTableJoinField + " = " + tableAlias + "qual_name" 
                                                   + (includeQualTableCheck ? $" and({tableAlias}qual_table is null or {tableAlias}qual_table = '{mainTable}')) " : ") ");
        }

        /// <summary>
        /// Holds one qualifier row; MappingId is INVALID_ID when the result set has no mapping_id
        /// column, and DisplayNameFilter is the parsed qual_table, null for a general row.
        /// </summary>
        public class QualifierDbRecord
        {
            public string Name { get; set; }
            public string DisplayName { get; set; }
            public string Value { get; set; }


            public NumId MappingId { get; set; }
            public QualifierTables? DisplayNameFilter { get; set; }

            public QualifierContent CreateQualifierContent() => new QualifierContent(Name, Value, DisplayName);
            public MappingQualifier CreateMappingQualifier() => new MappingQualifier(Name, Value, DisplayName, MappingId);
        }

        public static IList<QualifierContent> GetQualifiersList(IEnumerable<QualaraResultSet> dbResults)
        {
            var qualifierDbRecords = ReadQualifierDbRecords(dbResults);
            var qualifierContents = new Dictionary<string, QualifierContent>();

            foreach (QualifierDbRecord recordDb in qualifierDbRecords)
            {
                // Records arrive already unique by name from ReadQualifierDbRecords, so this check
                // only guards the dictionary insert; the first record per name wins.
                if (qualifierContents.TryGetValue(recordDb.Name, out _))
                    continue;
                qualifierContents[recordDb.Name] = recordDb.CreateQualifierContent();
            }

            return qualifierContents.Values.ToList();
        }

        /// <summary>
        ///  Returns a dictionary where the keys are the annotation ids of features, and the values are a list of qualifiers for an feature
        /// </summary>
        /// <param name="dbResults"></param>
        /// <param name="annotIds">List of annotation ids of features</param>
        /// <returns></returns>
        public static IDictionary<NumId, List<QualifierContent>>
            GetQualifiersListPerAnnotId(IEnumerable<QualaraResultSet> dbResults, IList<NumId> annotIds)
        {
            var qualifierDbRecords = ReadQualifierDbRecordsPerAnnotId(dbResults,annotIds);
            var retVal = new Dictionary<NumId, List<QualifierContent>>();

            foreach (NumId annotId in annotIds)
            {
                // ReadQualifierDbRecordsPerAnnotId seeds a list for every id, so this lookup
                // cannot miss, and an id with no rows yields an empty list.
                var dbRecords = qualifierDbRecords[annotId];
                var qualifierContents = new Dictionary<string, QualifierContent>();

                foreach (QualifierDbRecord recordDb in dbRecords)
                {
                    if (qualifierContents.TryGetValue(recordDb.Name, out _))
                        continue;
                    qualifierContents[recordDb.Name] = recordDb.CreateQualifierContent();
                }

                retVal[annotId] = qualifierContents.Values.ToList();
            }

            return retVal;
        }
        


        /// <summary>
        /// Uses the same deduplication as GetQualifiersList, but each result also carries the
        /// mapping id, which is INVALID_ID unless the rows have a mapping_id column.
        /// </summary>
        public static IList<MappingQualifier> GetMappingQualifiersList(IEnumerable<QualaraResultSet> dbResults)
        {
            var qualifierDbRecords = ReadQualifierDbRecords(dbResults);
            var retVal = new Dictionary<string, MappingQualifier>();

            foreach (QualifierDbRecord recordDb in qualifierDbRecords)
            {

                if (retVal.TryGetValue(recordDb.Name, out _))
                    continue;
                retVal[recordDb.Name] = recordDb.CreateMappingQualifier();
            }

            return retVal.Values.ToList();
        }

        private static QualifierDbRecord CreateQualifierDbRecord(QualaraResultSet rs, bool withMappingId = false)
        {
            QualifierTables? qualTableFilter = null;

            // Parses qual_table into the filter; a value that is null or not an enum name makes
            // the record general.
            if (Enum.TryParse(rs.GetString("qual_table"), out QualifierTables t))
                qualTableFilter = t;

            return new QualifierDbRecord
            {
                Name = rs.GetString("qual_name"),
                Value = rs.GetString("qual_value"),
                DisplayName = rs.GetString("display_text"),
                MappingId = withMappingId ? rs.GetNumId("mapping_id") : NumId.INVALID_ID,
                DisplayNameFilter = qualTableFilter
            };
        }

        private static IList<QualifierDbRecord> ReadQualifierDbRecords(IEnumerable<QualaraResultSet> dbResults)
        {
            // Whether mapping_id exists is checked once, on the first row, and applied to every
            // later row of the same results.
            bool? withMappingId = null;
            List<QualifierDbRecord> retVal = new List<QualifierDbRecord>();

            foreach (QualaraResultSet rs in dbResults)
            {
                if (withMappingId == null)
                    withMappingId = rs.HasColumn("mapping_id");

                QualifierDbRecord newRecord = CreateQualifierDbRecord(rs, withMappingId.Value);

                // Finds an earlier record of the same name by scanning the list, so each row costs
                // a pass over the records kept so far.
                int oldIndex = retVal.FindIndex(x => x.Name == newRecord.Name);

                //a qualifier is specific to a table
                if (newRecord.DisplayNameFilter != null)
                {
                    // new qualifier is specific to a table
                    // if an getOverview qualifier overview was here remove it to include only the table specific one
                    if (oldIndex != -1)
                    {
                        // For example, rows color(general) then color(table X) leave only the
                        // table X record; a second table-specific row with the same name replaces
                        // the first, and the replacement moves to the end of the list.
                        retVal.RemoveAt(oldIndex);
                    }
                    retVal.Add(newRecord);
                }
                else // new qualifier is general(or getOverview)
                {
                    // A general row is kept only when no record of that name exists yet, so in the
                    // order color(table X) then color(general) the general row is dropped.
                    if (oldIndex == -1)
                        retVal.Add(newRecord);
                }
            }
            return retVal;
        }

        
        /// <summary>
        /// Reads the qualifier db records and groups them by the annotation ids (of features)
        /// </summary>
        /// <param name="dbResults">The database results.</param>
        /// <param name="annotIds">The annotation ids to create groupings for</param>
        /// <returns>a Dictionary representing the Anot ids and their linked qualifier Db Records</returns>
        private static IDictionary<NumId, List<QualifierDbRecord>>
            ReadQualifierDbRecordsPerAnnotId(IEnumerable<QualaraResultSet> dbResults, IList<NumId> annotIds)
        {
            bool? withMappingId = null;
            Dictionary<NumId, List<QualifierDbRecord>> retVal = new Dictionary<NumId, List<QualifierDbRecord>>();

            foreach (NumId annotId in annotIds)
            {
                // Seeding a list per requested id lets callers index the result for every id, even
                // those with no rows.
                retVal[annotId] = new List<QualifierDbRecord>();
            }

            foreach (QualaraResultSet rs in dbResults)
            {
                if (withMappingId == null)
                    withMappingId = rs.HasColumn("mapping_id");

                NumId annotId = rs.GetNumId("annot_id");

                // A row whose annot_id is not among annotIds makes this indexer throw
                // KeyNotFoundException.
                List<QualifierDbRecord> qualifierRecordsForCurrentAnnotId = retVal[annotId];

                QualifierDbRecord newRecord = CreateQualifierDbRecord(rs, withMappingId.Value);
                // The same-name preference as in ReadQualifierDbRecords applies, but only within
                // this row's annotation id.
                int oldIndex = qualifierRecordsForCurrentAnnotId.FindIndex(x => x.Name == newRecord.Name);

                //a qualifier is specific to a table
                if (newRecord.DisplayNameFilter != null)
                {
                    // new qualifier is specific to a table
                    // if an getOverview qualifier overview was here remove it to include only the table specific one
                    if (oldIndex != -1)
                    {
                        qualifierRecordsForCurrentAnnotId.RemoveAt(oldIndex);
                    }
                    qualifierRecordsForCurrentAnnotId.Add(newRecord);
                }
                else // new qualifier is general(or getOverview)
                {
                    if (oldIndex == -1)
                        qualifierRecordsForCurrentAnnotId.Add(newRecord);
                }
            }
            return retVal;
        }

        public static IDictionary<string, QualifierInfo> GetQualifierInfos(QualaraDb db, IList<string> qualNames, QualifierTables? filterType = null)
        {
            // distinct drops identical rows, but a name can still appear once generally and once
            // per table, which the loop below resolves.
            string sql = "select distinct qual_name, display_name, is_shown_first, data_type, value_format";

            string fromAndWhereClause = @" from qualifier_display qd where (qual_name in (:qualNames<list(string)>))";

            // The table filter is used only when a filterType is given and QUAL_TABLE exists;
            // filterType is inserted by its enum name.
            if (filterType != null && QualifierDisplayQualTableExists(db))
            {
                sql += ", qual_table";
                fromAndWhereClause += $" AND (qual_table is null or qual_table = '{filterType}')";
            }
            else
            {
                // Selecting null under the same alias keeps the column present, since
                // CollectQualifierInfos is called with getQualTable true.
                sql += ", null as qual_table";
            }

            IList<QualifierInfo> data;
            using (QualaraResultSet rs = db.SelectB(sql + fromAndWhereClause,
                "qualNames", qualNames))
            {
                data = CollectQualifierInfos(rs, true);
            }



            var info = new Dictionary<string, QualifierInfo>();

            foreach (QualifierInfo qualInfo in data)
            {
                string qualName = qualInfo.Name;

                //if filter do not use the non specific display info
                if (info.TryGetValue(qualName, out QualifierInfo oldInfo))
                {
                    if (oldInfo.QualifierType != null)
                        continue;
                }

                info[qualName] = qualInfo;
            }

            return info;
        }

        /// <summary>
        /// Advances rs itself, so the result set is consumed; qual_table is read only when
        /// getQualTable is true, because of the short-circuit &amp;&amp;, so results lacking that
        /// column need false.
        /// </summary>
        public static IList<QualifierInfo> CollectQualifierInfos(QualaraResultSet rs, bool getQualTable = false)
        {
            var keyType = new Dictionary<string, Type>();
            var retVal = new List<QualifierInfo>();

            while (rs.NextRow())
            {
                

                string dataTypeName = rs.GetString("data_type");

                Type dataTypeFromDb;

                if (!string.IsNullOrEmpty(dataTypeName))
                {
                    // Each distinct data_type string is parsed once and cached, including when
                    // parsing yields null.
                    if (!keyType.TryGetValue(dataTypeName, out dataTypeFromDb))
                    {
                        dataTypeFromDb = QueryUtils.ParseTypeNameSafe(dataTypeName, null);
                        keyType[dataTypeName] = dataTypeFromDb;
                    }
                }
                else
                {
                    // An empty or null data_type gives a null DataType without parsing.
                    dataTypeFromDb = null;
                }

                
                QualifierTables? TableType = null;

                if (getQualTable && Enum.TryParse(rs.GetString("qual_table"), out QualifierTables t))
                    TableType = t;

                retVal.Add(new QualifierInfo
                {
                    Name = rs.GetString("qual_name"),
                    Label = rs.GetString("display_name"),
                    IsVisible = rs.GetBooleanNullable("is_shown_first") ?? true,
                    DataType = dataTypeFromDb,
                    ValueFormat = rs.GetString("value_format"),
                    QualifierType = TableType,
                });
            }
            return retVal;
        }
    }
}
