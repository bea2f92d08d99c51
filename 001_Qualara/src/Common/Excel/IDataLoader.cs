/*
 * Loads a spreadsheet from a stream or a file name, either into a whole DataTable or as a
 * disposable connection whose IDataReader streams the rows. The sheet name may be null, and a flag
 * says whether the first row holds headers.
 */
using System.Data;
using System.IO;
using JetBrains.Annotations;

namespace Qualara.Common.Excel
{
    public interface IDataLoader
    {
        DataTable LoadData(Stream file, [CanBeNull] string sheetName, bool firstRowHeaders);
        DataTable LoadData(string fileName, [CanBeNull] string sheetName, bool firstRowHeaders);
        IQualaraExcelConnection StreamData(Stream file, [CanBeNull] string sheetName, bool firstRowHeaders);
        IQualaraExcelConnection StreamData(string fileName, [CanBeNull] string sheetName, bool firstRowHeaders);
    }
}
