/*
 * Supplies the MySQL-specific pieces that the shared database layer requests through its
 * command-helper interface: size limits, catalog-lookup SQL, statement builders and parameter
 * setup. Most members return fixed values or hand the command back unchanged. The builders only
 * concatenate strings, so callers must pass names and values that are already valid SQL text.
 * Bit-function and limit-clause rewriting are delegated to SqlHelper, while parameter setup maps
 * NumId, enums, chars and null onto ADO.NET types.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using System.ComponentModel.Composition;
using System.Runtime.CompilerServices;
using MySql.Data.MySqlClient;

namespace Qualara.Db.MySql {

  /// <summary>
  /// The MEF export lets a composition container pick up this class as the command helper for the
  /// MySQL provider.
  /// </summary>
  [Export(typeof(IQualaraDbCommandHelper))]
  public sealed class MySqlCommandHelper : IQualaraDbCommandHelper, IQualaraDbExtension {

    #region IQualaraDbExtension

    public string ProviderName {
      get { return "MySql.Data.MySqlClient"; }
    }

    #endregion

    #region Constants

    public int MaxSqlQueryLength {
      get { return 1024 * 1024; }
    }

    public int MaxSqlQueryByteSize {
      // Derived from the query length: 10 × 1,048,576 = 10,485,760 bytes.
      get { return 10 * MaxSqlQueryLength; }
    }

    public int MaxTermsCount {
      get { return 1024 * 1024; }
    }

    public int MaxInClauseCount {
      get { return 100000; }
    }

    public int MaxSqlCommandsCount {
      get { return 1024 * 10; }
    }

    #endregion

    #region Extended

    public bool EmbedSqlLiteralsInBulkOps {
      get { return true; }
    }

    #endregion

    #region SqlQueryTool

    public string GetForeignKeyExistsQuery() {
      return "select constraint_name from information_schema.key_column_usage where lower(table_name)=:tableName and lower(constraint_name)=:fkName and table_schema=database()";
    }

    public string GetDropFkQuery(string tableName, string fkName) {
      return "alter table " + tableName + " drop foreign key " + fkName;
    }

    public bool SupportsParallelCursors {
      get { return false; }
    }

    public bool SupportsFastNestedQuery {
      get { return false; }
    }

    public void Setup(DbCommand command) {
      // In ADO.NET, a CommandTimeout of 0 means the command may run without any time limit.
      command.CommandTimeout = 0;
    }

    public void SetOptions(DbCommand command, CommandOptions options) {
      // A null Timeout becomes 0 through GetValueOrDefault, which leaves the command with no time
      // limit, the same as Setup.
      command.CommandTimeout = options.Timeout.GetValueOrDefault();
    }

    #endregion

    #region SqlBuilder

    public string GetTablesExistQuery() {
      return "select upper(table_name) from information_schema.tables where upper(table_name) in (:tableNames<list(string)>) and table_schema = database()";
    }

    public string GetColumnLengthQuery() {
      return "select character_maximum_length from information_schema.columns \r\n" +
             "                  where upper(table_name) = :tableName and upper(column_name) = :columnName and table_schema = database()";
    }

    public string BuildSqlBulkInsert(string tableName, string fieldsString, IList<string> lineValues) {
      var sb = new StringBuilder();
      // The field list is appended verbatim, so it must already carry its parentheses; for table
      // "t", fields "(a, b)" and rows "(1,2)" and "(3,4)", the result is "INSERT INTO t\n   (a,
      // b)\nVALUES\n   (1,2),\n   (3,4)".
      sb.Append("INSERT INTO " + tableName + "\n   " + fieldsString + "\nVALUES\n");
      for (int i = 0; i < lineValues.Count; i++) {
        sb.Append((i == 0 ? "   " : ",\n   ") + lineValues[i]);
      }
      return sb.ToString();
    }

    public string BuildSqlMultiCommand(IList<string> commands) {
      var sb = new StringBuilder();
      foreach (var cmd in commands) {
        // Any trailing mix of blanks, semicolons and line breaks is stripped before a single ";"
        // is added, so "a;;\r\n" becomes "a;" and every statement ends with exactly one
        // terminator.
        sb.AppendLine(cmd.TrimEnd(' ', '\t', ';', '\n', '\r') + ";");
      }
      return sb.ToString();
    }

    public string ApplyParallelHint(string command) {
      return command;
    }

    public string ReplaceBitFunctions(string command) {
      // Each bitand call that SqlHelper finds is rewritten with MySQL's & operator, so
      // bitand(flags, 4) becomes (flags & 4); any other argument count throws.
      SqlHelper.FunctionTranslator translator = args => {
        if (args.Count != 2) {
          throw new InvalidOperationException("bitand function requires 2 arguments");
        }
        return "(" + args[0] + " & " + args[1] + ")";
      };
      return SqlHelper.TranslateFunction(command, "bitand", translator);
    }

    public string ReplaceGroupConcat(string command) {
      return command;
    }

    public string TranslateLimitClause(string baseQuery, string rowCount, string rowOffset) {
      return SqlHelper.TranslateMySqlLimitClause(baseQuery, rowCount, rowOffset);
    }

    #endregion

    #region SqlUpdateTool

    public IList<NumId> GenerateIds(QualaraDb db, string seqName, int count) {
      // Sequence-based id generation is not offered for this provider, so any call throws.
      throw new NotImplementedException("Not supported on MySQL");
    }

    #endregion

    #region SqlSelectTool

    public bool CanSelectBatchBlobs {
      get { return false; }
    }

    /// <summary>
    /// CanSelectBatchBlobs returns false, and this method throws if it is called anyway.
    /// </summary>
    public IDictionary<NumId, IList<byte[]>> SelectBatchBlobs(QualaraDb db, string tableName, string primaryKeyColumn, IList<string> lobColumns, string whereClauseLiteral) {
      throw new NotImplementedException("Not supported on MySQL");
    }

    #endregion

    #region ParameterHelper

    /// <summary>
    /// Only "date" is mapped, and the lookup uses the default case-sensitive comparer, so "Date" is
    /// not matched.
    /// </summary>
    static readonly IDictionary<string, MySqlDbType> TYPE_STRING_MAP = new Dictionary<string, MySqlDbType>() {
      { "date", MySqlDbType.Date},
    };

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void SetupParameter(DbParameter parameter, object value) {
      // The string and enum branches come before the catch-all, and null is tested explicitly
      // because `is` checks are false for null. Strings keep whatever DbType the provider infers.
      if (value is NumId) {
        parameter.DbType = DbType.Int64;
        parameter.Value = ((NumId)value).Value;
      } else if (value is string) {
        parameter.Value = (string)value;
      } else if (value != null && value.GetType().IsEnum) {
        parameter.DbType = DbType.AnsiString;
        // For a value with no named member, such as a combined flag, Enum.GetName returns null.
        var enumName = Enum.GetName(value.GetType(), value);
        parameter.Value = enumName;
      } else if (value is char) {
        parameter.DbType = DbType.AnsiStringFixedLength;
        parameter.Value = value;
      } else if (value == null) {
        parameter.Value = DBNull.Value;
      } else {
        parameter.Value = value;
      }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void SetParameterType(DbParameter parameter, string parameterTypeName) {
      MySqlDbType myType;
      // Unknown type names leave the parameter unchanged. Known names cast it to MySqlParameter,
      // which throws if the parameter is of another type.
      if (TYPE_STRING_MAP.TryGetValue(parameterTypeName, out myType)) {
        ((MySqlParameter)parameter).MySqlDbType = myType;
      }
    }

    #endregion
  }
}
