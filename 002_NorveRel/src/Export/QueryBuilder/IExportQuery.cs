/*
 * Filters an export query by track region, by map set and track name, or by id list, and then
 * produces the bind values. The region may be null.
 */
using System;
using System.Collections.Generic;

using Qualara.Common;
using Qualara.Db;

using JetBrains.Annotations;

namespace NorveRel.Export.QueryBuilder
{
    public interface IExportQuery
    {
        void FilterByTrackRegion(NumId trackId, [CanBeNull] IntervalD mapRegion);

        void FilterByMapSet(NumId mapSetId, [NotNull] String trackName);

        void FilterByIdList(ICollection<Object> ids);

        Object[] BuildBindVars();
    }
}
