/*
 * Gathers the provider-specific parts of SQL handling behind one interface. This covers preparing
 * commands and parameters, catalog queries returned as SQL text, capability flags and size limits,
 * and builders that merge inserts or commands into one statement. It also covers rewrites for
 * hints, bit functions, group concatenation and limit clauses, id generation from a sequence, and
 * batch reading of large objects.
 */
using System.Collections.Generic;
using System.Data.Common;

namespace Qualara.Db
{
    public interface IQualaraDbCommandHelper : IQualaraDbExtension
    {
        void Setup(DbCommand command);
        void SetOptions(DbCommand command, CommandOptions options);

        string GetTablesExistQuery();
        string GetColumnLengthQuery();
        string GetForeignKeyExistsQuery();
        string GetDropFkQuery(string tableName, string fkName);

        bool SupportsParallelCursors { get; }
        bool SupportsFastNestedQuery { get; }

        /// <summary>
        /// Provider limits on query length in characters and bytes, on terms, on IN-list entries
        /// and on commands per batch.
        /// </summary>
        int MaxSqlQueryLength { get; }
        int MaxSqlQueryByteSize { get; }
        int MaxTermsCount { get; }
        int MaxInClauseCount { get; }
        int MaxSqlCommandsCount { get; }
        bool EmbedSqlLiteralsInBulkOps { get; }

        string BuildSqlBulkInsert(string tableName, string fieldsString, IList<string> lineValues);
        string BuildSqlMultiCommand(IList<string> commands);

        string ApplyParallelHint(string command);
        string ReplaceBitFunctions(string command);
        string ReplaceGroupConcat(string command);

        /// <summary>
        /// Rewrites a base query into the provider's row-limit syntax; the count and offset are
        /// passed as SQL text.
        /// </summary>
        string TranslateLimitClause(string baseQuery, string rowCount, string rowOffset);

        /// <summary>
        /// Draws count new ids from the sequence named seqName through the given database.
        /// </summary>
        IList<NumId> GenerateIds(QualaraDb db, string seqName, int count);

        bool CanSelectBatchBlobs { get; }

        IDictionary<NumId, IList<byte[]>> SelectBatchBlobs(QualaraDb db, string tableName, string primaryKeyColumn,
             IList<string> lobColumns, string whereClauseLiteral);

        void SetupParameter(DbParameter parameter, object value);
        void SetParameterType(DbParameter parameter, string parameterTypeName);
    }
}
