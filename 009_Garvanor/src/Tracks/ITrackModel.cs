/*
 * Describes a track model that keeps a loaded nucleotide range, which it can update or partly
 * discard, and reports each change through an event.
 */
using System;
using System.Collections.Generic;
using NorveRel.Highlight;
using Qualara.Common;
using JetBrains.Annotations;

namespace Garvanor.Tracks
{
    public interface ITrackModel
    {
        String Name { get; }
        int? ElementCount { get; set; }
        Interval LoadedNucRange { get; }
        void DiscardNucRange(Interval nucRange);
        void DiscardNucRangeChunks(Interval oldNucRange, Interval newNucRange);
        bool UpdateNucRange(Interval newNucRange);
        event EventHandler<LoadedNucRangeArgs> LoadedNucRangeChanged;

        /// <summary>
        /// Callers must handle a null result, which the annotation allows.
        /// </summary>
        [CanBeNull]
        IEnumerable<IItemHighlight> GetFeaturesInRange(IntervalD modelRange);
    }
}
