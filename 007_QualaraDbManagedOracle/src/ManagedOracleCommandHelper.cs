/*
 * Adapts the generic command layer to the managed Oracle driver. It sets provider limits,
 * configures OracleCommand binding and fetch sizes, and maps .NET values and type names onto
 * Oracle parameter types. It also builds or rewrites SQL text: PL/SQL blocks for bulk inserts and
 * batches, ROWNUM paging, LISTAGG and PARALLEL hints. Two operations go through global temporary
 * tables created on demand by CreateTemporaryTable. GenerateIds fills one with sequence values,
 * and SelectBatchBlobs packs the LOBs of all matching rows into one aggregated blob that
 * ReadBlobLong helps decode. Both run a PL/SQL script on the QualaraDb and then select the
 * temporary table on that same db.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

using Qualara.Collections.Generic;
using Qualara.Exceptions;
using Qualara.IO;

using Oracle.ManagedDataAccess.Client;

namespace Qualara.Db.ManagedOracle
{
    [Export(typeof(IQualaraDbCommandHelper))]
    public sealed class ManagedOracleCommandHelper : IQualaraDbArrayBindCommandHelper, IQualaraDbFetchSizeCommandHelper
    {
        /// <summary>
        /// Maps lowercase type names to OracleDbType for SetParameterType. The dictionary uses the
        /// default case-sensitive comparer, so "BLOB" matches nothing and the parameter type is
        /// left unchanged.
        /// </summary>
        private static readonly IDictionary<string, OracleDbType> TYPE_STRING_MAP = new Dictionary<string, OracleDbType>
        {
            { "bfile", OracleDbType.BFile },
            { "blob", OracleDbType.Blob },
            { "clob", OracleDbType.Clob },
            { "date", OracleDbType.Date },
            { "xml", OracleDbType.XmlType },
            { "nvarchar", OracleDbType.NVarchar2 },
            { "nvarchar2", OracleDbType.NVarchar2 }
        };

        private const string OPEN_HINT = "/*+";
        private const string CLOSE_HINT = "*/";
        private const string PARALLEL = "PARALLEL";
        private const string SELECT = "SELECT";
        /// <summary>
        /// Its length plus one sets the fixed field size that ReadBlobLong reads for each number.
        /// The same mask is written literally into the PL/SQL in SelectBatchBlobs, so the two must
        /// change together.
        /// </summary>
        private const string HEX_FORMAT = "XXXXXXXXXX";

        public string ProviderName => "Oracle.ManagedDataAccess.Client";

        public int MaxSqlQueryLength => 64 * 1024;

        public int MaxSqlQueryByteSize => 10 * 1024 * 1024;

        /// <summary>
        /// Oracle rejects IN lists of more than 1000 expressions, and MaxInClauseCount reuses this
        /// limit.
        /// </summary>
        public int MaxTermsCount => 1000;

        public int MaxInClauseCount => MaxTermsCount;

        public int MaxSqlCommandsCount => 1024;

        public bool EmbedSqlLiteralsInBulkOps
        {
            get { return false; }
        }

        public string GetForeignKeyExistsQuery()
        {
            // Both names are compared in lower case, so the tableName and fkName parameters only
            // match when passed in lower case.
            return "select constraint_name from user_constraints where lower(table_name)=:tableName and lower(constraint_name)=:fkName";
        }

        public string GetDropFkQuery(string tableName, string fkName)
        {
            return "alter table " + tableName + " drop constraint " + fkName;
        }

        public bool SupportsParallelCursors => true;

        public bool SupportsFastNestedQuery => true;

        /// <summary>
        /// Named binding matches parameters to the :name placeholders rather than to their
        /// position. GetTablesExistQuery depends on this, since it repeats :tableNames four times.
        /// </summary>
        public void Setup(DbCommand command)
        {
            ((OracleCommand)command).BindByName = true;
        }

        public void SetOptions(DbCommand command, CommandOptions options)
        {
            // Unlike the other setters, which cast directly, this one reports a wrong command type
            // as a QualaraException.
            if (!(command is OracleCommand oracleCommand))
            {
                throw new QualaraException("Command should be OracleCommand");
            }

            // A null timeout becomes 0, which for ADO.NET commands means no limit. A null fetch
            // size falls back to 131072 bytes.
            oracleCommand.CommandTimeout = options.Timeout ?? 0;
            oracleCommand.FetchSize = options.FetchSize ?? 131072;
            // The LOB fetch size is only changed when a value is given, so an earlier setting on
            // the command survives. The LONG fetch size is always overwritten, with 0 when absent.
            if (options.InitialLobFetchSize.HasValue)
            {
                oracleCommand.InitialLOBFetchSize = options.InitialLobFetchSize.Value;
            }

            oracleCommand.InitialLONGFetchSize = options.InitialLongFetchSize ?? 0;
        }

        public void SetArrayBindCount(DbCommand command, int arrayBindCount)
        {
            ((OracleCommand)command).ArrayBindCount = arrayBindCount;
        }

        public void SetFetchSize(DbCommand command, int fetchSize)
        {
            var oracleCommand = (OracleCommand)command;
            oracleCommand.FetchSize = fetchSize;
            // workaround for the Oracle driver bug: https://stackoverflow.com/questions/6183829/odp-net-oraclecommand-fetchsize-doesnt-seem-to-work
            oracleCommand.InitialLONGFetchSize = -1;
        }

        /// <summary>
        /// Returns the requested names that exist as tables or views, or as the user's synonyms
        /// resolving to a table or view in all_tables or all_views. A name matching several
        /// branches appears once per branch.
        /// </summary>
        public string GetTablesExistQuery()
        {
            return @"
            select table_name from user_tables
               where table_name in (:tableNames<list(string)>)
            union all
            select view_name as table_name from user_views
               where view_name in (:tableNames<list(string)>)
            union all
            select s.synonym_name as table_name from user_synonyms s
               join all_tables t on t.table_name = s.table_name and t.owner = s.table_owner
               where s.synonym_name in (:tableNames<list(string)>)
            union all
            select s.synonym_name as table_name from user_synonyms s
               join all_views v on v.view_name = s.table_name and v.owner = s.table_owner
               where s.synonym_name in (:tableNames<list(string)>)";
        }

        /// <summary>
        /// Returns no row when the table or column is unknown; matching is against the names as
        /// stored in user_tab_columns.
        /// </summary>
        public string GetColumnLengthQuery()
        {
            return @"select char_length from user_tab_columns 
                  where table_name = :tableName and column_name = :columnName";
        }

        /// <summary>
        /// Each lineValues entry is appended directly after VALUES, so it must already be a
        /// parenthesised value list such as "(1, 'a')". The result is always one anonymous BEGIN
        /// ... END; block.
        /// </summary>
        public string BuildSqlBulkInsert(string tableName, string fieldsString, IList<string> lineValues)
        {
            StringBuilder sb = new StringBuilder();
            // If any row mentions NEXTVAL, each row gets its own INSERT. In an INSERT ALL driven
            // by one dual row, Oracle evaluates NEXTVAL once, so every INTO clause would receive
            // the same value.
            if (lineValues.Any(s => s.IndexOf("NEXTVAL", StringComparison.OrdinalIgnoreCase) > 0))
            {
                sb.AppendLine("BEGIN");
                for (int i = 0; i < lineValues.Count; i++)
                {
                    sb.AppendLine("INSERT INTO " + tableName + " " + fieldsString + " VALUES " + lineValues[i] + ";");
                }

                sb.Append("END;");
            }
            else
            {
                // INSERT ALL needs a trailing subquery. SELECT * FROM dual returns exactly one
                // row, so each INTO clause inserts once.
                sb.AppendLine("BEGIN INSERT ALL");
                for (int i = 0; i < lineValues.Count; i++)
                {
                    sb.AppendLine(" INTO " + tableName + " " + fieldsString + " VALUES " + lineValues[i]);
                }

                sb.AppendLine("SELECT * FROM dual;")
                            .Append("END;");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Trailing blanks, tabs, newlines and semicolons are stripped before a single semicolon is
        /// added. For example, "delete from t;\n" and "delete from t" both become "delete from t;".
        /// </summary>
        public string BuildSqlMultiCommand(IList<string> commands)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("BEGIN");
            foreach (var command in commands)
            {
                sb.AppendLine(command.TrimEnd(' ', '\t', ';', '\n', '\r') + ";");
            }

            sb.Append("END;");
            return sb.ToString();
        }

        public string ApplyParallelHint(string command)
        {
            int openIndex = command.IndexOf(OPEN_HINT, StringComparison.InvariantCultureIgnoreCase);
            if (openIndex >= 0)
            {
                int innerStart = openIndex + OPEN_HINT.Length;
                int closeIndex = command.IndexOf(CLOSE_HINT, innerStart, StringComparison.InvariantCultureIgnoreCase);
                if (closeIndex >= 0)
                {
                    string innerComment = command.Substring(innerStart, closeIndex - innerStart);
                    // PARALLEL appearing anywhere inside the hint, in any case, returns the
                    // command unchanged.
                    if (innerComment.IndexOf(PARALLEL, StringComparison.InvariantCultureIgnoreCase) >= 0)
                    {
                        return command;
                    }

                    return command.Substring(0, innerStart) + " PARALLEL" + (innerComment.StartsWith(" ") ? "" : " ") + innerComment + command.Substring(closeIndex);
                }
            }

            int selectIndex = command.IndexOf(SELECT, StringComparison.InvariantCultureIgnoreCase);
            if (selectIndex >= 0)
            {
                int innerStart = selectIndex + SELECT.Length;
                string innerVal = command.Substring(innerStart);
                return command.Substring(0, innerStart) + " /*+ PARALLEL */" + (innerVal.StartsWith(" ") ? "" : " ") + innerVal;
            }

            return command;
        }

        public string ReplaceBitFunctions(string command)
        {
            return command;
        }

        public string ReplaceGroupConcat(string command)
        {
            // Only the first argument is used, as both the aggregated value and the sort key.
            // GROUP_CONCAT(name) becomes LISTAGG(name, ',') WITHIN GROUP (ORDER BY name).
            return SqlHelper.TranslateFunction(command, "GROUP_CONCAT", (args) => "LISTAGG(" + args?.FirstOrDefault() + ", ',') WITHIN GROUP (ORDER BY " + args?.FirstOrDefault() + ")");
        }

        /// <summary>
        /// ROWNUM is assigned as rows are produced, so a lower bound needs an outer query over a
        /// captured row number. With rowCount "10" and rowOffset "20", the inner query keeps rownum
        /// &lt;= 10 + 20 = 30 and the outer one keeps qualara_rownum &gt; 20, giving rows 21 to 30.
        /// A null or empty offset needs only one wrapper.
        /// </summary>
        public string TranslateLimitClause(string baseQuery, string rowCount, string rowOffset)
        {
            if (string.IsNullOrEmpty(rowOffset))
            {
                return "select * from (\n" + baseQuery + "\n) where rownum <= " + rowCount;
            }

            return string.Format("select * from (select qualara_query.*, rownum as qualara_rownum from (\n{0}\n) qualara_query where rownum <= {1} + {2}) where qualara_rownum > {2}", baseQuery, rowCount, rowOffset);
        }

        /// <summary>
        /// The table is created with ON COMMIT DELETE ROWS, so rows a script writes there are only
        /// readable until the transaction commits.
        /// </summary>
        public static void CreateTemporaryTable(QualaraDb db, string tableName, string body)
        {
            if (!QualaraDbHelper.TablesExist(db, tableName))
            {
                // The block checks user_tables again before EXECUTE IMMEDIATE, so a table created
                // after the first TablesExist check is not created a second time.
                string cmd = @"declare 
  cnt integer;
BEGIN
    select count(1) into cnt from user_tables where table_name = '" + tableName + @"'; 
    if (cnt = 0) then
      execute immediate 'create global temporary table " + tableName + " (" + body + ") on commit delete rows';" + @"
    end if;
END;";
                db.ExecuteScript(cmd);
                // Records the table in the command text cache so later TablesExist calls can skip
                // the database lookup.
                db.CommandTextCache?.SetTablesExist(new[] { tableName }, new[] { tableName });
            }
        }

        /// <summary>
        /// For sequence ORDER_SEQ and count 3, this empties ORDER_SEQ_ID_T, inserts three NEXTVAL
        /// values in a PL/SQL loop and reads them back. A count of 0 runs no loop iterations and
        /// returns an empty set.
        /// </summary>
        public IList<NumId> GenerateIds(QualaraDb db, string seqName, int count)
        {
            string tmpTableName = seqName + "_ID_T";
            CreateTemporaryTable(db, tmpTableName, "id_value number(20)");
            string scriptCommand = $@"begin
    delete from {tmpTableName};
    FOR i IN 1 .. {count}
    LOOP
      insert into {tmpTableName} (id_value) values ({seqName}.nextval);
    END LOOP;
end;  ";
            // The select that follows depends on these rows still being present, which an
            // on-commit-delete table only guarantees until the next commit.
            db.DmlB(scriptCommand);

            var result = new LinkedSet<NumId>(count);
            using (QualaraResultSet rs = db.SelectB("select id_value from " + tmpTableName))
            {
                while (rs.NextRow())
                {
                    NumId id = rs.GetNumId(0);
                    // A zero id or a value TryAdd rejects as already present aborts the whole
                    // call, rather than being skipped.
                    if (id.Value == 0)
                    {
                        throw new CrsDbException("Got 0 as id value in sequence " + seqName + ", this is most likely due to an Oracle bug");
                    }

                    if (!result.TryAdd(id))
                    {
                        throw new CrsDbException($"Duplicate id {id} found !");
                    }
                }
            }

            return result;
        }

        #region Lob

        public bool CanSelectBatchBlobs => true;

        /// <summary>
        /// Fetches all matching rows' LOBs in one round trip. A PL/SQL loop appends, per row, the
        /// key as a hex field, then for each LOB column either its length in hex followed by its
        /// bytes, or a zero field when null. Everything goes into one temporary blob stored in
        /// lob_aggregate. The client reads that blob back and decodes it with ReadBlobLong. Each
        /// key maps to an array with one entry per lobColumns item, in the same order.
        /// </summary>
        public IDictionary<NumId, IList<byte[]>> SelectBatchBlobs(QualaraDb db, string tableName, string primaryKeyColumn, IList<string> lobColumns,
            string whereClauseLiteral)
        {
            // lob_aggregate is shared by every call; the script empties it before inserting its
            // single aggregated row.
            CreateTemporaryTable(db, "lob_aggregate", "agg_block blob");

            StringBuilder scriptCommand = new StringBuilder();
            scriptCommand.Append(@"declare
  agg_blob blob;
begin
  dbms_lob.createtemporary(agg_blob, true);
  for rs in (select ");
            scriptCommand.Append(primaryKeyColumn);
            foreach (var lobColumn in lobColumns)
            {
                scriptCommand.Append(", ");
                scriptCommand.Append(lobColumn);
                scriptCommand.Append(", length(").Append(lobColumn).Append(") len_").Append(lobColumn);
            }

            scriptCommand.Append(" from ").Append(tableName);
            scriptCommand.Append(" where ").Append(whereClauseLiteral).AppendLine(")");
            scriptCommand.AppendLine("loop");
            // The key is formatted with the hex mask, so it must be a numeric column. The decoder
            // turns it into a NumId.
            scriptCommand.AppendFormat("      dbms_lob.append(agg_blob, utl_raw.cast_to_raw(to_char(rs.{0}, 'XXXXXXXXXX')));", primaryKeyColumn).AppendLine();
            foreach (var lobColumn in lobColumns)
            {
                scriptCommand.Append("    if rs.").Append(lobColumn).AppendLine(" is not null then");
                scriptCommand.AppendFormat("      dbms_lob.append(agg_blob, utl_raw.cast_to_raw(to_char(rs.{0}, 'XXXXXXXXXX')));", "len_" + lobColumn).AppendLine();
                scriptCommand.Append("      dbms_lob.append(agg_blob, rs.").Append(lobColumn).AppendLine(");");
                scriptCommand.AppendLine("    else");
                // A null LOB writes only a zero length field and no bytes.
                scriptCommand.AppendLine("      dbms_lob.append(agg_blob, utl_raw.cast_to_raw(to_char(0, 'XXXXXXXXXX')));");
                scriptCommand.AppendLine("    end if;");
            }

            scriptCommand.Append(@"  end loop; 
    delete from lob_aggregate;
    insert into lob_aggregate(agg_block) values (agg_blob);
end;");

            db.ExecuteScript(scriptCommand.ToString());

            var result = new Dictionary<NumId, IList<byte[]>>();
            // InitialLobFetchSize -1 makes the driver fetch the whole aggregated blob with the
            // row, which GetBytes then returns in full.
            using (QualaraResultSet rs = db.SelectB(new CommandOptions { InitialLobFetchSize = -1 }, "select agg_block from lob_aggregate"))
            {
                // Both a missing row and a null blob yield an empty dictionary.
                if (!rs.NextRow())
                {
                    return result;
                }

                var blobValue = rs.GetBytes(0);
                if (blobValue == null)
                {
                    return result;
                }

                // Read aggregated blobs
                using (MemoryStream ms = new MemoryStream(blobValue))
                {
                    var fixedBuffer = new byte[HEX_FORMAT.Length + 1];

                    // Decoding stops only when reading the next key field throws
                    // EndOfStreamException. An exception while reading a length or LOB data inside
                    // a row propagates.
                    while (true)
                    {
                        NumId id;
                        try
                        {
                            id = new NumId(ReadBlobLong(ms, fixedBuffer));
                        }
                        catch (EndOfStreamException)
                        {
                            break;
                        }

                        var blobs = new byte[lobColumns.Count][];
                        for (int i = 0; i < lobColumns.Count; i++)
                        {
                            var length = ReadBlobLong(ms, fixedBuffer);
                            // A zero length gives a null entry whether the LOB was null or empty,
                            // because in both cases the zero field is followed by no bytes.
                            if (length > 0)
                            {
                                var buffer = new byte[length];
                                ms.ReadBuffer(buffer, 0, -1);
                                blobs[i] = buffer;
                            }
                            else
                            {
                                blobs[i] = null;
                            }
                        }

                        // When two rows share a key, the later row replaces the earlier one.
                        result[id] = blobs;
                    }
                }
            }

            return result;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static long ReadBlobLong(MemoryStream ms, byte[] buf)
        {
            ms.ReadBuffer(buf, 0, -1);
            string numStr = Encoding.UTF8.GetString(buf).Trim();
            long id = long.Parse(numStr, NumberStyles.HexNumber);
            return id;
        }

        #endregion

        #region IQualaraDbArrayBindCommandHelper

        /// <summary>
        /// NumId binds as its Int64 value and bool as a fixed '1' or '0' character. Enums bind as
        /// their member name, not their number. Byte arrays become a blob through SetParameterType,
        /// and null becomes DBNull.Value. Any other value is assigned with the parameter's type
        /// left as it was. The enum branch checks for null itself because the null branch comes
        /// later.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetupParameter(DbParameter parameter, object value)
        {
            if (value is NumId)
            {
                parameter.DbType = DbType.Int64;
                parameter.Value = ((NumId)value).Value;
            }
            else if (value is bool)
            {
                parameter.DbType = DbType.AnsiStringFixedLength;
                parameter.Value = (bool)value ? '1' : '0';
            }
            else if (value != null && value.GetType().IsEnum)
            {
                parameter.DbType = DbType.AnsiString;
                parameter.Value = Enum.GetName(value.GetType(), value);
            }
            else if (value is char)
            {
                parameter.DbType = DbType.AnsiStringFixedLength;
                parameter.Value = value;
            }
            else if (value is byte[])
            {
                SetParameterType(parameter, "blob");
                parameter.Value = value;
            }
            else if (value == null)
            {
                parameter.Value = DBNull.Value;
            }
            else
            {
                parameter.Value = value;
            }
        }

        /// <summary>
        /// Names not found in TYPE_STRING_MAP are ignored. A match casts the parameter to
        /// OracleParameter to set OracleDbType.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetParameterType(DbParameter parameter, string parameterTypeName)
        {
            if (TYPE_STRING_MAP.TryGetValue(parameterTypeName, out OracleDbType oracleDbType))
            {
                ((OracleParameter)parameter).OracleDbType = oracleDbType;
            }
        }

        #endregion
    }
}
