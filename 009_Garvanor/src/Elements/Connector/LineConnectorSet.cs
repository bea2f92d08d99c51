/*
 * Groups the line connectors drawn between two tracks of two plates, marks some of them as
 * representative, and attaches them to a scene root under one container element. The constructor
 * picks representatives once, after the base has stored the tracks. AddConnectors builds the
 * container that RemoveConnectors later detaches. Equality and hashing use only the two plates and
 * two tracks, not the connector list.
 */
using System;
using System.Collections.Generic;
using Qualara.Collections.Generic;
using LandaNor.EngineLib;
using Garvanor.Elements.Tracks;

namespace Garvanor.Elements.Connector
{
    public class LineConnectorSet : ConnectorSet, IEquatable<LineConnectorSet>
    {
        public readonly IList<ConnectorElement> Connectors;
        public IList<ConnectorElement> Represetatives;

        public LineConnectorSetElement Container { get; set; }

        /// <summary>
        /// The base constructor runs first, so Track1 and Track2 are already set when
        /// DefineRepresentativeConnectors reads their heights.
        /// </summary>
        public LineConnectorSet(Plate plate1, Plate plate2, Track track1, Track track2, IList<ConnectorElement> connectors) : base(plate1, plate2, track1, track2)
        {
            Connectors = connectors;
            DefineRepresentativeConnectors();
            Container = null;
        }

        public override IEnumerable<AbstractBaseElement> Elements
        {
            get
            {
                return Connectors;
            }
        }

        public override void SetVisibilityForAll(bool visibility)
        {
            IsVisible = visibility;
            // Each direction is checked separately, so a heat map track is shown or hidden only
            // when the track on the other side is not a heat map.
            ShowHideHeatMap(Track1, Track2, visibility);
            ShowHideHeatMap(Track2, Track1, visibility);
        }

        private void ShowHideHeatMap(Track fromTrack, Track toTrack, bool visibility)
        {
            HeatMapTrack t = fromTrack as HeatMapTrack;
            if (t != null && !(toTrack is HeatMapTrack))
            {
                t.HeatMapVisible = visibility;
            }
        }

        /// <summary>
        /// Above 1000 connectors, this buckets them by start Y on Track1 and end Y on Track2 and
        /// flags only the first connector of each crowded bucket. Otherwise it flags every
        /// connector. Connectors not flagged here keep whatever IsRepresentative value they already
        /// had.
        /// </summary>
        public void DefineRepresentativeConnectors()
        {
            if (Connectors.Count > 1000)
            {
                // For 5000 connectors, SCALE is 100 and CARRIEGES is (5000 / 5.0) / 100 = 10, and
                // each track height is split into 100 bands.
                int SCALE = Connectors.Count / 50;
                int CARRIEGES = (int) ((Connectors.Count / 5.0f) / SCALE);
                float heightStep1 = Track1.Height / SCALE;
                float heightStep2 = Track2.Height / SCALE;

                QualaraDictionary<float, QualaraDictionary<float, List<ConnectorElement>>> groupedConnectors = new QualaraDictionary<float, QualaraDictionary<float, List<ConnectorElement>>>();
                foreach (var c in Connectors)
                {
                    groupedConnectors[(int)(c.StartElement.Y / heightStep1)][(int)(c.EndElement.Y / heightStep2)].Add(c);
                }

                foreach (var c in groupedConnectors)
                {
                    foreach (var e in c.Value)
                    {
                        // A bucket needs more than CARRIEGES connectors to get a representative,
                        // so smaller buckets contribute none.
                        if (e.Value.Count > CARRIEGES)
                        {
                            e.Value[0].IsRepresentative = true;
                        }
                    }
                }
                
            }
            else
            {
                Connectors.ForEach(c => c.IsRepresentative = true);
            }
        }


        public override void AddConnectors(RootElement root, int zOrder)
        {
            // A new container is built on every call, replacing the reference to any earlier one.
            Container = new LineConnectorSetElement(this);
            foreach (var e in Elements)
            {
                Container.AddChild(e, 1);
            }
            root.AddChild(Container, zOrder);
        }

        public override void RemoveConnectors(RootElement root)
        {
            if (Container != null)
            {
                root.RemoveChild(Container);
            }
        }

        public bool Equals(LineConnectorSet other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Connectors are not compared, so two sets over the same plates and tracks are equal
            // whatever they hold.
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

            // This exact type check makes a derived instance unequal to a plain LineConnectorSet.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((LineConnectorSet)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the same four references that Equals compares, with null counting as 0.
                // The unchecked block lets the multiply by 397 wrap on overflow.
                var hashCode = Plate1 != null ? Plate1.GetHashCode() : 0;
                hashCode = (hashCode*397) ^ (Plate2 != null ? Plate2.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (Track1 != null ? Track1.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (Track2 != null ? Track2.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
