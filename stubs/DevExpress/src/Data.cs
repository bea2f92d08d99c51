// Stand-in for the DevExpress WinForms suite (DevExpress.Data): sort orders, unbound column types,
// selection events and filter criteria that the project's files use.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace DevExpress.Data
{
    public enum UnboundColumnType { Bound, Integer, Decimal, DateTime, String, Boolean, Object }
    public enum ColumnSortOrder { None, Ascending, Descending }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs() : this(CollectionChangeAction.Refresh, int.MinValue) { }
        public SelectionChangedEventArgs(CollectionChangeAction action, int controllerRow) { Action = action; ControllerRow = controllerRow; }
        public CollectionChangeAction Action { get; }
        public int ControllerRow { get; }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
}

namespace DevExpress.Data.Extensions
{
    /// <summary>Only marks the namespace, which the project's files name in a `using` and take nothing from.</summary>
    internal static class NamespaceMarker { }
}

namespace DevExpress.Data.Filtering
{
    /// <summary>A filter condition, kept as its text.</summary>
    public class CriteriaOperator
    {
        public CriteriaOperator(string text) { Text = text ?? ""; }
        public string Text { get; }
        public static CriteriaOperator Parse(string text) => string.IsNullOrEmpty(text) ? null : new CriteriaOperator(text);
        public static string ToString(CriteriaOperator op) => op?.Text ?? "";
        public override string ToString() => Text;
    }
}
