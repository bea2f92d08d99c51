using System;
using System.Collections.Generic;
using System.Linq;

using JetBrains.Annotations;

using Qualara.Common;
using Qualara.Db;

namespace NorveRel.Export
{
    /// <summary>
    /// Defines a class that is used when a user exports data from a CMap sequence
    /// track.
    /// </summary>
    public interface IExportRequest : ICloneable
    {

        /// <summary>
        /// Gets or sets the starting row id.  This value controls where in the
        /// dataset the export file should begin.  When null, the export file will
        /// start with the first row of the dataset, and when non-null, it will start
        /// with the row corresponding to this row id.
        /// </summary>
        CompositeExportRowKey StartId { get; set; }

        /// <summary>
        /// Gets or sets whether or not the starting row id is included in the exported data set.
        /// <remarks>
        /// This value may be ignored by the back-end if the exporter does not support filtering
        /// by explicit start id.
        /// </remarks>
        /// </summary>
        bool IsStartIdInclusive { get; set; }

        /// <summary>
        /// Gets or sets the ending row id.  This value controls where in the
        /// dataset the export file should end.  When null, the export file will
        /// end with the last row of the dataset, and when non-null, it will end
        /// with the row corresponding to this row id.
        /// </summary>
        CompositeExportRowKey EndId { get; set; }

        /// <summary>
        /// Gets or sets whether or not the ending row id is included in the exported data set.
        /// <remarks>
        /// This value may be ignored by the back-end if the exporter does not support filtering
        /// by explicit end id.
        /// </remarks>
        /// </summary>
        bool IsEndIdInclusive { get; set; }

        /// <summary>
        /// This property controls how long string column values can be in the export
        /// source.  By default, string column length is unlimited (the program will
        /// always try to return the entire value).  This property will provide a
        /// (soft) upper limit on how long the string value can be.  When it is set to
        /// -1, no limit will be imposed.
        /// </summary>
        int MaxStringColumnValueLength { get; set; }

        /// <summary>
        /// Never null, and it lists the columns in output order.
        /// </summary>
        [NotNull]
        IList<IExportDataColumn> Columns { get; }

        /// <summary>
        /// Settable, unlike Columns, which can only be swapped through ReplaceColumns.
        /// </summary>
        IExportSourceInfo ExportSourceInfo { get; set; }

        /// <summary>
        /// Returns an IExportRequest rather than void, so callers must continue with the returned
        /// instance, which carries the new column list.
        /// </summary>
        IExportRequest ReplaceColumns(IList<IExportDataColumn> newColumns);
    }
}
