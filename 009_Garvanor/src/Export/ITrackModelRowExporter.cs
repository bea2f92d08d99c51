/*
 * Disposable row exporter with write-only TrackModel and inner Exporter properties.
 */
using System;
using NorveRel.Export;
using Garvanor.Tracks;

namespace Garvanor.Export
{
    public interface ITrackModelRowExporter : IRowExporter, IDisposable
    {
        TrackModel TrackModel { set; }
        IRowExporter Exporter { set; }
    }
}
