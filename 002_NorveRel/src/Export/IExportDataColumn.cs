/*
 * Describes one export column: its name, display name, value type, category, optional parameters,
 * compression method and flags. Columns can be compared through IEquatable and copied through
 * ICloneable.
 */
using System;

using JetBrains.Annotations;

namespace NorveRel.Export
{
    public interface IExportDataColumn : IEquatable<IExportDataColumn>,
                                                  ICloneable
    {
        [NotNull]
        String Name { get; }

        [CanBeNull]
        String DisplayName { get; }

        Type ValueType { get; }

        ExportDataColumnCategory Category { get; }

        bool SupportsParameters { get; }

        /// <summary>
        /// Parameters is the only settable member. SupportsParameters tells whether the column
        /// takes parameters.
        /// </summary>
        [CanBeNull]
        Object Parameters { get; set; }

        ColumnCompressionMethod CompressionMethod { get; }

        bool TestDistinct { get;  }

        bool IsMappingColumn { get; }
    }
}
