/*
 * Stores sparse cells keyed by a row and a column, with each cell indexed twice: by row then
 * column, and by column then row. Set and the removal methods update both indexes so that GetRow
 * and GetColumn are direct lookups, and a separate counter tracks how many distinct (row, column)
 * pairs are filled. Enumeration, WriteBinary and the row indexer all go through the row index.
 * ReadBinary rebuilds a bag from the layout that WriteBinary produces: a row count, then for each
 * row its key, its cell count and its (column key, value) pairs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Qualara.Collections.Generic
{
	public class CellBag2D<TRowKey, TColumnKey, TCell> : IEnumerable<CellTriple<TRowKey, TColumnKey, TCell>>
	{
		#region Fields

		/// <summary>
		/// Row index; each inner dictionary maps column key to cell and must mirror the column
		/// index below.
		/// </summary>
		private readonly LinkedDictionary<TRowKey, IDictionary<TColumnKey, TCell>> rows;
		private readonly LinkedDictionary<TColumnKey, IDictionary<TRowKey, TCell>> columns;
		/// <summary>
		/// Number of filled (row, column) pairs, kept by hand because neither index's Count gives
		/// it.
		/// </summary>
		private int count;

		#endregion

		#region Construction

		public CellBag2D()
		{
			rows = new LinkedDictionary<TRowKey, IDictionary<TColumnKey, TCell>>();
			columns = new LinkedDictionary<TColumnKey, IDictionary<TRowKey, TCell>>();
			count = 0;
		}

		public CellBag2D(IEnumerable<CellTriple<TRowKey, TColumnKey, TCell>> tuples)
		: this()
		{
			foreach(var tuple in tuples)
				Set(tuple.Row, tuple.Column, tuple.Cell);
		}

		#endregion

		#region Public API

		public IEnumerable<TColumnKey> ColumnKeys => columns.Keys;
		public IEnumerable<TRowKey> RowKeys => rows.Keys;

		public void Set(TRowKey row, TColumnKey column, TCell cell)
		{
			IDictionary<TColumnKey, TCell> rowDict;
			if (!rows.TryGetValue(row, out rowDict))
			{
				rowDict = new Dictionary<TColumnKey, TCell>();
				rows[row] = rowDict;
			}
			IDictionary<TRowKey, TCell> columnDict;
			if (!columns.TryGetValue(column, out columnDict))
			{
				columnDict = new Dictionary<TRowKey, TCell>();
				columns[column] = columnDict;
			}
			// The counter grows only when the pair is new. For example, Set(r, c, a) followed by
			// Set(r, c, b) leaves count at 1 and replaces the value in both indexes.
			int oldCount = columnDict.Count;
			columnDict[row] = cell;
			if (columnDict.Count > oldCount)
				count++;
			rowDict[column] = cell;
		}

		public bool Remove(TRowKey row, TColumnKey column)
		{
			IDictionary<TColumnKey, TCell> rowDict;
			if (!rows.TryGetValue(row, out rowDict))
				return false;
			// The row and column entries themselves stay even when their inner dictionary becomes
			// empty, so RowKeys and ColumnKeys still list them.
			if (rowDict.Remove(column))
			{
				columns[column].Remove(row);
				count--;
				return true;
			}
			return false;
		}

		public bool RemoveRow(TRowKey row)
		{
			return RemoveDimension(rows, columns, row);
		}

		public bool RemoveColumn(TColumnKey column)
		{
			return RemoveDimension(columns, rows, column);
		}

		private bool RemoveDimension<T1, T2>(IDictionary<T1, IDictionary<T2, TCell>> dim1, IDictionary<T2, IDictionary<T1, TCell>> dim2, T1 key)
		{
			// Drops the whole inner dictionary for the key from the first index; its cells are
			// counted down below through the other index.
			if (!dim1.Remove(key))
				return false;
			foreach (var dim2Dict in dim2.Values)
			{
				// Each cross dictionary holds at most one cell for this key, so count falls by
				// exactly the number of cells the row or column had.
				if (dim2Dict.Remove(key))
					count--;
			}
			return true;
		}

		public int Count => count;

		public bool IsEmpty => count == 0;

		public void Clear()
		{
			rows.Clear();
			columns.Clear();
			count = 0;
		}

		public bool TryGetValue(TRowKey row, TColumnKey column, out TCell cell)
		{
			IDictionary<TColumnKey, TCell> rowDict;
			if (!rows.TryGetValue(row, out rowDict))
			{
				cell = default(TCell);
				return false;
			}
			return rowDict.TryGetValue(column, out cell);
		}

		public TCell Get(TRowKey row, TColumnKey column)
		{
			TCell cell;
			// A missing cell returns default(TCell), which the caller cannot tell apart from a
			// stored default value; use TryGetValue when that matters.
			TryGetValue(row, column, out cell);
			return cell;
		}

		public IEnumerable<KeyValuePair<TColumnKey, TCell>> GetRow(TRowKey row)
		{
			IDictionary<TColumnKey, TCell> rowDict;
			if (!rows.TryGetValue(row, out rowDict))
				return Enumerable.Empty<KeyValuePair<TColumnKey, TCell>>();
			// Returns the bag's own inner dictionary as an enumerable, so later changes to this
			// row show through it.
			return rowDict;
		}

		public IEnumerable<KeyValuePair<TRowKey, TCell>> GetColumn(TColumnKey column)
		{
			IDictionary<TRowKey, TCell> colDict;
			if (!columns.TryGetValue(column, out colDict))
				return Enumerable.Empty<KeyValuePair<TRowKey, TCell>>();
			return colDict;
		}

		public void MergeWith(IEnumerable<CellTriple<TRowKey, TColumnKey, TCell>> other)
		{
			foreach (var tuple in other)
				Set(tuple.Row, tuple.Column, tuple.Cell);
		}

		public void MergeWith(IEnumerable<CellTriple<TRowKey, TColumnKey, TCell>> other, Func<TCell, TCell, TCell> merge)
		{
			foreach (var tuple in other)
			{
				TCell newValue;
				// The merge function receives the existing value first and the incoming value
				// second; cells missing from this bag take the incoming value unchanged.
				if (TryGetValue(tuple.Row, tuple.Column, out newValue))
					newValue = merge(newValue, tuple.Cell);
				else
					newValue = tuple.Cell;
				Set(tuple.Row, tuple.Column, newValue);
			}
		}

		public void SortRowKeys(Comparison<TRowKey> comparison)
		{
			rows.SortKeys(comparison);
		}

		public void SortColumnKeys(Comparison<TColumnKey> comparison)
		{
			columns.SortKeys(comparison);
		}

		#region Serialization

		public void WriteBinary(BinaryWriter writer,
								Action<BinaryWriter, TRowKey> rowKeySaver,
								Action<BinaryWriter, TColumnKey> columnKeySaver,
								Action<BinaryWriter, TRowKey, TColumnKey, TCell> valueSaver,
								Func<TRowKey, TColumnKey, TCell, bool> cellFilter = null)
		{
			if(cellFilter == null)
				cellFilter = (r, k, v) => true;

			// Collects only rows that have at least one cell passing the filter, so rows whose
			// cells are all filtered out are not written at all.
			var rowKeys = this.Where(c => cellFilter(c.Row, c.Column, c.Cell))
							  .Select(cell => cell.Row)
							  .Distinct()
							  .ToList();
			// Written as a 32-bit count; ReadBinary reads it back with ReadInt32 in the same
			// order, and the saver and loader callbacks must read exactly what the other side
			// wrote.
			writer.Write(rowKeys.Count);
			foreach (var row in rowKeys)
			{
				rowKeySaver(writer, row);
				var kvps = this.GetRow(row).Where(kvp => cellFilter(row, kvp.Key, kvp.Value)).ToList();
				writer.Write(kvps.Count);
				foreach (var kvp in kvps)
				{
					columnKeySaver(writer, kvp.Key);
					valueSaver(writer, row, kvp.Key, kvp.Value);
				}
			}
		}

		public static CellBag2D<TRowKey, TColumnKey, TCell> ReadBinary(BinaryReader reader,
													Func<BinaryReader, TRowKey> rowKeyLoader,
													Func<BinaryReader, TColumnKey> columnKeyLoader,
													Func<BinaryReader, TRowKey, TColumnKey, TCell> valueLoader)
		{
			var result = new CellBag2D<TRowKey, TColumnKey, TCell>();
			// Rebuilds the bag through Set, so both indexes and the counter are filled exactly as
			// for cells added by hand.
			var rowCount = reader.ReadInt32();
			for(int i = 0; i < rowCount; i++)
			{
				var row = rowKeyLoader(reader);
				var rowValueCount = reader.ReadInt32();
				for(int j = 0; j < rowValueCount; j++)
				{
					var col = columnKeyLoader(reader);
					result.Set(row, col, valueLoader(reader, row, col));
				}
			}
			return result;
		}

		#endregion

		#region Indexers

		/// <summary>
		/// Lets callers write bag[row][column] for both reading and writing; reading goes through
		/// Get and so does not create the row.
		/// </summary>
		private struct IndexerHelper : ITableSlice<TColumnKey, TCell>
		{
			private readonly CellBag2D<TRowKey, TColumnKey, TCell> parent;
			private readonly TRowKey row;

			public IndexerHelper(CellBag2D<TRowKey, TColumnKey, TCell> parent, TRowKey row)
			{
				this.parent = parent;
				this.row = row;
			}

			public TCell this[TColumnKey key]
			{
				get { return parent.Get(row, key); }
				set { parent.Set(row, key, value); }
			}
		}

		public ITableSlice<TColumnKey, TCell> this[TRowKey key] => new IndexerHelper(this, key);

		#endregion


		#endregion

		#region IEnumerable<Tuple>

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public IEnumerator<CellTriple<TRowKey, TColumnKey, TCell>> GetEnumerator()
		{
			// Walks the row index, yielding one triple per cell in row order and then in each
			// row's inner dictionary order.
			return rows.SelectMany(rowKvp => rowKvp.Value,
								(rowKvp, columnKvp) => new CellTriple<TRowKey, TColumnKey, TCell>(rowKvp.Key, columnKvp.Key, columnKvp.Value))
					.GetEnumerator();
		}

		#endregion
	}


	public struct CellTriple<TRowKey, TColumnKey, TCell> : IEquatable<CellTriple<TRowKey, TColumnKey, TCell>>
	{
		public readonly TRowKey Row;
		public readonly TColumnKey Column;
		public readonly TCell Cell;

		public CellTriple(TRowKey row, TColumnKey column, TCell cell)
		{
			Row = row;
			Column = column;
			Cell = cell;
		}

		public bool Equals(CellTriple<TRowKey, TColumnKey, TCell> other)
		{
			return EqualityComparer<TRowKey>.Default.Equals(Row, other.Row) &&
				   EqualityComparer<TColumnKey>.Default.Equals(Column, other.Column) &&
				   EqualityComparer<TCell>.Default.Equals(Cell, other.Cell);
		}

		public override bool Equals(object obj)
		{
			return !ReferenceEquals(null, obj) && obj is CellTriple<TRowKey, TColumnKey, TCell> && Equals((CellTriple<TRowKey, TColumnKey, TCell>)obj);
		}

		public override int GetHashCode()
		{
			// Combines the three element hashes with the multiplier 397 so that swapping the row
			// and column values normally gives a different hash.
			return (((EqualityComparer<TRowKey>.Default.GetHashCode(Row) * 397) ^ EqualityComparer<TColumnKey>.Default.GetHashCode(Column)) * 397) ^ EqualityComparer<TCell>.Default.GetHashCode(Cell);
		}
	}
}
