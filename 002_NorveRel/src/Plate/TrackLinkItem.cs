/*
 * Holds one track's nullable check flags, keyed by the names of other tracks, and raises
 * PropertyChanged for a flag when asked to notify.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Qualara.Collections.Generic;
using Qualara.Db;
using JetBrains.Annotations;

namespace NorveRel.Plate {
    public class TrackLinkItem : INotifyPropertyChanged
    {
        public const string TRACK_CHECKS = "TrackChecks.";
        public string TrackName { get; private set; }
        public readonly QualaraDictionary<string, bool?> TrackChecks;
        public event PropertyChangedEventHandler PropertyChanged;
        public TrackLinkItem(string trackName, [CanBeNull]IEnumerable<string> trackNames)
        {
            TrackName = trackName;
            TrackChecks = new QualaraDictionary<string, bool?>();
            if (trackNames != null) {
                foreach ( var columnName in trackNames) {
                    // Initial checks are set to true without notification, since no handler can
                    // have subscribed while the constructor runs.
                    SetCheck(columnName,true,false);
                }
            }
        }

        public void SetCheck(string columnName, bool value, bool sendNotification)
        {
            TrackChecks[columnName] = value;
            if (!sendNotification || PropertyChanged == null) {
                return;
            }
            // The property name is the TRACK_CHECKS prefix plus the column name, so column "A"
            // gives "TrackChecks.A".
            PropertyChanged(this, new PropertyChangedEventArgs(TRACK_CHECKS+columnName));
        }
    }
}
