/*
 * Models where a marker lies on maps and gathers the qualifier data for one mapping for display.
 * MarkerLocationBase holds the ids that form an OrganismConfigKey. MarkerLocation adds the
 * displayable details, and its Browsable and DisplayName attributes decide which properties a
 * property grid shows and under what caption. MarkerLocationInfo bundles locations with mapping
 * qualifiers, and MarkerLocationDetails pairs one Info with the base class's link table, which
 * GetQualifierModel filters by mapping id. The Clone methods copy the lists and the dictionary but
 * share the items inside them.
 */
using Qualara.Db;
using static NorveRel.CommonModels.Maps;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using NorveRel.Qualifier;

namespace NorveRel.CommonModels
{
    public class MarkerLocation : MarkerLocationBase
    {
        /// <summary>
        /// The values of these constants equal the names of the matching properties below.
        /// </summary>
        public const string ORGANISM = "Organism";
        public const string MAP_SET_NAME = "MapSetName";
        public const string MAP_NAME = "MapName";
        public const string POSITION = "Position";
        public const string SCORE = "Score";

        public string Organism { set; get; }

        [DisplayName("Map Set")]
        public string MapSetName { set; get; }

        [DisplayName("Map")]
        public string MapName { set; get; }

        [Browsable(false)]
        public string TrackName { set; get; }
        [Browsable(false)]
        public string TrackType { set; get; }

        [DisplayName("Map Position")]
        public string Position { set; get; }

        [DisplayName("Mapping Score")]
        public double? Score { set; get; }

        [Browsable(false)]
        public NumId MapId { get; set; }
        [Browsable(false)]
        public string DistanceUnit { set; get; }

        [Browsable(false)]
        public double StartPos { set; get; }

        [Browsable(false)]
        public double? EndPos { set; get; }

        [Browsable(false)]
        public double MinCoord { set; get; }
        [Browsable(false)]
        public double MapLength { set; get; }

        [Browsable(false)]
        public int? AccessionNo { set; get; }

        [Browsable(false)]
        public string MappingType { set; get; }

        [Browsable(false)]
        public string Analysis { set; get; }

        [Browsable(false)]
        public double? PValue { set; get; }

        [Browsable(false)]
        public double? Log10Pvalue { set; get; }

        /// <summary>
        /// Turns the three-state IsBest into text: null when unknown, otherwise "yes" or "no". It
        /// has no Browsable(false) attribute, so it is shown while IsBest itself is hidden.
        /// </summary>
        public string IsBestString
        {
            get
            {
                if (!IsBest.HasValue)
                {
                    return null;
                }
                if (IsBest.Value)
                {
                    return "yes";
                }
                return "no";
            }
        }

        [Browsable(false)]
        public bool? IsBest { set; get; }

        [Browsable(false)]
        public double? PctIdentity { set; get; }

        [Browsable(false)]
        public double? PctCoverage { set; get; }

        [Browsable(false)]
        public double? AlignmentLength { set; get; }

        [Browsable(false)]
        public string Description { set; get; }

        [Browsable(false)]
        public double? LodScore { set; get; }

        [Browsable(false)]
        public string LodCode { set; get; }
        [Browsable(false)]
        public DateTime? DateCreated { set; get; }
        [Browsable(false)]
        public DateTime? DateModified { set; get; }


        [Browsable(false)]
        public NumId? TrackId { get; set; }

        [Browsable(false)]
        public bool CanShowMultiMap { get; set; }
    }

    public class MarkerLocationBase
    {
        [Browsable(false)]
        public NumId MapSetId { set; get; }
        [Browsable(false)]
        public NumId OrganismId { set; get; }
        [Browsable(false)]
        public int? GenomeVersion { set; get; }

        [Browsable(false)]
        public NumId MappingId { set; get; }

        /// <summary>
        /// GetQualifierModel builds the same three-part key to look up QualifierLinksList.
        /// </summary>
        public OrganismConfigKey GetOrganismConfigKey()
        {
            return new OrganismConfigKey(MapSetId, OrganismId, GenomeVersion);
        }
    }

