/*
 * Describes one field shown by the quick-search grid: its property name, caption, data type,
 * visibility, widget kind, formats, tooltip settings and an optional FieldWeight. Most setters
 * that change displayed state return early when the value is unchanged, then call a dedicated On
 * method on the owning FieldList (Parent), which raises the matching list event. While Parent is
 * null, such changes raise nothing. PropertyChanged events from the attached FieldWeight are
 * routed by property name to separate list events. The file also provides a natural caption
 * comparer, a property-name equality comparer, conversion to a DataColumn and Clone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Qualara.Common;
using JetBrains.Annotations;

namespace Qualara.GUI.QuickSearchGrid
{
    [Serializable]
    public class FieldInfo : IPropertyInfo, ICloneable
    {
        /// <summary>
        /// Serves as the key in the owning list's name map and as the caption when none is set.
        /// </summary>
        public string PropertyName { get; internal set; }
        /// <summary>
        /// Set by FieldList when the field is added or inserted, and cleared on removal. Every
        /// change notification goes through it.
        /// </summary>
        public FieldList Parent { get; internal set; }

       public ICollection<string> RepresentativeSample
        {
            get { return representativeSample; }
            // Notifies the list on every assignment; unlike most setters here, it does not first
            // compare with the current value.
            set
            {
                representativeSample = value;
                Parent?.OnFieldRepresentativeSampleChanged(this);
            }
        }

        public FieldWeight Weight
        {
            get { return weight; }
            set
            {
                // Moves the PropertyChanged subscription to the new weight, so only the current
                // weight's changes are forwarded. The list is told of the swap through
                // FieldWeightPropertyChanged.
                if (Equals(weight, value)) return;
                if (weight != null)
                    weight.PropertyChanged -= Weight_PropertyChanged;
                weight = value;
                if (weight != null)
                    weight.PropertyChanged += Weight_PropertyChanged;
                Parent?.OnFieldWeightChanged(this);
            }
        }

        /// <summary>
        /// If set to false, the column will not be auto fit, even if its width is &lt;0.
        /// </summary>
        public bool AutoFitColumnWidth {
            get { return autoFitColumnWidth; }
            set
            {
                if (autoFitColumnWidth == value)
                    return;
                autoFitColumnWidth = value;
                // A change raises the list-wide FieldsChanged.
                Parent?.OnFieldsChanged(EventArgs.Empty);
            }
        }

        private void Weight_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Maps MinimumDisplayCharacters, Weight and AbsoluteWidth onto their own list events.
            // Any other property name is ignored.
            if (Parent == null) return;
            if (e.PropertyName.Equals("MinimumDisplayCharacters"))
            {
                Parent.OnFieldWeightMinimumDisplayCharactersChanged(this);
                return;
            }
            if (e.PropertyName.Equals("Weight"))
            {
                Parent.OnFieldWeightWeightChanged(this);
                return;
            }
            // ReSharper disable once InvertIf
            if (e.PropertyName.Equals("AbsoluteWidth"))
            {
                Parent.OnFieldWeightAbsoluteWidthChanged(this);
                return;
            }
        }

        public HorizontalAlignment? HAlignment { get; set; }

        #region Basic properties

        private string caption;
        private bool autoFitColumnWidth = true;
        private FieldWeight weight;
        private ICollection<string> representativeSample;

        public string Caption
        {
            // Falls back to PropertyName, so a field built with a null caption shows its property
            // name.
            get { return caption ?? PropertyName; }
            set
            {
                if (caption == value) return;
                caption = value;
                Parent?.OnFieldsChanged(EventArgs.Empty);
            }
        }

        private string defaultText;
        public string DefaultText
        {
            get { return defaultText; }
            set
            {
                if (defaultText == value) return;
                defaultText = value;
                Parent?.OnFieldsChanged(EventArgs.Empty);
            }
        }

        public Type DataType { get; internal set; }

        #endregion

        #region Visibility/link

        private bool visible;
        private WidgetType widget;

        public bool Visible
        {
            get { return visible; }
            set
            {
                // A change raises FieldVisibilityChanged, which FieldChooser uses to resync its
                // checks.
                if (visible == value) return;
                visible = value;
                Parent?.OnFieldVisibilityChanged(this);
            }
        }

        public enum WidgetType
        {
            Text,
            RtfText,
            Link,
            Progress,
            Button,
            Checkbox,
            ComboBox,
            IconLink,
            ForceText,
            Unknown
        }

        
        /// <summary>
        /// Gets or sets a value indicating whether this instance is a link. No longer used.
        /// Use WidgetType = Link instead
        /// </summary>
        /// <value><c>true</c> if this instance is a link; otherwise, <c>false</c>.</value>
        [Obsolete("Use WidgetType = Link instead")]
        public bool IsLink
        {
            get { return Widget == WidgetType.Link; }
            set
            {
                // Here == binds tighter than !=, so this compares "is currently a link" with the
                // new value. Setting false on a Progress widget therefore changes nothing; only a
                // Link is reset to Text.
                if (Widget == WidgetType.Link != value)
                {
                    Widget = value ? WidgetType.Link : WidgetType.Text;
                }
            }
        }

        public WidgetType Widget
        {
            get { return widget; }
            set
            {
                if (widget != value)
                {
                    widget = value;
                    // A widget change raises the list-wide FieldsChanged.
                    Parent?.OnFieldsChanged(EventArgs.Empty);
                }
            }
        }

        public class WidgetSettings
        {
            public bool PercentView;

            public Color? BarStartColor;
            public Color? BarEndColor;
        }
        #endregion

        #region Text display options

        private bool busy;
        private string valueFormat;

        public bool Busy
        {
            get { return busy; }
            set
            {
                if (busy == value) return;
                busy = value;
                // Raises FieldBusyStateChanged, which is separate from the general change event.
                Parent?.OnFieldBusyStateChanged(this);
            }
        }

        public string ValueFormat
        {
            get { return valueFormat; }
            set
            {
                if (valueFormat == value) return;
                valueFormat = value;
                Parent?.OnFieldValueFormatChanged(this);
            }
        }

        private List<string> _optionsList;
        public List<string> OptionsList
        {
            get { return _optionsList; }
            set
            {

                // Compares by reference, so editing the same list in place raises no notification.
                // A new list raises the value-format event.
                if (_optionsList == value) { return; }
                _optionsList = value;
                Parent?.OnFieldValueFormatChanged(this);
            }
        }

        public string ToolTipPropertyName { get; set; }
        public string ToolTipFormat { get; set; }
        public Type ToolTipDataType { get; set; }

        #endregion

        #region Construction

        /// <summary>
        /// Assigns caption and weight to the fields directly and subscribes to the weight by hand.
        /// Parent is still null here, so Widget and Visible going through their setters raises
        /// nothing. A null property name throws ArgumentNullException.
        /// </summary>
        public FieldInfo([NotNull] string propertyName, string caption, Type dataType, bool visible, FieldWeight weight = null)
        {
            if (propertyName == null) throw new ArgumentNullException("propertyName");
            this.caption = caption;
            PropertyName = propertyName;
            DataType = dataType;
            Widget = WidgetType.Text;
            Visible = visible;
            valueFormat = null;
            this.weight = weight;
            if (this.weight != null)
                this.weight.PropertyChanged += Weight_PropertyChanged;
        }

        public FieldInfo([NotNull] string propertyName, string caption, bool visible, FieldWeight weight = null)
            : this(propertyName, caption, typeof(string), visible, weight)
        { }

        /// <summary>
        /// Uses the property name as the caption, string as the data type, and makes the field
        /// visible.
        /// </summary>
        public FieldInfo([NotNull] string propertyName, FieldWeight weight = null)
            : this(propertyName, propertyName, true, weight)
        { }

        #endregion

        public static readonly IComparer<FieldInfo> CAPTION_COMPARER = new NaturalCaptionComparer();
        private class NaturalCaptionComparer : IComparer<FieldInfo>
        {
            /// <summary>
            /// Null sorts before any field. Non-null fields are ordered by
            /// QualaraUtil.NaturalCompare on their captions.
            /// </summary>
            public int Compare(FieldInfo x, FieldInfo y)
            {
                if (x == null)
                {
                    if (y != null)
                        return -1;
                    return 0;
                }
                if (y == null)
                    return 1;
                return QualaraUtil.NaturalCompare(x.Caption ?? "", y.Caption ?? "");
            }
        }

        /// <summary>
        /// Two fields are equal when their property names match, whatever their captions. This
        /// matches FieldList's rule that names are unique.
        /// </summary>
        public class PropertyNameComparer : IEqualityComparer<FieldInfo>
        {
            public bool Equals(FieldInfo x, FieldInfo y)
            {
                if (x == null)
                    return y == null;
                if (y == null)
                    return false;
                return Equals(x.PropertyName, y.PropertyName);
            }

            public int GetHashCode(FieldInfo f)
            {
                return f.PropertyName.GetHashCode();
            }
        }

        public static readonly IEqualityComparer<FieldInfo> COMPARER = new PropertyNameComparer();

        public DataColumn ToDataColumn(string columnNameOverride = null)
        {
            // The column is named by the override when one is given, otherwise by PropertyName,
            // and is captioned by Caption.
            return new DataColumn {ColumnName = columnNameOverride ?? PropertyName, Caption = Caption, DataType = DataType};
        }

        public override string ToString()
        {
            return Caption;
        }

        /// <summary>
        /// The clone has no Parent and gets its own copy of OptionsList. Weight is the same object,
        /// so the clone also subscribes to it, and one weight change notifies both fields' lists.
        /// RepresentativeSample and Busy are not copied.
        /// </summary>
        public object Clone()
        {
            return new FieldInfo(PropertyName, Caption, DataType, Visible){Weight = Weight,ValueFormat = ValueFormat, Widget = Widget, ToolTipPropertyName  = ToolTipPropertyName, ToolTipFormat = ToolTipFormat,
                OptionsList = OptionsList == null ? null : new List<string>(OptionsList), DefaultText = DefaultText, HAlignment = HAlignment, AutoFitColumnWidth = AutoFitColumnWidth, ToolTipDataType = ToolTipDataType};
        }
    }

    public class FieldListEventArgs : EventArgs
    {
        public FieldList Fields { get; }

        public FieldListEventArgs(FieldList fields)
        {
            Fields = fields;
        }
    }
}
