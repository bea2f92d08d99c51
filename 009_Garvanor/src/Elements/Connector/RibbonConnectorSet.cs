/*
 * Represents the ribbon-style connections between two tracks of two plates. The ribbon list is
 * handed to a RibbonConnectorSetElement, which is added to the scene root at the given z-order.
 * The set exposes no child elements of its own, so drawing goes through that container. Equality
 * and hashing use only the plates and tracks.
 */
using System.Collections.Generic;
using NorveRel.Plate;
using LandaNor.EngineLib;
using Garvanor.Elements.Tracks;

namespace Garvanor.Elements.Connector
{
    public class RibbonConnectorSet : ConnectorSet
    {
        /// <summary>
        /// A shared empty array is returned by Elements, so each read allocates nothing.
        /// </summary>
        private static readonly AbstractBaseElement[] EMPTY = new AbstractBaseElement[0];

        private readonly IList<TrackConnectorRibbon> Ribbons;

        public RibbonConnectorSetElement Container { get; set; }

        public RibbonConnectorSet(Plate plate1, Plate plate2, Track track1, Track track2, IList<TrackConnectorRibbon> ribbons) : base(plate1, plate2, track1, track2)
        {
            Ribbons = ribbons;
        }

        public override IEnumerable<AbstractBaseElement> Elements
        {
            get
            {
                return EMPTY;
            }
        }
        public override void SetVisibilityForAll(bool visibility)
        {
            // The static SyntenyTrack.RIBBONS_ARE_VISIBLE flag can force the set hidden, so a
            // request to show it is honored only while that flag is true.
            visibility = visibility && SyntenyTrack.RIBBONS_ARE_VISIBLE;
            IsVisible = visibility;
        }

        public override void AddConnectors(RootElement root, int zOrder)
        {
            Container = new RibbonConnectorSetElement(this, Ribbons);
            root.AddChild(Container, zOrder);
            // Elements returns EMPTY, so this loop assigns no parent.
            foreach (var e in Elements)
            {
                e.Parent = Container;
            }
        }
        public override void RemoveConnectors(RootElement root)
        {
            // Detaches the container created by the most recent AddConnectors call.
            root.RemoveChild(Container);
        }

        public bool Equals(RibbonConnectorSet other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // This uses the same key as LineConnectorSet, so the ribbons are not compared.
            return Equals(Plate1, other.Plate1) && Equals(Plate2, other.Plate2) && Equals(Track1, other.Track1) && Equals(Track2, other.Track2);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((RibbonConnectorSet)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = Plate1 != null ? Plate1.GetHashCode() : 0;
                hashCode = (hashCode*397) ^ (Plate2 != null ? Plate2.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (Track1 != null ? Track1.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (Track2 != null ? Track2.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
