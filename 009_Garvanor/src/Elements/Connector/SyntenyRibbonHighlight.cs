/*
 * Identifies one highlighted synteny ribbon by its NumId, which is exposed as GlobalId for the
 * highlight interface.
 */
using Qualara.Collections.Generic;
using Qualara.Db;
using NorveRel.Highlight;
using System;

namespace Garvanor.Elements.Connector
{
    public struct SyntenyRibbonHighlight : IItemHighlight, IEquatable<SyntenyRibbonHighlight>
    {
        public readonly NumId TrackConnectorRibbonId;

        public NumId GlobalId => TrackConnectorRibbonId;

        public SyntenyRibbonHighlight(NumId trackConnectorRibbonId)
        {
           TrackConnectorRibbonId = trackConnectorRibbonId;
        }
        /// <summary>
        /// Equality and hashing both rest only on the ribbon id, so two highlights of the same
        /// ribbon are interchangeable as set or dictionary keys.
        /// </summary>
        public bool Equals(SyntenyRibbonHighlight other)
        {
            return TrackConnectorRibbonId.Equals(other.TrackConnectorRibbonId);
        }

        public override bool Equals(object obj)
        {
            return obj is SyntenyRibbonHighlight && Equals((SyntenyRibbonHighlight)obj);
        }

        public override int GetHashCode()
        {
            return TrackConnectorRibbonId.GetHashCode();
        }
    }
}
