using System.Diagnostics.CodeAnalysis;
using Qualara;
using Qualara.Common;
using Qualara.Db;

namespace NorveRel.CommonModels
{
    public class RelatedMarker
    {
        /// <summary>
        /// These constants equal the property names, so they can be used wherever a member is named
        /// by string, as in data binding.
        /// </summary>
        public const string DISPLAY_NAME = "DisplayName";
        public const string POSITION = "Position";
        public const string ORGANISM = "Organism";
        public const string MAP_SET_NAME = "MapSetName";
        public const string MAP_NAME = "MapName";
        public const string P_VALUE = "PValue";

        public string Organism { get; set; }

        [System.ComponentModel.DisplayName("Map Set")]
        public string MapSetName { get; set; }

        [System.ComponentModel.DisplayName("Map")]
        public string MapName { get; set; }

        [System.ComponentModel.DisplayName("Display Name")]
        public string DisplayName { get; set; }

        /// <summary>
        /// Position is display text. The numeric bounds are kept separately in StartPos and EndPos.
        /// </summary>
        public string Position { get; set; }

        [System.ComponentModel.DisplayName("P-Value")]
        public double PValue { get; set; }

        [System.ComponentModel.Browsable(false)]
        public float StartPos { get; set; }

        /// <summary>
        /// Nullable, so a marker can have only a start position.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public float? EndPos { get; set; }

        [System.ComponentModel.Browsable(false)]
        public string DistanceUnit { get; set; }

        [System.ComponentModel.Browsable(false)]
        public NumId MapId { get; set; }

        [System.ComponentModel.Browsable(false)]
        public NumId MapSetId { get; set; }

        [System.ComponentModel.Browsable(false)]
        public NumId MarkerId { get; set; }

        [System.ComponentModel.Browsable(false)]
        public int MapLength { get; set; }

        [System.ComponentModel.Browsable(false)]
        public double? Score { get; set; }

        [System.ComponentModel.Browsable(false)]
        public NumId MappingId { get; set; }

        /// <summary>
        /// Nullable, unlike the other ids, so a marker need not belong to a track.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public NumId? TrackId { get; set; }
    }
}
