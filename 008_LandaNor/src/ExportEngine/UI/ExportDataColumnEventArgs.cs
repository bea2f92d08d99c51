/*
 * Event data carrying a single export column, stored by reference as passed, with no clone and no
 * null check.
 */
using System;
using NorveRel.Export;
using JetBrains.Annotations;

namespace LandaNor.ExportEngine.UI
{
    public class ExportDataColumnEventArgs : EventArgs
    {
        #region Properties

        public IExportDataColumn Column { get; }

        #endregion

        #region Constructors and destructors

        public ExportDataColumnEventArgs([NotNull] IExportDataColumn column)
        {
            Column = column;
        }

        #endregion
    }
}
