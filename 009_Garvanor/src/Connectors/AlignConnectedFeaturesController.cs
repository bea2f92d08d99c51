/*
 * Rescales and moves the plate of each connected element so that it lines up with a target
 * element's plate. Each element must sit in a Track whose parent is a Plate with a ruler. When
 * both tracks use the same distance unit, the scale comes straight from the rulers. When the units
 * differ, connector midpoints lying near both elements serve as anchors, and core intervals found
 * from those anchors give a length ratio. ConnectorSets must be assigned first, because only those
 * connectors are consulted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Exceptions;
using static NorveRel.CommonModels.Maps;
using NorveRel.MultiMap;
using LandaNor.EngineLib;
using Garvanor.Elements;
using Garvanor.Elements.Connector;
using Garvanor.Elements.Tracks;
using ConnectorSet = Garvanor.Elements.Connector.ConnectorSet;

namespace Garvanor.Connectors
{
    public class AlignConnectedFeaturesController
    {
        /// <summary>
        /// The list object is never replaced: the ConnectorSets setter clears it and copies in the
        /// new sets, and assigning null leaves it empty.
        /// </summary>
        private readonly IList<ConnectorSet> connectorSets;
        /// <summary>
        /// CUTOFF and NUMBER_BINS are passed to MultiMapUtils.FindCoreInterval for both sides of an
        /// alignment.
        /// </summary>
        private const double CUTOFF = 0.75;
        private const int NUMBER_BINS = 10;
        /// <summary>
        /// Element spans are widened on each side by one fifteenth of the map's coordinate range.
        /// For a map running from 0 to 300, that is 20 units.
        /// </summary>
        private const int MAP_LENGTH_DIVIDEND = 15;
        private const int NUM_MATRIX_CELLS = 10;

        public IList<ConnectorSet> ConnectorSets
        {
            // Returns a copy, so changes the caller makes to it do not reach the list used for
            // alignment.
            get => connectorSets.ToList();
            set
            {
                connectorSets.Clear();
                if (value != null) connectorSets.AddRange(value);
            }
        }

        public AlignConnectedFeaturesController()
        {
            connectorSets = new List<ConnectorSet>();
        }
        
        public void AlignConnectedFeatures(AbstractBaseElement targetElement,
            IList<AbstractBaseElement> connectedElements)
        {
            // Each connected element is aligned on its own against the same target. An empty list
            // does nothing.
            foreach (AbstractBaseElement connectedElement in connectedElements)
            {
                ZoomPlateToAlignElements(connectedElement, targetElement);
            }
        }
        
        private void ZoomPlateToAlignElements(AbstractBaseElement sourceElement, 
            AbstractBaseElement targetElement)
        {
            // The plate is found two levels up (element, then track, then plate). A missing link,
            // a wrong type or an absent ruler ends the method without moving anything.
            Plate sourcePlate = sourceElement?.Parent?.Parent as Plate;
            RulerTrack sourceRuler = sourcePlate?.RulerTrack;
            Plate targetPlate = targetElement?.Parent?.Parent as Plate;
            RulerTrack targetRuler = targetPlate?.RulerTrack;

            if (sourceRuler == null || targetRuler == null) return;
            Track targetTrack = targetElement?.Parent as Track;
            if (targetTrack == null) return;
            DistanceUnitTypes targetUnitType = targetTrack.Model.MapModel.DistanceUnitType;
            Track sourceTrack = sourceElement?.Parent as Track;
            if (sourceTrack == null) return;
            DistanceUnitTypes sourceUnitType = sourceTrack.Model.MapModel.DistanceUnitType;

            double scale = 0;

            if (targetUnitType.Equals(sourceUnitType))
            {          
                // With the same units, the scale is the target plate's ScaleY times the ratio of
                // local size per model unit on the two rulers. For example, ScaleY 2 with 4 local
                // units per model unit on the target and 2 on the source gives 4.
                scale = targetPlate.ScaleY * (double) targetRuler.FromModelSizeToLocalSize(1)
                        / sourceRuler.FromModelSizeToLocalSize(1);
            }
            else
            {
                // Different units cannot be compared directly, so the length ratio of matching
                // stretches on the two maps is used instead.
                var coreIntervalInfo = DetermineIntervals(sourceElement, targetElement, sourceTrack, targetTrack);

                IntervalD sourceMarkerInterval = ResolveMapInterval(coreIntervalInfo.CoreSourceInterval,
                    sourceElement, sourceTrack);

                IntervalD targetMarkerInterval = ResolveMapInterval(coreIntervalInfo.CoreTargetInterval,
                    targetElement, targetTrack);
                scale = targetPlate.ScaleY * targetRuler.FromModelSizeToLocalSize((float) targetMarkerInterval.Length)
                        / sourceRuler.FromModelSizeToLocalSize((float) sourceMarkerInterval.Length);
            }

            // Passes the source element's local Y, the target element's screen Y from the target
            // ruler, and the scale to the source plate.
            sourcePlate.MoveToPosition(sourceElement.Y, targetRuler.FromLocalToScreenYd(targetElement.Y), scale);
        }

        private static IntervalD ResolveMapInterval(IntervalD coreInterval, AbstractBaseElement element,
            Track elementTrack)
        {
            // When no valid core interval was found, falls back to the element's own span widened
            // by the map delta. For example, span 100–110 on a 0–300 map gives 80–130.
            if (coreInterval.IsValid) return coreInterval;

            IntervalD coreResolvedInterval = ResolveElementMapInterval(element);
            double delta = (elementTrack.Model.MapModel.MaxCoord - elementTrack.Model.MapModel.MinCoord) / MAP_LENGTH_DIVIDEND;

            return new IntervalD(coreResolvedInterval.Start - delta, coreResolvedInterval.End + delta);
        }

        private CoreIntervalInfo DetermineIntervals(
            AbstractBaseElement sourceElement, AbstractBaseElement targetElement, Track sourceTrack,
            Track targetTrack)
        {
            // Only connectors between exactly these two tracks, in either orientation, count as
            // anchors.
            IEnumerable<ConnectedElement> connectedElements = GetConnectedElements(sourceTrack,
                targetTrack);

            IntervalD cultivarIntervalChrX = ResolveElementMapInterval(sourceElement);
            IntervalD cultivarIntervalChrY = ResolveElementMapInterval(targetElement);
            double delta1 = (sourceTrack.Model.MapModel.MaxCoord - sourceTrack.Model.MapModel.MinCoord) / MAP_LENGTH_DIVIDEND;
            double delta2 = (targetTrack.Model.MapModel.MaxCoord - targetTrack.Model.MapModel.MinCoord) / MAP_LENGTH_DIVIDEND;

            IntervalD marker1 = new IntervalD(cultivarIntervalChrX.Start - delta1 , cultivarIntervalChrX.End + delta1);
            IntervalD marker2 = new IntervalD(cultivarIntervalChrY.Start - delta2, cultivarIntervalChrY.End + delta2);

            List<double> chrXbestMarkerAnchors = new List<double>();
            List<double> chrYbestMarkerAnchors = new List<double>();
            foreach (ConnectedElement connectedElement in connectedElements)
            {
                // A connector is kept only when Track2Position lies in the source window and
                // Track1Position lies in the target window, following the slot order set by
                // ProcessConnectedElement.
                if (marker1.Contains(connectedElement.Track2Position) &&
                    marker2.Contains(connectedElement.Track1Position))
                {
                    chrXbestMarkerAnchors.Add(connectedElement.Track2Position);
                    chrYbestMarkerAnchors.Add(connectedElement.Track1Position);
                }
            }

            // The anchor positions for each side are reduced to a core interval independently,
            // using the same bin count and cutoff.
            IntervalD chrXcoreInterval =
                MultiMapUtils.FindCoreInterval(chrXbestMarkerAnchors, NUMBER_BINS, CUTOFF); // 10 bins
            IntervalD chrYcoreInterval =
                MultiMapUtils.FindCoreInterval(chrYbestMarkerAnchors, NUMBER_BINS, CUTOFF);

            return new CoreIntervalInfo(chrXcoreInterval, chrYcoreInterval);
        }

        private struct CoreIntervalInfo
        {
            public readonly IntervalD CoreSourceInterval;
            public readonly IntervalD CoreTargetInterval;

            public CoreIntervalInfo(IntervalD coreSourceInterval, IntervalD coreTargetInterval)
            {
                CoreSourceInterval = coreSourceInterval;
                CoreTargetInterval = coreTargetInterval;
            }
        }

        private IEnumerable<ConnectedElement> GetConnectedElements(Track sourceTrack, Track targetTrack)
        {
            List<ConnectedElement> connectedElementsList = new List<ConnectedElement>();
            foreach (ConnectorSet cs in connectorSets.Where(cs =>
                (Equals(cs.Track1, targetTrack) && Equals(cs.Track2, sourceTrack)) ||
                (Equals(cs.Track2, targetTrack) && Equals(cs.Track1, sourceTrack))))
            {
                bool direction = Equals(cs.Track1, targetTrack); //determines whether track1 corresponds to source track or target track of displayed plate
                foreach (AbstractBaseElement element in cs.Elements)
                {
                    if (element is ConnectorElement connectorElement)
                    {
                        ConnectedElement connectedElement = ProcessConnectedElement(connectorElement, direction);

                        // Anchors whose midpoint is 0 or below on either track are dropped.
                        if (connectedElement.Track1Position > 0 && connectedElement.Track2Position > 0)  
                            connectedElementsList.Add(connectedElement);
                    }
                }
            }

            return connectedElementsList;
        }

        private ConnectedElement ProcessConnectedElement(ConnectorElement element, bool dir)
        {          
            IntervalD intervalChrX = ResolveElementMapInterval(element.StartElement);
            // Takes the midpoint of each end's span. For example, an interval starting at 40 with
            // length 20 gives 50.
            double chrXmidpointPosition = intervalChrX.Left + intervalChrX.Length / 2.0;

            IntervalD intervalChrY = ResolveElementMapInterval(element.EndElement);
            double chrYmidpointPosition = intervalChrY.Left + intervalChrY.Length / 2.0;

            // When cs.Track1 is the target track, the start and end midpoints fill Track1Position
            // and Track2Position in that order; otherwise they are swapped, so both orientations
            // fill the slots the same way.
            return dir
                ? new ConnectedElement(element, chrXmidpointPosition, chrYmidpointPosition)
                : new ConnectedElement(element, chrYmidpointPosition, chrXmidpointPosition);
        }

        private static IntervalD ResolveElementMapInterval(AbstractBaseElement element)
        {
            // Only markers, annotation genes and QTLs are supported. Any other element, including
            // a connector end of another type, throws QualaraException, which escapes
            // AlignConnectedFeatures.
            if (element is MarkerElement markerElement) return markerElement.Model;
            if (element is AnnotElement annotElement) return new IntervalD(annotElement.Gene.Span);
            if (element is QtlElement qtlElement) return qtlElement.Span;

            throw new QualaraException("Unsupported element type " + element.GetType().Name);
        }

        private struct ConnectedElement
        {
            public readonly double Track1Position;
            public readonly double Track2Position;
            public readonly AbstractBaseElement Element;

            public ConnectedElement(AbstractBaseElement element, double track1Position, double track2Position)
            {
                Element = element;
                Track1Position = track1Position;
                Track2Position = track2Position;
            }
        }
    }
}
