using System;
using System.Drawing;
using NorveRel.QuantModels;
using TorleNex;
using Qualara.Common;
using Qualara.Db;

namespace Garvanor.Tracks.Quant
{
    /// <summary>
    /// Lane loading is split in two: LoadNucRange does background work without touching the model,
    /// then MergeNucRange applies the result on the main thread.
    /// </summary>
    public interface IQuantLaneModel : ITrackModel
    {
        NumId LaneId { get; }
        NumId GenomeDnaId { get; }

        LowResQuantModel LowResHeatMap { get; }

        void OnLoadedNucRangeChanged(LoadedNucRangeArgs e);

        Color? Color { get; set; }
        // Subscribe to make sure you can handle a change.
        event EventHandler ColorChanged;

        /// <summary>
        /// Turns a raw lane value into display text; the format is up to each lane.
        /// </summary>
        string FormatMagnitude(double magnitude);

        /// <summary>
        /// Synchronous load that reports success as a bool.
        /// </summary>
        bool Load();

        // Starts loading data for the range, e.g. asynchronous loading or "preloading".
        // Answers the data that will be used in MergeNucRange when ready.
        // Will be null when no loading is needed. 
        // Cannot update the model (because we might in mid-draw).
        object LoadNucRange(Interval nucRange);

        // Finishes loading the data.
        // Loaded data that was previously answered by LoadNucRange. 
        // Back on the main thread the model can now replace its internal data. 
        void MergeNucRange(Interval nucRange, object loadedData);
    }
}
