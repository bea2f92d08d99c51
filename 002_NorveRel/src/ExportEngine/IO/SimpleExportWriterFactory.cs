using System;
using System.Linq;

using NorveRel.Export;

namespace NorveRel.ExportEngine.IO
{
    /// <summary>
    /// Hands out the project's writer for each file format: CSV, FASTA and GenBank, chosen by the
    /// type of the format's options. A file extension, when given, must be one of that format's.
    /// </summary>
    public class SimpleExportWriterFactory : IExportWriterFactory
    {
        public IExportWriter GetExportWriter(ExportFileOptions options, string fileExtension = null)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));
            if (!string.IsNullOrEmpty(fileExtension)
                && options.FileExtensions?.Contains(fileExtension.TrimStart('.'), StringComparer.OrdinalIgnoreCase) != true)
                return null;

            if (options is CsvExportFileOptions) return new CsvExportWriter();
            if (options is FastaExportFileOptions) return new FastaExportWriter();
            if (options is GenbankExportFileOptions) return new GenbankExportWriter();
            return null;
        }
    }
}
