using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace Qualara.Db {
	/// <summary>Create a result set from a list of batches of parameter values.</summary>
	/// <remarks>
	/// Creates a sequence of result sets by repeatedly using the same database connection to execute the
	/// same query, repeatedly varying the inParameters used for the execution.  This is similar in function
	/// to segmenting an IN clause but bypassing problems with the maximum length of a sql statement.
	/// </remarks>
	/// <typeparam name="TBatch">The type of item (a batch of input parameters) passed to insertBatchIntoParameters.</typeparam>
	public class MultiQueryResultSet<TBatch>:
		IQualaraResultSet,
		IDataReader,
		IEnumerable<QualaraResultSet>,
		IEnumerator<QualaraResultSet> {

		/// <summary>
		/// All state is per instance and unguarded, so one instance is meant to be read from a
		/// single thread at a time.
		/// </summary>
		private readonly QualaraDb db;
		private readonly CommandOptions options;
		private readonly string commandText;
		/// <summary>
		/// A private copy of the caller's list; each batch is written into this same array, so the
		/// callback must overwrite every slot it uses or values from the previous batch carry over.
		/// </summary>
		private readonly object[] inParameters;
		private readonly Action<IList<object>/*inParameters*/, TBatch/*batch*/> insertBatchIntoParameters;

		/// <summary>
		/// Null before the first MoveNext, between batches and after the last batch; members that
		/// dereference it without a null check throw NullReferenceException at those times.
		/// </summary>
		private QualaraResultSet rs;
		private IEnumerator<TBatch> iter;
		/// <summary>
		/// The enumerator handed out by GetEnumerator is this one shared shim, so every foreach
		/// over the instance moves the same position and disposing it disposes this result set.
		/// </summary>
		private readonly EnumeratorShim shim;

		/// <summary>Create an instance using a given batch enumerator along with a mapper between batches and input parameters.</summary>
		/// <param name="db">The database instance to be used.</param>
		/// <param name="options">Optional CommandOptions instance.</param>
		/// <param name="commandText">The select sql command to be executed.  It should be a query, and contain bind placeholders for all input parameters.</param>
		/// <param name="inParameters">Initial state of the list of input parameters for the query.</param>
		/// <param name="batches">The source of batches of values for the input parameters of the generated queries.</param>
		/// <param name="insertBatchIntoParameters">A transformation function which writes the given batch into the list of input parameters.
		/// Note that the convention with PreparedStatements is that this statement should be idempotent and should be passed the same inParameters instance each time.</param>
		public MultiQueryResultSet(
			[NotNull] QualaraDb db,
			[CanBeNull] CommandOptions options,
			[NotNull] string commandText,
			[NotNull] IList inParameters,
			[NotNull] IEnumerable<TBatch> batches,
			[NotNull] Action<IList<object>, TBatch> insertBatchIntoParameters) {

			this.db = db;
			this.commandText = commandText;
			// Copying to an array fixes the parameter count for all batches; a callback that needs
			// more slots than the initial list has will fail.
			this.inParameters = inParameters.Cast<object>().ToArray();
			this.insertBatchIntoParameters = insertBatchIntoParameters;
			this.options = options;

			rs = null;
			// A null batch source makes MoveNext return false at once, so the set reads as empty
			// instead of throwing.
			iter = batches?.GetEnumerator();
			shim = new EnumeratorShim(this);
		}

		/// <summary>Returns an enumerator over the generated result sets.</summary>
		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		/// <summary>Returns an enumerator over the generated result sets.</summary>
		public IEnumerator<QualaraResultSet> GetEnumerator() {
			return shim;
		}

		/// <summary>Returns an enumerator over the generated result sets.</summary>
		IEnumerator<QualaraResultSet> IEnumerable<QualaraResultSet>.GetEnumerator() {
			return GetEnumerator();
		}

		/// <summary>Gets the current QualaraResultSet, which is an IDataReader and an enumerator of rows.</summary>
		QualaraResultSet IEnumerator<QualaraResultSet>.Current => rs;

		#region Basic structures and methods 

		/// <summary>
		/// Unlike the other members this one tolerates having no current result set and yields
		/// null.
		/// </summary>
		public DbDataReader Reader => rs?.Reader;

		public int RowNum => rs.RowNum;
		public int Depth => rs.Depth;
		public bool IsClosed => rs.IsClosed;
		public int RecordsAffected => rs.RecordsAffected;
		public int FieldCount => rs.FieldCount;

		public object this[int ordinal] => rs[ordinal];
		public object this[string name] => rs[name];

		public bool HasRows => rs.HasRows;

		#endregion

		#region IEnumerator<QualaraResultSet> implementations

		/// <summary>
		/// Resets only the batch enumerator; after the batches are exhausted or disposed iter is
		/// null, so a later Reset does nothing and the set stays empty.
		/// </summary>
		public void Reset() {
			rs?.Dispose(); rs = null;
			iter?.Reset();
		}

		/// <summary>Gets the current item of the current QualaraResultSet.</summary>
		[CanBeNull]
		public object Current => rs?.Current;

		#endregion

		#region MoveNext methods, performed one query at a time

		/// <summary>
		/// Each call advances one row across the concatenated batches; a batch whose query returns
		/// no rows is disposed and skipped without surfacing anything.
		/// </summary>
		public bool MoveNext() {
			if(iter == null) return false;

			// The common case is that we don't have a track to switch.
			if(rs != null &&
				 rs.MoveNext()) return true;

			do {
				rs?.Dispose();
				rs = null;
				// Exhausting the batches disposes the enumerator, so later calls return false
				// without re-running queries.
				if(!iter.MoveNext()) {
					iter.Dispose();
					iter = null;
					return false;
				}

				// Once we have a new track, repeatedly switch tracks (if necessary) until we have a reader which can return a row,
				// or we run out of tracks.
				insertBatchIntoParameters(inParameters, iter.Current);
				// One query is executed per batch on the same db instance; with N batches that
				// yield rows in only the last one, N queries still run before the first row is
				// returned.
				rs = db.SelectB(options, commandText, inParameters);
			} while (!rs.MoveNext());
			return true;
		}

		/// <summary>Same as <see cref="MoveNext"/>.</summary>
		public bool NextResult() {
			return MoveNext();
		}

		/// <summary>Same as <see cref="MoveNext"/>.</summary>
		public bool NextRow() {
			return MoveNext();
		}

		#endregion

		#region Read methods, performed one field at a time

		// Some of these methods would be more efficient programming-wise and runtime-wise if
		// we translated the index from the concatenated results into the index of the select statement.

		public bool Read() {
			// Read advances only within the current batch's result set and never switches to the
			// next batch; use MoveNext to cross batches.
			return rs.Read();
		}

		public bool GetBoolean(int ordinal) {
			return rs.GetBoolean(ordinal);
		}

		public bool GetBoolean(string name) {
			return rs.GetBoolean(name);
		}

		public bool? GetBooleanNullable(int ordinal) {
			return rs.GetBooleanNullable(ordinal);
		}

		public bool? GetBooleanNullable(string name) {
			return rs.GetBooleanNullable(name);
		}

		public byte GetByte(int ordinal) {
			return rs.GetByte(ordinal);
		}

		public byte GetByte(string name) {
			return rs.GetByte(name);
		}

		public byte? GetByteNullable(int ordinal) {
			return rs.GetByteNullable(ordinal);
		}

		public byte? GetByteNullable(string name) {
			return rs.GetByteNullable(name);
		}

		public long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) {
			return rs.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
		}

		public long GetBytes(string name, long dataOffset, byte[] buffer, int bufferOffset, int length) {
			return rs.GetBytes(name, dataOffset, buffer, bufferOffset, length);
		}

		public byte[] GetBytes(int ordinal) {
			return rs.GetBytes(ordinal);
		}

		public byte[] GetBytes(string name) {
			return rs.GetBytes(name);
		}

		public char GetChar(int ordinal) {
			return rs.GetChar(ordinal);
		}

		public char GetChar(string name) {
			return rs.GetChar(name);
		}

		public char? GetCharNullable(int ordinal) {
			return rs.GetCharNullable(ordinal);
		}

		public char? GetCharNullable(string name) {
			return rs.GetCharNullable(name);
		}

		public long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) {
			return rs.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
		}

		public long GetChars(string name, long dataOffset, char[] buffer, int bufferOffset, int length) {
			return rs.GetChars(name, dataOffset, buffer, bufferOffset, length);
		}

		public long? GetCharsNullable(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) {
			return rs.GetCharsNullable(ordinal, dataOffset, buffer, bufferOffset, length);
		}

		public long? GetCharsNullable(string name, long dataOffset, char[] buffer, int bufferOffset, int length) {
			return rs.GetCharsNullable(name, dataOffset, buffer, bufferOffset, length);
		}

		public DateTime GetDateTime(int ordinal) {
			return rs.GetDateTime(ordinal);
		}

		public DateTime GetDateTime(string name) {
			return rs.GetDateTime(name);
		}

		public DateTime? GetDateTimeNullable(int ordinal) {
			return rs.GetDateTimeNullable(ordinal);
		}

		public DateTime? GetDateTimeNullable(string name) {
			return rs.GetDateTimeNullable(name);
		}

		public decimal GetDecimal(int ordinal) {
			return rs.GetDecimal(ordinal);
		}

		public decimal GetDecimal(string name) {
			return rs.GetDecimal(name);
		}

		public decimal? GetDecimalNullable(int ordinal) {
			return rs.GetDecimalNullable(ordinal);
		}

		public decimal? GetDecimalNullable(string name) {
			return rs.GetDecimalNullable(name);
		}

		public double GetDouble(int ordinal) {
			return rs.GetDouble(ordinal);
		}

		public double GetDouble(string name) {
			return rs.GetDouble(name);
		}

		public double? GetDoubleNullable(int ordinal) {
			return rs.GetDoubleNullable(ordinal);
		}

		public double? GetDoubleNullable(string name) {
			return rs.GetDoubleNullable(name);
		}

		public double? GetPowerOf10ValueNullable(int i) {
			return rs.GetPowerOf10ValueNullable(i);
        }

		public double? GetPowerOf10ValueNullable(string columnName) {
			return rs.GetPowerOf10ValueNullable(columnName);
        }

		public float GetFloat(int ordinal) {
			return rs.GetFloat(ordinal);
		}

		public float GetFloat(string name) {
			return rs.GetFloat(name);
		}

		public float? GetFloatNullable(int ordinal) {
			return rs.GetFloatNullable(ordinal);
		}

		public float? GetFloatNullable(string name) {
			return rs.GetFloatNullable(name);
		}

		public Guid GetGuid(int ordinal) {
			return rs.GetGuid(ordinal);
		}

		public Guid GetGuid(string name) {
			return rs.GetGuid(name);
		}

		public Guid? GetGuidNullable(int ordinal) {
			return rs.GetGuidNullable(ordinal);
		}

		public Guid? GetGuidNullable(string name) {
			return rs.GetGuidNullable(name);
		}

		public short GetInt16(int ordinal) {
			return rs.GetInt16(ordinal);
		}

		public short GetInt16(string name) {
			return rs.GetInt16(name);
		}

		public short? GetInt16Nullable(int ordinal) {
			return rs.GetInt16Nullable(ordinal);
		}

		public short? GetInt16Nullable(string name) {
			return rs.GetInt16Nullable(name);
		}

		public int GetInt32(int ordinal) {
			return rs.GetInt32(ordinal);
		}

		public int GetInt32(string name) {
			return rs.GetInt32(name);
		}

		public int? GetInt32Nullable(int ordinal) {
			return rs.GetInt32Nullable(ordinal);
		}

		public int? GetInt32Nullable(string name) {
			return rs.GetInt32Nullable(name);
		}

		public long GetInt64(int ordinal) {
			return rs.GetInt64(ordinal);
		}

		public long GetInt64(string name) {
			return rs.GetInt64(name);
		}

		public long? GetInt64Nullable(int ordinal) {
			return rs.GetInt64Nullable(ordinal);
		}

		public long? GetInt64Nullable(string name) {
			return rs.GetInt64Nullable(name);
		}

		public string GetString(int ordinal) {
			return rs.GetString(ordinal);
		}

		public string GetString(string name) {
			return rs.GetString(name);
		}

		public string GetStringUnsafe(int ordinal) {
			return rs.GetStringUnsafe(ordinal);
		}

		public string GetStringUnsafe(string name) {
			return rs.GetStringUnsafe(name);
		}

		public string GetSubstring(int ordinal, int offset, int count) {
			return rs.GetSubstring(ordinal, offset, count);
		}

		public string GetSubstring(string name, int offset, int count) {
			return rs.GetSubstring(name, offset, count);
		}

		public TextReader GetTextReader(int ordinal) {
			return rs.GetTextReader(ordinal);
		}

		public TextReader GetTextReader(string name) {
			return rs.GetTextReader(name);
		}

		public NumId GetNumId(int ordinal) {
			return rs.GetNumId(ordinal);
		}

		public NumId GetNumId(string name) {
			return rs.GetNumId(name);
		}

		public NumId? GetNumIdNullable(int ordinal) {
			return rs.GetNumIdNullable(ordinal);
		}

		public NumId? GetNumIdNullable(string name) {
			return rs.GetNumIdNullable(name);
		}

		/// <summary>
		/// Disposing releases the current query result and the batch enumerator; both are nulled so
		/// a second Dispose is harmless.
		/// </summary>
		public void Dispose() {
			rs?.Dispose();
			rs = null;
            iter?.Dispose();
			iter = null;
		}

		public IDataReader GetData(int ordinal) {
			return rs.GetData(ordinal);
		}

		public void Close() {
			// Closes only the current batch's result set; remaining batches are still run by a
			// later MoveNext.
			rs.Close();
		}

		public DataTable GetSchemaTable() {
			return rs.GetSchemaTable();
		}

		public T GetFieldValue<T>(int ordinal) {
			return rs.GetFieldValue<T>(ordinal);
		}

		public Task<T> GetFieldValueAsync<T>(int ordinal) {
			return rs.GetFieldValueAsync<T>(ordinal);
		}

		public Task<T> GetFieldValueAsync<T>(int ordinal, CancellationToken cancellationToken) {
			return rs.GetFieldValueAsync<T>(ordinal, cancellationToken);
		}

		public Type GetFieldType(int ordinal) {
			return rs.GetFieldType(ordinal);
		}

		public string GetDataTypeName(int ordinal) {
			return rs.GetDataTypeName(ordinal);
		}

		public int GetOrdinal(string name) {
			return rs.GetOrdinal(name);
		}

		public int GetValues(object[] values) {
			return rs.GetValues(values);
		}

		public object GetValue(int ordinal) {
			return rs.GetValue(ordinal);
		}

		public string GetName(int ordinal) {
			return rs.GetName(ordinal);
		}

		public bool HasColumn(string name) {
			return rs.HasColumn(name);
		}

		public bool IsDBNull(int ordinal) {
			return rs.IsDBNull(ordinal);
		}

		public bool IsDBNull(string name) {
			return rs.IsDBNull(name);
		}

		public Stream GetBlob(int ordinal) {
			return rs.GetBlob(ordinal);
		}

		public Stream GetBlob(string name) {
			return rs.GetBlob(name);
		}

		public string DecompressLob(int ordinal) {
			return rs.DecompressLob(ordinal);
		}

		public string DecompressLob(string name) {
			return rs.DecompressLob(name);
		}

		public Stream GetClob(int ordinal) {
			return rs.GetClob(ordinal);
		}

		public Stream GetClob(string name) {
			return rs.GetClob(name);
		}

		#endregion

		/// <summary>This class allows a QualaraDataReader to look like an IEnumerator and an IEnumerable which returns an enumerator which is the reader.</summary>
		private class EnumeratorShim : IEnumerator<QualaraResultSet> {
			private readonly MultiQueryResultSet<TBatch> parent;

			public EnumeratorShim(MultiQueryResultSet<TBatch> parent) {
				this.parent = parent;
			}

			public void Dispose() {
				parent.Dispose();
			}

			public bool MoveNext() {
				return parent.MoveNext();
			}

			public void Reset() {
				parent.Reset();
			}

			object IEnumerator.Current => Current;

			/// <summary>
			/// The cast succeeds only while a current row object is a QualaraResultSet; otherwise
			/// it throws InvalidCastException.
			/// </summary>
			public QualaraResultSet Current => (QualaraResultSet) parent.Current;
		}

	}
}
