/*
 * Result set that is an IDataReader and also an enumerable and enumerator of QualaraResultSet. It
 * adds row numbering and a rows check, by-name forms of the typed getters, nullable getters, NumId
 * reading, substring and text-reader access, and stream or decompressed-string access to large
 * objects.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace Qualara.Db
{
    public interface IQualaraResultSet : IDataReader, IEnumerable<QualaraResultSet>, IEnumerator<QualaraResultSet>
    {
        /// <summary>
        /// Number of the current row, separate from the reader's own position.
        /// </summary>
        int RowNum { get; }

        /// <summary>
        /// IDataReader itself has no HasRows, so it is declared here for callers that only hold
        /// this interface.
        /// </summary>
        bool HasRows { get; }
        bool IsDBNull(string name);
        /// <summary>
        /// Lets a caller probe for an optional column by name before reading it.
        /// </summary>
        bool HasColumn(string name);

        /// <summary>
        /// Generic typed read by ordinal, alongside the non-generic getters inherited from
        /// IDataReader.
        /// </summary>
        T GetFieldValue<T>(int ordinal);

        bool NextRow();

        /// <summary>
        /// Each getter group below pairs a by-name form of an IDataReader getter with nullable
        /// forms, so a database null can come back as null instead of being tested with IsDBNull
        /// first.
        /// </summary>
        bool GetBoolean(string name);
        bool? GetBooleanNullable(int ordinal);
        bool? GetBooleanNullable(string name);

        byte GetByte(string name);
        byte? GetByteNullable(int ordinal);
        byte? GetByteNullable(string name);

        /// <summary>
        /// The by-name overload mirrors the chunked IDataReader read into a caller buffer; the
        /// other two return the value as a new array.
        /// </summary>
        long GetBytes(string name, long dataOffset, byte[] buffer, int bufferOffset, int length);
        byte[] GetBytes(int ordinal);
        byte[] GetBytes(string name);

        char GetChar(string name);
        char? GetCharNullable(int ordinal);
        char? GetCharNullable(string name);

        long GetChars(string name, long dataOffset, char[] buffer, int bufferOffset, int length);
        long? GetCharsNullable(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length);
        long? GetCharsNullable(string name, long dataOffset, char[] buffer, int bufferOffset, int length);

        System.DateTime GetDateTime(string name);
        System.DateTime? GetDateTimeNullable(int ordinal);
        System.DateTime? GetDateTimeNullable(string name);

        decimal GetDecimal(string name);
        decimal? GetDecimalNullable(int ordinal);
        decimal? GetDecimalNullable(string name);

        double GetDouble(string name);
        double? GetDoubleNullable(int ordinal);
        double? GetDoubleNullable(string name);
        double? GetPowerOf10ValueNullable(int ordinal);
        double? GetPowerOf10ValueNullable(string columnName);

        float GetFloat(string name);
        float? GetFloatNullable(int ordinal);
        float? GetFloatNullable(string name);

        System.Guid GetGuid(string name);
        System.Guid? GetGuidNullable(int ordinal);
        System.Guid? GetGuidNullable(string name);

        short GetInt16(string name);
        short? GetInt16Nullable(int ordinal);
        short? GetInt16Nullable(string name);

        int GetInt32(string name);
        int? GetInt32Nullable(int ordinal);

        long GetInt64(string name);
        long? GetInt64Nullable(int ordinal);
        long? GetInt64Nullable(string name);

        /// <summary>
        /// Text can also be read as a substring of count characters from offset, or through a
        /// TextReader.
        /// </summary>
        string GetString(string name);
        string GetStringUnsafe(int ordinal);
        string GetSubstring(int ordinal, int offset, int count);
        string GetSubstring(string name, int offset, int count);
        TextReader GetTextReader(int ordinal);
        TextReader GetTextReader(string name);

        /// <summary>
        /// Reads the project's NumId identifier type, with nullable forms for columns that may hold
        /// null.
        /// </summary>
        NumId GetNumId(int ordinal);
        NumId GetNumId(string name);
        NumId? GetNumIdNullable(int ordinal);
        NumId? GetNumIdNullable(string name);      

        /// <summary>
        /// Large objects are read either as streams or, through DecompressLob, as a string.
        /// </summary>
        Stream GetBlob(int ordinal);
        Stream GetBlob(string name);

        string DecompressLob(int ordinal);
        string DecompressLob(string name);
        
        Stream GetClob(int ordinal);
        Stream GetClob(string name);
    }
}
