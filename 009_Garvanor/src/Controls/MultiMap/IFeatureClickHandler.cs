/*
 * Handles left clicks on line features. It declares the track types it serves and returns a bool
 * from each click.
 */
using System.Collections.Generic;
using static NorveRel.CommonModels.Maps;
using NorveRel.MultiMap;

namespace Garvanor.Controls.MultiMap
{
    public interface IFeatureClickHandler
    {
        ICollection<TrackType> TrackTypes { get; }

        bool HandleLeftClick(IVarietyLine line, ILineFeature feature);
    }
}
