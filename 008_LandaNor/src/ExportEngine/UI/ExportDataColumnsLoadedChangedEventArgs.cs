/*
 * Event data saying that a group of export columns became loaded or not loaded, with IsLoaded as
 * the new state for all of them.
 */
using System;
using System.Collections.Generic;
using NorveRel.Export;
using JetBrains.Annotations;

namespace LandaNor.ExportEngine.UI
{
    public class ExportDataColumnsLoadedChangedEventArgs : EventArgs
    {
        #region Properties

        [NotNull] public IList<IExportDataColumn> Columns { get; }

        public bool IsLoaded { get; }

        #endregion

        #region Constructors and destructors

        public ExportDataColumnsLoadedChangedEventArgs([NotNull] IList<IExportDataColumn> columns, bool isLoaded)
        {
            // The list is kept by reference, so receivers see the same instance the sender built.
            Columns = columns;
            IsLoaded = isLoaded;
        }

        #endregion
    }
}
