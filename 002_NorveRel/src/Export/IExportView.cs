namespace NorveRel.Export
{
    /// <summary>
    /// Interface to datasource results view window 
    /// </summary>
    public interface IExportView
    {
        /// <summary>
        /// Export view model
        /// </summary>
        ExportViewModel Model { get; }

        /// <summary>
        /// Update view
        /// </summary>
        /// <param name="changes">Datasource result data</param>
        void Update(ExportData changes);
    }
}
