/*
 * Describes one track on a map: ids, order, type, name, style, method, description, update time,
 * parent node, element count, map set and map name. It can be copied and can produce a cache
 * category string from its map set and name.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Qualara.Common;
using Qualara.Db;
using NorveRel.Version;
using log4net;

namespace NorveRel.CommonModels
{
    public class TrackInfo : IMapSetIndexable
    {
        public NumId? TrackId { get; set; }
        public NumId MapId { get; set; }
        public int OrderNo { get; set; }
        public bool IsShownFirst { get; set; }
        public string TrackType { get; set; }
        public string Name { get; set; }
        public TrackStyle Style { get; set; }
        public string Method { get; set; }
        public string Description { get; set; }
        public NumId? DescrId { get; set; }
        public DateTime? DateUpdated { get; set; }
        public NumId? ParentNodeId { get; set; }
        public int? ElementCount { get; set; }
        public NumId MapSetId { get; set; }
        public string MapName { get; set; }
        public bool IsTopLevelTrack { get; set; }

        /// <summary>
        /// New tracks count as top-level unless a caller clears the flag.
        /// </summary>
        public TrackInfo()
        {
            IsTopLevelTrack = true;
        }

        /// <summary>
        /// Copies every property except Label, which stays null. Style is a reference, so both
        /// tracks share one TrackStyle object.
        /// </summary>
        public TrackInfo(TrackInfo copy)
        {
            TrackId             = copy.TrackId;
            MapId               = copy.MapId;
            OrderNo             = copy.OrderNo;
            IsShownFirst        = copy.IsShownFirst;
            TrackType           = copy.TrackType;
            Name                = copy.Name;
            Style               = copy.Style;
            Method              = copy.Method;
            DescrId             = copy.DescrId;
            Description         = copy.Description;
            IsTopLevelTrack     = copy.IsTopLevelTrack;
            DateUpdated         = copy.DateUpdated;
            ParentNodeId        = copy.ParentNodeId;
            ElementCount        = copy.ElementCount;
            MapSetId            = copy.MapSetId;
            MapName             = copy.MapName;
        }

        /// <summary>
        /// Only MapSetId and Name go into the category, so two tracks with the same name in one map
        /// set map to the same string.
        /// </summary>
        public string ToCacheCategory()
        {
            return DataVersion.ToCacheCategoryString(MapSetId, Name);
        }

        /// <summary>
        /// Example: TrackId 5, Name Genes and TrackType gene give [TRACK_ID: 5: Genes (gene)]. A
        /// null TrackId leaves the id blank.
        /// </summary>
        public override string ToString()
        {
            return $"[TRACK_ID: {TrackId}: {Name} ({TrackType})]";
        }

        public string Label { get; set; }
    }
}
