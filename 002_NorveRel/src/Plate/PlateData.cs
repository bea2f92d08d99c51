/*
 * Bundles a map item with its track list, groups and per-track data.
 */
using System;
using System.Collections.Generic;
using Qualara.Db;
using NorveRel.CommonModels;
using NorveRel.Tree;

namespace NorveRel.Plate
{
    public class PlateData : ICloneable
    {
        public IMapItem MapItem { get; set; }
        public IList<TrackInfo> TrackItems { get; set; }
        public IDictionary<NumId, GroupInfo> Groups { get; set; }
        public IDictionary<NumId, ITrackData> TrackData { get; set; }

        /// <summary>
        /// Copies the TrackData dictionary and TrackItems list, so adding or removing entries does
        /// not affect the original; the track objects themselves, MapItem and Groups stay shared.
        /// </summary>
        public object Clone()
        {
            PlateData retVal = (PlateData) this.MemberwiseClone();
            if (this.TrackData != null)
                retVal.TrackData = new Dictionary<NumId, ITrackData>(this.TrackData);
            if (this.TrackItems != null)
                retVal.TrackItems = new List<TrackInfo>(this.TrackItems);
            return retVal;
        }
    }
}
