/*
 * Extends TrackLinkPair with UI-facing state: a connector count, a linked flag and a busy flag.
 * ConnectorCount and Linked raise PropertyChanged when their values change, so bound controls
 * refresh. Equality and hashing come only from the base pair, so two actions for the same tracks
 * are equal whatever their flags. That keeps them usable as dictionary or set keys while their UI
 * state changes.
 */
using System;
using System.ComponentModel;
using NorveRel.Plate.Link;
using JetBrains.Annotations;
namespace Garvanor.Controls.Stage
{
    /// <summary>
    /// A superset of <see cref="TrackLinkPair"/> with additional flags per the UI layer.
    /// </summary>
    public class TrackLinkPairAction : TrackLinkPair, IEquatable<TrackLinkPairAction>, INotifyPropertyChanged
    {
        private int? _connectorCount;
        private bool _linked;

        public int? ConnectorCount
        {
            get => _connectorCount;
            set
            {
                if (_connectorCount == value)
                    return;
                _connectorCount = value;
                // The notification is raised under the name "ConnectorCountText" rather than the
                // property's own name, so only listeners using that name react.
                OnPropertyChanged("ConnectorCountText");
            }
        }

        public bool Linked
        {
            get => _linked;
            set
            {
                if (_linked == value)
                    return;
                _linked = value;
                OnPropertyChanged(nameof(Linked));
            }
        }

        /// <summary>
        /// Busy has no change notification; bindings see a new value only when they re-read it.
        /// </summary>
        public bool Busy { get; set; }

        public TrackLinkPairAction([NotNull] TrackIdentifier track1, [NotNull] TrackIdentifier track2, bool linked)
            : base(track1, track2)
        {
            // Setting Linked here goes through the setter, but no handler can be attached yet, and
            // a false value causes no change at all.
            Linked = linked;
            Busy = false;
        }

        /// <summary>
        /// Both identifiers are built from the link's track models, taking each map's MapId and
        /// each track's Name.
        /// </summary>
        public TrackLinkPairAction(PlateLink link, bool linked) : this(new TrackIdentifier
        {
            MapId = link.FromTrackModel.MapModel.MapId,
            TrackName = link.FromTrackModel.Name
        }, new TrackIdentifier
        {
            MapId = link.ToTrackModel.MapModel.MapId,
            TrackName = link.ToTrackModel.Name
        }, linked)
        {
        }

        #region Equality
        
        public bool Equals(TrackLinkPairAction other)
        {
            // Linked, ConnectorCount and Busy play no part in equality.
            return base.Equals(other);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Any TrackLinkPair is accepted, so a plain base pair with the same tracks equals this
            // action.
            if (!(obj is TrackLinkPair))
            {
                return false;
            }

            return base.Equals((TrackLinkPair) obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        public override string ToString()
        {
            // For example, tracks 3/North and 5/South with Linked true give "3.North x 5.South:
            // True".
            return $"{Track1.MapId}.{Track1.TrackName} x {Track2.MapId}.{Track2.TrackName}: {Linked}";
        }
    }
}