    public class MarkerLocationDetailsBase
    {
        /// <summary>
        /// Qualifier link rows keyed by map set, organism and genome version. When this is null,
        /// GetQualifierModel returns no links.
        /// </summary>
        public IDictionary<OrganismConfigKey, IList<OrganismConfigRow>> QualifierLinksList { set; get; }

        /// <summary>
        /// Always returns a model whose Qualifiers list is non-null, though it may be empty. An
        /// invalid mappingId returns that empty model at once. Otherwise each qualifier with a
        /// matching MappingId is converted and added in input order, and then the locations are
        /// scanned for the same mapping id.
        /// </summary>
        protected QualifierFormattingModel GetQualifierModel(
            NumId mappingId, IList<MappingQualifier> mappingQualifiers, IList<MarkerLocationBase> locations)
        {
            var qualifierInfo = new QualifierFormattingModel
            {
                Qualifiers = new List<QualifierContent>()
            };
            if (!mappingId.IsValid)
            {
                return qualifierInfo;
            }
            if (mappingQualifiers != null)
            {
                foreach (var mq in mappingQualifiers.Where(mq => mq.MappingId == mappingId))
                {
                    qualifierInfo.Qualifiers.Add(mq.CreateQualifierContent());
                }
            }
            if (QualifierLinksList != null && locations != null)
            {
                foreach (var location in locations)
                {
                    if (location.MappingId != mappingId)
                    {
                        continue;
                    }
                    // The ids are copied from every matching location. If no match has a link
                    // entry, the model keeps the last match's ids and no QualifierLinks; the first
                    // match that has an entry ends the loop.
                    qualifierInfo.MapSetId = location.MapSetId;
                    qualifierInfo.OrganismId = location.OrganismId;
                    qualifierInfo.GenomeVersion = location.GenomeVersion;
                    var key = new OrganismConfigKey(location.MapSetId, location.OrganismId, location.GenomeVersion);
                    if (QualifierLinksList.ContainsKey(key))
                    {
                        qualifierInfo.QualifierLinks = QualifierLinksList[key];
                        break;
                    }
                }
            }
            return qualifierInfo;
        }
    }

    public class MarkerLocationInfo : ICloneable
    {
        public IList<MarkerLocation> MarkerLocations { set; get; }
        public IList<MappingQualifier> MappingQualifiers { set; get; }

        /// <summary>
        /// ToList gives the clone its own lists, so adding or removing items in the clone does not
        /// change the source. The MarkerLocation and MappingQualifier objects are shared, and null
        /// lists stay null.
        /// </summary>
        public object Clone()
        {
            return new MarkerLocationInfo
            {
                MarkerLocations = MarkerLocations?.ToList(),
                MappingQualifiers = MappingQualifiers?.ToList()
            };
        }
    }

    public class MarkerLocationDetails : MarkerLocationDetailsBase, ICloneable
    {
        public MarkerLocationInfo Info { set; get; }

        public QualifierFormattingModel GetQualifierModel(NumId mappingId)
        {
            // Info and Info.MarkerLocations must be non-null: Info is dereferenced directly, and
            // the List constructor throws on a null collection. The copy turns
            // IList<MarkerLocation> into the IList<MarkerLocationBase> that the base method takes.
            return GetQualifierModel(mappingId, Info.MappingQualifiers, new List<MarkerLocationBase>(Info.MarkerLocations));
        }

        public object Clone()
        {
            // MemberwiseClone copies references, so the dictionary and Info are then replaced with
            // copies. Edits to the clone's table do not reach the source, but the row lists under
            // each key stay shared.
            var markerLocationDetails = (MarkerLocationDetails)MemberwiseClone();
            if (QualifierLinksList != null)
            {
                markerLocationDetails.QualifierLinksList = new Dictionary<OrganismConfigKey, IList<OrganismConfigRow>>(QualifierLinksList);
            }
            if (Info != null)
            {
                markerLocationDetails.Info = (MarkerLocationInfo)Info.Clone();
            }
            return markerLocationDetails;
        }

    }
}
