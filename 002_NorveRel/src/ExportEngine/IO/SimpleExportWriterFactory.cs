using System;
using System.Linq;

using NorveRel.Annot;
using NorveRel.DataStore;
using NorveRel.Export;
using NorveRel.Marker;
using NorveRel.Plate;
using NorveRel.Sequence;
using NorveRel.Session;
using NorveRel.Tree;

namespace NorveRel.ExportEngine.IO
{
    /// <summary>
    /// Hands out the project's writer for each file format: CSV, FASTA and GenBank, chosen by the
    /// type of the format's options. A file extension, when given, must be one of that format's.
    /// The GenBank writer gets the stores the container wires into this factory.
    /// </summary>
    public class SimpleExportWriterFactory : IExportWriterFactory
    {
        public TreeStore TreeStore { get; set; }
        public PlateStore PlateStore { get; set; }
        public PropertyStore PropertyStore { get; set; }
        public SequenceStore SequenceStore { get; set; }
        public IAnnotDao AnnotDao { get; set; }
        public IMarkerDao MarkerDao { get; set; }
        public ISessionLogger Logger { get; set; }

        public IExportWriter GetExportWriter(ExportFileOptions options, string fileExtension = null)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));
            if (!string.IsNullOrEmpty(fileExtension)
                && options.FileExtensions?.Contains(fileExtension.TrimStart('.'), StringComparer.OrdinalIgnoreCase) != true)
                return null;

            if (options is CsvExportFileOptions) return new CsvExportWriter();
            if (options is FastaExportFileOptions) return new FastaExportWriter();
            if (options is GenbankExportFileOptions) return new GenbankExportWriter { TreeStore = TreeStore, PlateStore = PlateStore, PropertyStore = PropertyStore,
                SequenceStore = SequenceStore, AnnotDao = AnnotDao, MarkerDao = MarkerDao, Logger = Logger };
            return null;
        }
    }
}
