// Stand-in for Koogra (Net.SourceForge.Koogra), the Excel reader, which no registry here serves:
// only the types and members that the project's files call. NPOI reads the .xls and .xlsx files.
using System;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using NpoiWorkbook = NPOI.SS.UserModel.IWorkbook;
using NpoiSheet = NPOI.SS.UserModel.ISheet;
using NpoiRow = NPOI.SS.UserModel.IRow;
using NpoiCell = NPOI.SS.UserModel.ICell;

namespace Net.SourceForge.Koogra
{
	public interface IWorkbook
	{
		IWorksheets Worksheets { get; }
	}

	public interface IWorksheets
	{
		IWorksheet GetWorksheetByIndex(int index);
		IWorksheet GetWorksheetByName(string name);
	}

	/// <summary>
	/// Row and column bounds are inclusive indexes from 0; a sheet without rows has FirstRow above LastRow.
	/// </summary>
	public interface IWorksheet
	{
		uint FirstRow { get; }
		uint LastRow { get; }
		uint FirstCol { get; }
		uint LastCol { get; }
		IRows Rows { get; }
	}

	public interface IRows
	{
		/// <summary>Never null: a row that the sheet doesn't hold has no cells.</summary>
		IRow GetRow(uint index);
	}

	public interface IRow
	{
		/// <summary>Null where the row has no cell.</summary>
		ICell GetCell(uint index);
	}

	public interface ICell
	{
		/// <summary>The cell's value as the sheet shows it, by its number format.</summary>
		string GetFormattedValue();
	}

	public static class WorkbookFactory
	{
		/// <summary>Reads an Excel 97-2003 (.xls, BIFF) workbook.</summary>
		public static IWorkbook GetExcelBIFFReader(Stream stream)
		{
			return new Workbook(new HSSFWorkbook(stream));
		}

		/// <summary>Reads an Excel 2007 and later (.xlsx) workbook.</summary>
		public static IWorkbook GetExcel2007Reader(Stream stream)
		{
			return new Workbook(new XSSFWorkbook(stream));
		}
	}

	internal class Workbook : IWorkbook, IWorksheets
	{
		private readonly NpoiWorkbook book;
		private readonly DataFormatter formatter = new DataFormatter();
		private readonly IFormulaEvaluator evaluator;

		public Workbook(NpoiWorkbook book)
		{
			this.book = book;
			evaluator = book.GetCreationHelper().CreateFormulaEvaluator();
		}

		public IWorksheets Worksheets { get { return this; } }

		public IWorksheet GetWorksheetByIndex(int index)
		{
			return new Worksheet(this, book.GetSheetAt(index));
		}

		public IWorksheet GetWorksheetByName(string name)
		{
			var sheet = book.GetSheet(name);
			if (sheet == null)
				throw new ArgumentException("No worksheet named " + name, "name");
			return new Worksheet(this, sheet);
		}

		internal string Format(NpoiCell cell)
		{
			return formatter.FormatCellValue(cell, evaluator);
		}
	}

	internal class Worksheet : IWorksheet, IRows
	{
		private readonly Workbook book;
		private readonly NpoiSheet sheet;

		public Worksheet(Workbook book, NpoiSheet sheet)
		{
			this.book = book;
			this.sheet = sheet;
			int firstCol = int.MaxValue, lastCol = -1;
			foreach (NpoiRow row in sheet)
			{
				if (row.LastCellNum <= 0)
					continue;
				firstCol = Math.Min(firstCol, row.FirstCellNum);
				lastCol = Math.Max(lastCol, row.LastCellNum - 1);
			}
			FirstCol = lastCol < 0 ? 0 : (uint) firstCol;
			LastCol = lastCol < 0 ? 0 : (uint) lastCol;
			bool empty = sheet.PhysicalNumberOfRows == 0;
			FirstRow = empty ? 1 : (uint) sheet.FirstRowNum;
			LastRow = empty ? 0 : (uint) sheet.LastRowNum;
		}

		public uint FirstRow { get; private set; }
		public uint LastRow { get; private set; }
		public uint FirstCol { get; private set; }
		public uint LastCol { get; private set; }
		public IRows Rows { get { return this; } }

		public IRow GetRow(uint index)
		{
			return new Row(book, sheet.GetRow((int) index));
		}
	}

	internal class Row : IRow
	{
		private readonly Workbook book;
		private readonly NpoiRow row;

		public Row(Workbook book, NpoiRow row)
		{
			this.book = book;
			this.row = row;
		}

		public ICell GetCell(uint index)
		{
			var cell = row == null ? null : row.GetCell((int) index);
			return cell == null ? null : new Cell(book, cell);
		}
	}

	internal class Cell : ICell
	{
		private readonly Workbook book;
		private readonly NpoiCell cell;

		public Cell(Workbook book, NpoiCell cell)
		{
			this.book = book;
			this.cell = cell;
		}

		public string GetFormattedValue()
		{
			return book.Format(cell);
		}
	}
}
