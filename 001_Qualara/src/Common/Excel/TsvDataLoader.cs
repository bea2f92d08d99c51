/*
 * A tab-separated variant of CsvDataLoader. Both overrides fix the delimiter to tab with the other
 * defaults, skip GuessFormat and ignore the sheet name.
 */
using System.Data;
using System.IO;
using JetBrains.Annotations;

namespace Qualara.Common.Excel {
    public class TsvDataLoader : CsvDataLoader {

        public override DataTable LoadData(Stream file, string sheetName, bool firstRowHeaders) {
            return LoadData(file, new CsvFormatDescriptor('\t'), firstRowHeaders);
        }

        public override IQualaraExcelConnection StreamData(Stream file, string sheetName, bool firstRowHeaders) {
            return new CsvReaderConnection(file, CreateReader(file, new CsvFormatDescriptor('\t', firstRowHeaders: firstRowHeaders), firstRowHeaders));
        }
    }
}
