/*
 * Wraps an ADO.NET DbDataReader so that one object serves as data record, row cursor and its own
 * enumerator over the rows. Most typed getters come in pairs: the plain form throws CrsDbException
 * when the column is DB null, and the Nullable form returns null. By-name overloads resolve the
 * column with Reader.GetOrdinal and then read by ordinal. An optional LOB provider, fixed at
 * construction, takes over CLOB string reads and BLOB/CLOB stream creation; without one, the
 * reader's own getters and the QualaraDbBlob and QualaraDbClob streams are used. RowNum counts
 * rows advanced through NextResult, NextRow or MoveNext, and Dispose closes the reader and clears
 * Reader.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Qualara.Common;
using JetBrains.Annotations;

namespace Qualara.Db
{
   /// <summary>
   /// GetEnumerator hands back this same instance, so there is only one enumerator. foreach
   /// disposes its enumerator when the loop ends, which here runs Dispose, closes the reader and
   /// sets Reader to null. After one complete foreach, the result set can't be read again.
   /// </summary>
   public class QualaraResultSet : IQualaraResultSet
   {
      /// <summary>
      /// Set by the constructor and cleared to null by Dispose. Every delegating member
      /// dereferences it, so those members throw NullReferenceException after disposal.
      /// </summary>
      public DbDataReader Reader { get; private set; }
      /// <summary>
      /// When this is null, string reads go straight to the reader, and GetBlob and GetClob build
      /// QualaraDbBlob and QualaraDbClob streams instead.
      /// </summary>
      private readonly IQualaraDbLobProvider lobProvider;

      /// <summary>
      /// Zero-based index of the current row, advanced only by NextResult and the methods that call
      /// it. It starts at -1 before any row, so after one successful MoveNext it is 0 and after
      /// three it is 2.
      /// </summary>
      public int RowNum { get; private set; }

      public int Depth
      {
         get { return Reader.Depth; }
      }

      public bool IsClosed
      {
         get { return Reader.IsClosed; }
      }

      public int RecordsAffected
      {
         get { return Reader.RecordsAffected; }
      }

      public int FieldCount
      {
         get { return Reader.FieldCount; }
      }

      /// <summary>
      /// Returns the raw provider value with no null handling, so a DB null comes back as
      /// DBNull.Value rather than null.
      /// </summary>
      public object this[int ordinal]
      {
         get { return Reader[ordinal]; }
      }

      public object this[string name]
      {
         get { return Reader[name]; }
      }

      public bool HasRows
      {
         get { return Reader.HasRows; }
      }

      public QualaraResultSet(DbDataReader reader, IQualaraDbLobProvider lobProvider = null)
      {
         this.Reader = reader;
         RowNum = -1;
         this.lobProvider = lobProvider;
      }

      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
      {
         return this.GetEnumerator();
      }

      public IEnumerator<QualaraResultSet> GetEnumerator()
      {
         return this;
      }

      /// <summary>
      /// Always throws NotSupportedException. A DbDataReader only moves forward, so the enumeration
      /// can't restart.
      /// </summary>
      public void Reset()
      {
         throw new NotSupportedException();
      }

      /// <summary>
      /// The current row is read through this object's own getters, so Current is the result set
      /// itself rather than a snapshot of the row. Values seen through it change whenever the
      /// cursor moves.
      /// </summary>
      public object Current
      {
         get { return this; }
      }

      QualaraResultSet IEnumerator<QualaraResultSet>.Current
      {
         get { return this; }
      }

      IEnumerator<QualaraResultSet> IEnumerable<QualaraResultSet>.GetEnumerator()
      {
         return this.GetEnumerator();
      }

      public bool IsDBNull(int ordinal)
      {
         return Reader.IsDBNull(ordinal);
      }

      public bool IsDBNull(string name)
      {
         return Reader.IsDBNull(Reader.GetOrdinal(name));
      }

      /// <summary>
      /// Compares every column name in order, ordinal and case-insensitive, so "ID" matches a
      /// column named "id". Unlike GetOrdinal it never throws for a missing name. It returns false
      /// when FieldCount is 0 or name is null.
      /// </summary>
      public bool HasColumn(string name)
      {
         for (int i = 0; i < Reader.FieldCount; i++)
         {
            if (string.Equals(name, Reader.GetName(i), StringComparison.OrdinalIgnoreCase))
               return true;
         }

         return false;
      }

      public string GetName(int ordinal)
      {
         return Reader.GetName(ordinal);
      }

      public object GetValue(int ordinal)
      {
         return Reader.GetValue(ordinal);
      }

      public int GetValues(object[] values)
      {
         return Reader.GetValues(values);
      }

      public int GetOrdinal(string name)
      {
         return Reader.GetOrdinal(name);
      }

      public string GetDataTypeName(int ordinal)
      {
         return Reader.GetDataTypeName(ordinal);
      }

      public Type GetFieldType(int ordinal)
      {
         return Reader.GetFieldType(ordinal);
      }

      public T GetFieldValue<T>(int ordinal)
      {
         return Reader.GetFieldValue<T>(ordinal);
      }

      public Task<T> GetFieldValueAsync<T>(int ordinal)
      {
         return Reader.GetFieldValueAsync<T>(ordinal);
      }

      public Task<T> GetFieldValueAsync<T>(int ordinal, CancellationToken cancellationToken)
      {
         return Reader.GetFieldValueAsync<T>(ordinal, cancellationToken);
      }

      /// <summary>
      /// Advances to the next row with Reader.Read, not to the next result set. RowNum grows only
      /// when a row was actually read, so at end of data it keeps the index of the last row.
      /// </summary>
      public bool NextResult()
      {
         if (Reader.Read())
         {
            RowNum++;
            return true;
         }
         return false;
      }

      public bool NextRow()
      {
         return NextResult();
      }

      /// <summary>
      /// foreach calls this, and it goes through NextResult, so loop iterations keep RowNum in step
      /// with the rows read.
      /// </summary>
      public bool MoveNext()
      {
         return NextResult();
      }

      /// <summary>
      /// Unlike the synchronous NextResult, this moves the reader to its next result set, and it
      /// leaves RowNum unchanged.
      /// </summary>
      public Task<bool> NextResultAsync()
      {
         return Reader.NextResultAsync();
      }

      public Task<bool> NextResultAsync(CancellationToken cancellationToken)
      {
         return Reader.NextResultAsync(cancellationToken);
      }

      /// <summary>
      /// Advances a row directly on the reader, so RowNum is not incremented here or in ReadAsync.
      /// </summary>
      public bool Read()
      {
         return Reader.Read();
      }

      public Task<bool> ReadAsync()
      {
         return Reader.ReadAsync();
      }

      public Task<bool> ReadAsync(CancellationToken cancellationToken)
      {
         return Reader.ReadAsync(cancellationToken);
      }

      /// <summary>
      /// Goes through ToString and QualaraUtil.ParseBoolean instead of Reader.GetBoolean, so the
      /// column may hold text or numbers as well as a native boolean type.
      /// </summary>
      public bool GetBoolean(int ordinal)
      {
         // A DB null throws CrsDbException with a message such as "Column 3 is null". The same
         // check comes before the other non-nullable value getters below, so callers that expect
         // nulls should use the Nullable variants.
         if (Reader.IsDBNull(ordinal))
            throw new CrsDbException(string.Format("Column {0} is null", ordinal));
         return QualaraUtil.ParseBoolean(Reader.GetValue(ordinal).ToString());
      }

      public bool GetBoolean(string name)
      {
         return GetBoolean(Reader.GetOrdinal(name));
      }

      public bool? GetBooleanNullable(int ordinal)
      {
         if (Reader.IsDBNull(ordinal))
            return null;
         return QualaraUtil.ParseBoolean(Reader.GetValue(ordinal).ToString());
      }

      public bool? GetBooleanNullable(string name)
      {
         return GetBooleanNullable(Reader.GetOrdinal(name));
      }

      public byte GetByte(int ordinal)
      {
         if (Reader.IsDBNull(ordinal))
            throw new CrsDbException(string.Format("Column {0} is null", ordinal));
         return Reader.GetByte(ordinal);
      }

      public byte GetByte(string name)
      {
         return GetByte(Reader.GetOrdinal(name));
      }

      public byte? GetByteNullable(int ordinal)
      {
         if (Reader.IsDBNull(ordinal))
            return null;
         return Reader.GetByte(ordinal);
      }

      public byte? GetByteNullable(string name)
      {
         return GetByteNullable(Reader.GetOrdinal(name));
      }

      public long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
      {
         // A DB null column reports 0 bytes read instead of throwing. GetChars does throw on null.
         if (Reader.IsDBNull(ordinal))
            return 0;
         return Reader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
      }

      public long GetBytes(string name, long dataOffset, byte[] buffer, int bufferOffset, int length)
      {
         return GetBytes(Reader.GetOrdinal(name), dataOffset, buffer, bufferOffset, length);
      }

      public byte[] GetBytes(int ordinal)
      {
         if (Reader.IsDBNull(ordinal))
            return null;
         // Returns the whole value by casting the indexer result. A non-null value that isn't a
         // byte[] raises InvalidCastException.
         return (byte[]) this[ordinal];
      }

      public byte[] GetBytes(string name)
      {
         // Repeats the ordinal overload's logic after resolving the name once, rather than calling
         // that overload.
         int ordinal = Reader.GetOrdinal(name);
         if (Reader.IsDBNull(ordinal))
            return null;
         return (byte[]) this[ordinal];
      }

      public Char GetChar(int ordinal)
      {
         if (Reader.IsDBNull(ordinal))
            throw new CrsDbException(string.Format("Column {0} is null", ordinal));
         return Reader.GetChar(ordinal);
      }

      public Char GetChar(string name)
      {
         return GetChar(Reader.GetOrdinal(name));
      }

      public Char? GetCharNullable(int ordinal)
      {
         if (Reader.IsDBNull(ordinal))
            return null;
         return Reader.GetChar(ordinal);
      }

      public Char? GetCharNullable(string name)
      {
         return GetCharNullable(Reader.GetOrdinal(name));
      }

      public long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
      {
         if (Reader.IsDBNull(ordinal))
            throw new CrsDbException(string.Format("Column {0} is null", ordinal));
         return Reader.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
      }

      public long GetChars(string name, long dataOffset, char[] buffer, int bufferOffset, int length)
      {
         return GetChars(Reader.GetOrdinal(name), dataOffset, buffer, bufferOffset, length);
      }

      /// <summary>
      /// Returning null instead of 0 lets callers tell a DB null column apart from a column that
      /// yielded no characters.
      /// </summary>
      public long? GetCharsNullable(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
      {
         if (Reader.IsDBNull(ordinal))
            return null;
         return Reader.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
      }

      public long? GetCharsNullable(string name, long dataOffset, char[] buffer, int bufferOffset, int length)
      {
         return GetCharsNullable(Reader.GetOrdinal(name), dataOffset, buffer, bufferOffset, length);
      }

      public DateTime GetDateTime(int ordinal)
      {
         if (Reader.IsDBNull(ordinal))
            throw new CrsDbException(string.Format("Column {0} is null", ordinal));
         return Reader.GetDateTime(ordinal);
      }

      public DateTime GetDateTime(string name)
      {
         return GetDateTime(Reader.GetOrdinal(name));
      }

      public DateTime? GetDateTimeNullable(int ordinal)
      {
         try
         {
            // Any exception in this block is caught and turned into null, including a value the
            // reader can't read as a DateTime. So null here means either DB null or a failed read.
            return Reader.IsDBNull(ordinal) ? null : Reader.GetDateTime(ordinal);
         }
         catch (Exception)
         {
            return null;
         }
      }

      public DateTime? GetDateTimeNullable(string name)
      {
         // GetOrdinal runs outside the ordinal overload's try block, so an unknown column name
         // still throws.
         return GetDateTimeNullable(Reader.GetOrdinal(name));
      }

      public decimal GetDecimal(int ordinal)
      {
         if (Reader.IsDBNull(ordinal))
            throw new CrsDbException(string.Format("Column {0} is null", ordinal));
         return Reader.GetDecimal(ordinal);
      }

      public decimal GetDecimal(string name)
      {
         return GetDecimal(Reader.GetOrdinal(name));
      }

      public decimal? GetDecimalNullable(int ordinal)
      {
         // There is no try/catch here, unlike GetDateTimeNullable, so conversion errors from the
         // reader reach the caller.
         return Reader.IsDBNull(ordinal) ? null : Reader.GetDecimal(ordinal);
      }

      public decimal? GetDecimalNullable(string name)
      {
         return GetDecimalNullable(Reader.GetOrdinal(name));
      }

      public double GetDouble(int ordinal)
      {
         if (Reader.IsDBNull(ordinal))
            throw new CrsDbException(string.Format("Column {0} is null", ordinal));
         return Reader.GetDouble(ordinal);
      }

      public double GetDouble(string name)
      {
         return GetDouble(Reader.GetOrdinal(name));
      }

      public double? GetDoubleNullable(int ordinal)
      {
         return Reader.IsDBNull(ordinal) ? null : Reader.GetDouble(ordinal);
      }

      public double? GetDoubleNullable(string name)
      {
         return GetDoubleNullable(Reader.GetOrdinal(name));
      }

      /// <summary>
      /// Null stays null; every other value goes through QualaraDbHelper.ToPow10.
      /// </summary>
      public double? GetPowerOf10ValueNullable(int i)
      {
         // GetDoubleNullable has already mapped DB null to null, so ToPow10 only receives real
         // values.
         double? v = GetDoubleNullable(i);
         return v == null ? null : QualaraDbHelper.ToPow10(v.Value);
      }

      public double? GetPowerOf10ValueNullable(string columnName)
      {
         return GetPowerOf10ValueNullable(Reader.GetOrdinal(columnName));
      }

      public float GetFloat(int ordinal)
      {
         if (Reader.IsDBNull(ordinal))
            throw new CrsDbException(string.Format("Column {0} is null", ordinal));
         return Reader.GetFloat(ordinal);
      }

      public float GetFloat(string name)
      {
         return GetFloat(Reader.GetOrdinal(name));
      }

      public float? GetFloatNullable(int ordinal)
      {
         return Reader.IsDBNull(ordinal) ? null : Reader.GetFloat(ordinal);
      }

      public float? GetFloatNullable(string name)
      {
         return GetFloatNullable(Reader.GetOrdinal(name));
      }

      public Guid GetGuid(int ordinal)
      {
         if (Reader.IsDBNull(ordinal))
            throw new CrsDbException(string.Format("Column {0} is null", ordinal));
         return Reader.GetGuid(ordinal);
      }

      public Guid GetGuid(string name)
      {
         return GetGuid(Reader.GetOrdinal(name));
      }

      public Guid? GetGuidNullable(int ordinal)
      {
         return Reader.IsDBNull(ordinal) ? null : Reader.GetGuid(ordinal);
      }

      public Guid? GetGuidNullable(string name)
      {
         return GetGuidNullable(Reader.GetOrdinal(name));
      }

      public Int16 GetInt16(int ordinal)
      {
         if (Reader.IsDBNull(ordinal))
            throw new CrsDbException(string.Format("Column {0} is null", ordinal));
         return Reader.GetInt16(ordinal);
      }

      public Int16 GetInt16(string name)
      {
         return GetInt16(Reader.GetOrdinal(name));
      }

      public Int16? GetInt16Nullable(int ordinal)
      {
         return Reader.IsDBNull(ordinal) ? null : Reader.GetInt16(ordinal);
      }

      public Int16? GetInt16Nullable(string name)
      {
         return GetInt16Nullable(Reader.GetOrdinal(name));
      }

      public Int32 GetInt32(int ordinal)
      {
         if (Reader.IsDBNull(ordinal))
            throw new CrsDbException(string.Format("Column {0} is null", ordinal));
         return Reader.GetInt32(ordinal);
      }

      public Int32 GetInt32(string name)
      {
         return GetInt32(Reader.GetOrdinal(name));
      }

      public Int32? GetInt32Nullable(int ordinal)
      {
         return Reader.IsDBNull(ordinal) ? null : Reader.GetInt32(ordinal);
      }

      public Int32? GetInt32Nullable(string name)
      {
         return GetInt32Nullable(Reader.GetOrdinal(name));
      }

      public Int64 GetInt64(int ordinal)
      {
         if (Reader.IsDBNull(ordinal))
            throw new CrsDbException(string.Format("Column {0} is null", ordinal));
         return Reader.GetInt64(ordinal);
      }

      public Int64 GetInt64(string name)
      {
         return GetInt64(Reader.GetOrdinal(name));
      }

      public Int64? GetInt64Nullable(int ordinal)
      {
         return Reader.IsDBNull(ordinal) ? null : Reader.GetInt64(ordinal);
      }

      public Int64? GetInt64Nullable(string name)
      {
         return GetInt64Nullable(Reader.GetOrdinal(name));
      }

      public String GetString(int ordinal)
      {
         // A DB null returns null rather than throwing, unlike most non-nullable getters.
         if (Reader.IsDBNull(ordinal))
            return null;

         // When a provider is present and reports the column as a CLOB, the whole text comes from
         // the provider. In every other case, Reader.GetString reads it.
         if (lobProvider != null && lobProvider.IsClobColumn(Reader, ordinal))
         {
            return lobProvider.ReadClobAsString(Reader, ordinal);
         }

         return Reader.GetString(ordinal);
      }

      public String GetString(string name)
      {
         return GetString(Reader.GetOrdinal(name));
      }

      /// <summary>
      /// Same null handling as GetString, but it never consults the LOB provider and reads every
      /// non-null column with Reader.GetString.
      /// </summary>
      public String GetStringUnsafe(int ordinal)
      {
         return Reader.IsDBNull(ordinal) ? null : Reader.GetString(ordinal);
      }

      public String GetStringUnsafe(string name)
      {
         return GetStringUnsafe(Reader.GetOrdinal(name));
      }

      public String GetSubstring(int ordinal, int offset, int count)
      {
         if (Reader.IsDBNull(ordinal))
            return null;

         // CLOB columns are cut by the provider. Other columns go to the static helper, which
         // reads count characters starting at offset through GetChars.
         if (lobProvider != null && lobProvider.IsClobColumn(Reader, ordinal))
         {
            return lobProvider.GetClobSubstring(Reader, ordinal, offset, count);
         }

         return GetSubstring(Reader, ordinal, offset, count);
      }

      public String GetSubstring(string name, int offset, int count)
      {
         return GetSubstring(Reader.GetOrdinal(name), offset, count);
      }

      /// <summary>
      /// The result holds at most count characters. If fewer are available, it is cut to the number
      /// GetChars returns. Example: a count of 10 with
      /// only 4 characters left gives 4 characters. A negative count throws when
      /// the array is allocated.
      /// </summary>
      public static string GetSubstring([NotNull] DbDataReader dbReader, int ordinal, int offset, int count)
      {
         // count sizes the buffer, so no more than count characters are ever read. With count 0,
         // GetChars is asked for nothing and the result is an empty string.
         char[] buffer = new char[count];
         long read = dbReader.GetChars(ordinal, offset, buffer, 0, count);
         // The Max guard keeps a negative return from becoming a negative length: a read of -1
         // gives Min(-1, count) = -1, then Max(0, -1) = 0, which yields an empty string.
         return new string(buffer, 0, (int) Math.Max(0, Math.Min(read, count)));
      }

      public TextReader GetTextReader(int ordinal)
      {
         // A DB null returns null instead of a reader over an empty value.
         return Reader.IsDBNull(ordinal) ? null : Reader.GetTextReader(ordinal);
      }

      public TextReader GetTextReader(string name)
      {
         return GetTextReader(Reader.GetOrdinal(name));
      }

      public NumId GetNumId(int ordinal)
      {
         if (Reader.IsDBNull(ordinal))
            throw new CrsDbException(string.Format("Column {0} is null", ordinal));
         // Reads the column with GetInt64 and wraps the value. A DB null throws like the other
         // non-nullable getters.
         return new NumId(Reader.GetInt64(ordinal));
      }

      public NumId GetNumId(string name)
      {
         return GetNumId(Reader.GetOrdinal(name));
      }

      public NumId? GetNumIdNullable(int ordinal)
      {
         // DB null becomes null; every other value is read with GetInt64 exactly as in GetNumId.
         return Reader.IsDBNull(ordinal) ? null : new NumId(Reader.GetInt64(ordinal));
      }

      public NumId? GetNumIdNullable(string name)
      {
         return GetNumIdNullable(Reader.GetOrdinal(name));
      }

      public void Dispose()
      {
         // A second call returns at once because Reader is already null.
         if (this.Reader == null)
            return;

         // Close runs only when the reader is still open; Dispose always follows it, and then the
         // property is cleared.
         if (!Reader.IsClosed)
            Reader.Close();
         Reader.Dispose();
         this.Reader = null;
      }

      public IDataReader GetData(int ordinal)
      {
         return Reader.GetData(ordinal);
      }

      /// <summary>
      /// Closes the reader but keeps the reference, so IsClosed reports true afterwards and a later
      /// Dispose still disposes the reader.
      /// </summary>
      public void Close()
      {
         Reader.Close();
      }

      public DataTable GetSchemaTable()
      {
         return Reader.GetSchemaTable();
      }

      /// <summary>
      /// Virtual so subclasses can supply their own stream type. There is no null check here, so
      /// what a null column returns depends on the provider or on QualaraDbBlob.
      /// </summary>
      public virtual Stream GetBlob(int ordinal)
      {
         if (lobProvider != null)
         {
            return lobProvider.GetBlob(Reader, ordinal);
         }

         // Reached only when no LOB provider was given. The provider always takes precedence,
         // whatever the column type.
         return new QualaraDbBlob(Reader, ordinal);
      }

      public Stream GetBlob(string name)
      {
         return GetBlob(Reader.GetOrdinal(name));
      }

      /// <summary>
      /// Reads the BLOB and decompresses it into a string with QualaraUtil.DecompressStream. Null
      /// is returned only if GetBlob returned null.
      /// </summary>
      public string DecompressLob(int ordinal)
      {
         // GetBlob is virtual, so a subclass override supplies the stream decompressed here.
         Stream o = GetBlob(ordinal);
         if (o != null)
            return QualaraUtil.DecompressStream(o);

         return null;
      }

      public string DecompressLob(string name)
      {
         return DecompressLob(Reader.GetOrdinal(name));
      }

      /// <summary>
      /// Like GetBlob, this uses the LOB provider when one is given and QualaraDbClob otherwise.
      /// </summary>
      public virtual Stream GetClob(int ordinal)
      {
         if (lobProvider != null)
         {
            return lobProvider.GetClob(Reader, ordinal);
         }

         // Unlike GetString, no IsClobColumn check is made. Any provider present handles the
         // column whatever its type.
         return new QualaraDbClob(Reader, ordinal);
      }

      public Stream GetClob(string name)
      {
         return GetClob(Reader.GetOrdinal(name));
      }
   }
}
