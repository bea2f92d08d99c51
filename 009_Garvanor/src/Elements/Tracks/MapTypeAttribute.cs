using System;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;

namespace Garvanor.Elements.Tracks
{
    /// <summary>
    /// Indicates whether a certain track fits a certain map type.
    /// It is also used to indicate dependency between tracks
    /// (other map tracks or ruler).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface,
        AllowMultiple = false, Inherited = true)]
    public class MapTypeAttribute : Attribute
    {
        /// <summary>
        /// The single map type that the decorated track class applies to; only one is allowed per
        /// class.
        /// </summary>
        public MapType MapType { get; private set; }

        public MapTypeAttribute(MapType mapType)
        {
            MapType = mapType;
        }
    }
}
