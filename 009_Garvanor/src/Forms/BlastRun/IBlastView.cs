namespace Garvanor.Forms.BlastRun
{
    /// <summary>
    /// Useful when multiple Views for the same controller of a model.
    /// </summary>
    public interface IBlastView
    {
        /// <summary>
        /// Loaded and selected items arrive as separate flag sets; busy state comes through
        /// HandleBusyChanged.
        /// </summary>
        void HandleDataChanged(BlastHitDetailsController.Items loadedItems, BlastHitDetailsController.Items selectedItems);
        void HandleBusyChanged(BlastHitDetailsController.Items busyItems);
        BlastHitDetailsController Controller { set; }
    }
}
