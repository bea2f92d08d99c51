using System;
using System.Collections.Generic;
using DevExpress.XtraEditors.Repository;
using Qualara.GUI;
using Qualara.GUI.QuickSearchGrid;

namespace TorleNex.Grid
{
    /// <summary>
    /// What the quick-search grid and tree share: the editors (widgets) of field cells, the widgets
    /// chosen for the cells of the focused row, and the small spinner painted in the headers of busy
    /// columns.
    /// </summary>
    public class GridSupport
    {
        private readonly Dictionary<string, FieldInfo.WidgetType> focusedRowWidgets = new Dictionary<string, FieldInfo.WidgetType>();
        private object focusedRow;

        /// <summary>
        /// Painted in the header of each busy column; it turns while it is visible.
        /// </summary>
        public TransparentSpinnerOverlay ColumnSpinnerTemplate { get; }

        public GridSupport()
        {
            ColumnSpinnerTemplate = new TransparentSpinnerOverlay
            {
                BladeCount = 8,
                InnerRadius = 2,
                OuterRadius = 7,
                BladeThickness = 2,
                ActivationDelayMillis = 0
            };
        }

        /// <summary>
        /// A new editor for the widget, or null for plain text.
        /// </summary>
        public RepositoryItem CreateWidget(FieldInfo.WidgetType widget)
        {
            switch (widget)
            {
                case FieldInfo.WidgetType.Link:
                    return new RepositoryItemHyperLinkEdit();
                case FieldInfo.WidgetType.IconLink:
                    return new RepositoryItemPictureEdit();
                case FieldInfo.WidgetType.Progress:
                    return new RepositoryItemProgressBar();
                case FieldInfo.WidgetType.Button:
                    return new RepositoryItemButtonEdit();
                case FieldInfo.WidgetType.Checkbox:
                    return new RepositoryItemCheckEdit();
                case FieldInfo.WidgetType.ComboBox:
                    return new RepositoryItemComboBox();
                case FieldInfo.WidgetType.RtfText:
                    return new RepositoryItemRichTextEdit();
                case FieldInfo.WidgetType.ForceText:
                    return new RepositoryItemTextEdit();
                default:
                    return null;
            }
        }

        /// <summary>
        /// The widget an editor stands for: Text for none, Unknown for an editor no widget makes.
        /// </summary>
        public FieldInfo.WidgetType GetWidgetType(RepositoryItem item)
        {
            switch (item)
            {
                case null:
                    return FieldInfo.WidgetType.Text;
                case RepositoryItemHyperLinkEdit _:
                    return FieldInfo.WidgetType.Link;
                case RepositoryItemPictureEdit _:
                    return FieldInfo.WidgetType.IconLink;
                case RepositoryItemProgressBar _:
                    return FieldInfo.WidgetType.Progress;
                case RepositoryItemCheckEdit _:
                    return FieldInfo.WidgetType.Checkbox;
                case RepositoryItemComboBox _:
                    return FieldInfo.WidgetType.ComboBox;
                case RepositoryItemButtonEdit _:
                    return FieldInfo.WidgetType.Button;
                case RepositoryItemRichTextEdit _:
                    return FieldInfo.WidgetType.RtfText;
                case RepositoryItemTextEdit _:
                    return FieldInfo.WidgetType.ForceText;
                default:
                    return FieldInfo.WidgetType.Unknown;
            }
        }

        public void ApplyWidgetSettings(RepositoryItem item, FieldInfo.WidgetSettings settings)
        {
            if (settings == null)
                return;
            if (item is RepositoryItemProgressBar bar)
            {
                bar.PercentView = settings.PercentView;
                if (settings.BarStartColor.HasValue)
                    bar.StartColor = settings.BarStartColor.Value;
                if (settings.BarEndColor.HasValue)
                    bar.EndColor = settings.BarEndColor.Value;
            }
        }

        /// <summary>
        /// Remembers the widget chosen for a cell of the focused row; choosing for another row forgets
        /// the previous row's.
        /// </summary>
        public void SetFocusedRowWidget(string fieldName, object row, FieldInfo.WidgetType widget)
        {
            if (!Equals(focusedRow, row))
            {
                focusedRowWidgets.Clear();
                focusedRow = row;
            }
            focusedRowWidgets[fieldName] = widget;
        }

        /// <summary>
        /// The widget chosen for the field's cell of the row when it is the focused one, else the
        /// field's own widget.
        /// </summary>
        public FieldInfo.WidgetType GetFocusedRowWidget(FieldInfo field, object row)
        {
            if (Equals(focusedRow, row) && focusedRowWidgets.TryGetValue(field.PropertyName, out var widget))
                return widget;
            return field.Widget;
        }

        public void ClearFocusedRow()
        {
            focusedRowWidgets.Clear();
            focusedRow = null;
        }
    }
}
