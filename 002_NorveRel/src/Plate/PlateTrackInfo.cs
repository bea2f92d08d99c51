/*
 * Adds a shown flag and display strings to TrackInfo, with Clone giving a shallow copy.
 */
using System;
using NorveRel.CommonModels;

namespace NorveRel.Plate
{
    public class PlateTrackInfo : TrackInfo, ICloneable
    {
        public bool IsShown { get; set; }

        public string TrackIdStr
        {
            get { return TrackId != null ? TrackId.ToString() : ""; }
        }

        public string DateUpdatedStr
        {
            // Formats the date with the current culture's short date pattern; a missing date, like
            // a missing track id, shows as an empty string.
            get { return DateUpdated != null ? String.Format("{0:d}", DateUpdated.Value) : ""; }
        }

        public string IsShownStr
        {
            get { return IsShown ? "Yes" : "No"; }
        }

        public string ElementCountStr
        {
            get { return ElementCount.ToString() ?? String.Empty; }
        }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
