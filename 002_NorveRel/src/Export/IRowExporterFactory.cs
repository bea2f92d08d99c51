using static NorveRel.CommonModels.Maps;

namespace NorveRel.Export
{
    /// <summary>
    /// Interface to factory which returns objects for export
    /// </summary>
    public interface IRowExporterFactory
    {
        /// <summary>
        /// Returns an IDisposable exporter for the given track type.
        /// </summary>
        IRowExporter GetExporter(TrackType trackType);

    }
}
