using System;
using System.Collections.Generic;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using NorveRel.Export;


namespace EvtaTo.ExportEngine.Web
{
    /// <summary>
    /// A serializable wrapper around the <see cref="IExportRequest"/> object.
    /// </summary>
    public class ExportRequestWebWrapper : IExportRequest, ICloneable
    {
        #region Fields

        /// <summary>
        /// Always holds an ExportSourceInfoWebWrapper once assigned, since the setter wraps any
        /// incoming value.
        /// </summary>
        private IExportSourceInfo exportSourceInfo;

        /// <summary>
        /// The list instance is fixed for the object's lifetime; the setter replaces its contents
        /// in place.
        /// </summary>
        private readonly IList<IExportDataColumn> columns;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportRequestWebWrapper" /> class.
        /// </summary>
        public ExportRequestWebWrapper()
        {
            // The list exists before any setter runs, which the Columns setter relies on.
            columns = new List<IExportDataColumn>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportRequestWebWrapper" /> class.
        /// </summary>
        /// <param name="exportRequest">The export request.</param>
        public ExportRequestWebWrapper(IExportRequest exportRequest)
            : this()
        {
            if (exportRequest != null)
            {
                UpdateState(exportRequest);
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the start id for this request.  This is only valid for streaming
        /// requests and will be surpressed otherwise.
        /// </summary>
        /// <value>
        /// The start id.
        /// </value>
        public CompositeExportRowKey StartId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the start id is treated inclusively.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the start ID is treated inclusively otherwise, <c>false</c>.
        /// </value>
        public bool IsStartIdInclusive { get; set; }

        /// <summary>
        /// Gets or sets the end id for this request.  This is only valid for streaming
        /// requests and will be surpressed otherwise.
        /// </summary>
        /// <value>
        /// The end id.
        /// </value>
        public CompositeExportRowKey EndId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the end id is treated inclusively.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the end ID is treated inclusively otherwise, <c>false</c>.
        /// </value>
        public bool IsEndIdInclusive { get; set; }
        
        /// <summary>
        /// Gets or sets the export source information.
        /// </summary>
        /// <value>
        /// Provides information about the data source and possibly source specific settings (e.g. map ID).
        /// </value>
        public IExportSourceInfo ExportSourceInfo
        {
            get
            {
                return exportSourceInfo;
            }
            set
            {
                // Wrapping a null value still produces an empty wrapper, so after assignment this
                // property is never null.
                exportSourceInfo = new ExportSourceInfoWebWrapper(value);
            }
        }

        /// <summary>
        ///     Gets the columns.
        /// </summary>
        public IList<IExportDataColumn> Columns
        {
            get
            {
                return columns;
            }
            set
            {
                // replace the elements of the current list with the new list
                columns.Clear();

                if (value != null)
                {
                    // Every column is rewrapped by parameter type so it serializes; an unsupported
                    // parameter type throws here.
                    columns.AddRange(WrapperUtils.WrapColumns(value));
                }
            }
        }

        /// <summary>
        /// Gets or sets the maximum length of string column values.
        /// </summary>
        /// <value>
        /// The maximum string column value length.
        /// </value>
        public int MaxStringColumnValueLength { get; set; }
        #endregion
        #region Public Methods

        /// <summary>
        /// Updates values of this request based on the other export request.
        /// </summary>
        /// <param name="exportRequest">The export request.</param>
        public void UpdateState(IExportRequest exportRequest)
        {
            // Expects a non-null request; the constructor is the only caller shown that checks for
            // null.
            StartId = exportRequest.StartId;
            EndId = exportRequest.EndId;
            IsStartIdInclusive = exportRequest.IsStartIdInclusive;
            // Columns and source info are rewrapped here, so this object shares no column
            // instances with the source request.
            Columns = exportRequest.Columns;
            ExportSourceInfo = exportRequest.ExportSourceInfo;
            IsEndIdInclusive = exportRequest.IsEndIdInclusive;
            MaxStringColumnValueLength = exportRequest.MaxStringColumnValueLength;
        }

        public IExportRequest ReplaceColumns(IList<IExportDataColumn> newColumns)
        {
            // Only the columns change; the source info is rewrapped, so the result does not share
            // it with this request.
            return new ExportRequestWebWrapper
            {
                Columns = newColumns,
                ExportSourceInfo = ExportSourceInfo,
                StartId = StartId,
                EndId = EndId,
                IsStartIdInclusive = IsStartIdInclusive,
                IsEndIdInclusive = IsEndIdInclusive,
                MaxStringColumnValueLength = MaxStringColumnValueLength
            };
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Returns a copy of this instance.
        /// </summary>
        /// <returns>A newly cloned copy of this object.</returns>
        public object Clone()
        {
            // Columns are rewrapped and source info is rewrapped, so the clone has its own wrapper
            // objects for both.
            return new ExportRequestWebWrapper
            {
                Columns = Columns,
                ExportSourceInfo = ExportSourceInfo,
                StartId = StartId,
                EndId = EndId,
                IsStartIdInclusive = IsStartIdInclusive,
                IsEndIdInclusive = IsEndIdInclusive,
                MaxStringColumnValueLength = MaxStringColumnValueLength
            };
        }

        #endregion
    }
}
