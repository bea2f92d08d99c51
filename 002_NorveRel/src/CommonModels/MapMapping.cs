/*
 * Pairs a map's descriptive record, MkMapModel, with the marker intervals placed on it. A
 * MapMapping starts with an empty map and an empty list, and its Name reads and writes straight
 * through to Map.Name.
 */
using System.Collections.Generic;

namespace NorveRel.CommonModels
{
    public class MkMapModel
    {
        public string Name { get; set; }

        public string AccessionNo { get; set; }

        public double Start { get; set; }

        public double End { get; set; }

        public float? CentroPos { get; set; }
    }
    public class MapMapping
    {
        public const string MarkerTypePrefix = "MarkerType:";
        public MkMapModel Map
        {
            get
            {
                return map;
            }

            set
            {
                map = value;
            }
        }

        public List<MarkerIntervalModel> Markers
        {
            get
            {
                return markers;
            }

            set
            {
                markers = value;
            }
        }

        public string Name
        {
            get
            {
                // Throws NullReferenceException in either accessor if Map has been set to null.
                return Map.Name;
            }

            set
            {
                Map.Name = value;
            }
        }

        private MkMapModel map = new MkMapModel();

        /// <summary>
        /// Starts empty, so callers can add to Markers without creating the list first.
        /// </summary>
        private List<MarkerIntervalModel> markers = new List<MarkerIntervalModel>();
    }
}
