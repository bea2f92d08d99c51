/*
 * Describes what an export draws from: a source type plus map set, track, map, method, region and
 * id list. Only the distance unit and the region are settable.
 */
using System;
using System.Collections.Generic;

using Qualara.Common;
using Qualara.Db;

using static NorveRel.CommonModels.Maps;

using JetBrains.Annotations;

namespace NorveRel.Export
{
    public interface IExportSourceInfo : ICloneable,
                                                IEquatable<IExportSourceInfo>
    {
        ExportSourceType SourceType { get; }

        DistanceUnitTypes DistanceUnit { get; set; }

        NumId MapSetId { get; }

        String TrackName { get; }

        NumId TrackId { get; }

        NumId MapId { get; }

        String Method { get; }

        IntervalD MapRegion { get; set; }

        IList<Object> IdentifierList { get; }

        /// <summary>
        /// IdentifierList has no setter, so a different id list is supplied through this method,
        /// which returns an IExportSourceInfo.
        /// </summary>
        IExportSourceInfo ReplaceIdentifierList(IList<Object> identifierList);
    }
}
