using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.GUI.QuickSearchGrid;

namespace TorleNex.Grid
{
    /// <summary>
    /// A displayed field's column and the width worked out for it.
    /// </summary>
    public class GridFieldInfo
    {
        public string FieldName { get; }

        /// <summary>
        /// The width in pixels: the absolute width, the width the user gave it, or its weighted share of
        /// the container.
        /// </summary>
        public int Weight { get; internal set; }

        /// <summary>
        /// The narrowest the column may get: the widest of its measured sample and its minimum number of
        /// characters.
        /// </summary>
        public int MinimumWidth { get; internal set; }

        public bool WidthManuallyModified { get; internal set; }

        internal int RelativeWeight = FieldWeight.DEFAULT_WEIGHT;
        internal int MinimumDisplayCharacters = FieldWeight.DEFAULT_MIN_DISPLAY_CHARS;
        internal int? AbsoluteWidth;
        internal int MeasuredMinimumWidth;
        internal int ManualWidth;
        internal bool Visible = true;

        public GridFieldInfo(string fieldName)
        {
            FieldName = fieldName;
        }
    }

    /// <summary>
    /// Works out the column widths of a grid from its fields' weights: fields with an absolute width,
    /// and fields the user resized, keep their width; the rest of the container width is shared among
    /// the other displayed fields in proportion to their weights.
    /// </summary>
    public class GridFieldList
    {
        private readonly List<GridFieldInfo> fields = new List<GridFieldInfo>();
        private readonly HashSet<string> maskedFields = new HashSet<string>();
        private int containerWidth;
        private int? pixelsPerCharacter;

        /// <summary>
        /// Raised when a field's minimum width may have changed.
        /// </summary>
        public event EventHandler MinimumFieldWidthsChanged;

        public int ContainerWidth
        {
            get => containerWidth;
            set
            {
                containerWidth = Math.Max(0, value);
                Recalculate();
            }
        }

        public int? PixelsPerCharacter
        {
            get => pixelsPerCharacter;
            set
            {
                if (pixelsPerCharacter == value)
                    return;
                pixelsPerCharacter = value;
                Recalculate();
                OnMinimumFieldWidthsChanged();
            }
        }

        /// <summary>
        /// The visible fields that are not masked, in field order.
        /// </summary>
        public IEnumerable<GridFieldInfo> FieldInfosToDisplay => fields.Where(IsDisplayed).ToList();

        /// <summary>
        /// Takes the fields' order, visibility and weights; what was measured or resized by hand for a
        /// field that stays is kept. Null fields clear the list.
        /// </summary>
        public void UpdateFields(IList<FieldInfo> newFields, IList<string> maskedFieldNames)
        {
            var old = fields.ToDictionary(f => f.FieldName);
            fields.Clear();
            foreach (var field in newFields ?? Enumerable.Empty<FieldInfo>())
            {
                if (field == null || fields.Any(f => f.FieldName == field.PropertyName))
                    continue;
                if (!old.TryGetValue(field.PropertyName, out var info))
                    info = new GridFieldInfo(field.PropertyName);
                info.Visible = field.Visible;
                CopyWeight(info, field.Weight);
                fields.Add(info);
            }
            SetMasked(maskedFieldNames);
            Recalculate();
        }

        public void UpdateMaskedFields(IList<string> maskedFieldNames)
        {
            SetMasked(maskedFieldNames);
            Recalculate();
        }

        /// <summary>
        /// Sets the weights of the named fields, e.g. to their best-fit widths; they are no longer
        /// taken as resized by hand.
        /// </summary>
        public void SetFieldWeights(IDictionary<string, int> weights)
        {
            foreach (var pair in weights)
            {
                var info = Find(pair.Key);
                if (info == null)
                    continue;
                info.RelativeWeight = Math.Max(1, pair.Value);
                info.WidthManuallyModified = false;
            }
            Recalculate();
        }

        public void SetFieldWeight(string fieldName, int weight)
        {
            var info = Find(fieldName);
            if (info == null)
                return;
            info.RelativeWeight = Math.Max(1, weight);
            Recalculate();
        }

        public void UpdateFieldWeight(string fieldName, FieldWeight weight)
        {
            var info = Find(fieldName);
            if (info == null)
                return;
            CopyWeight(info, weight);
            Recalculate();
            OnMinimumFieldWidthsChanged();
        }

        public void SetFieldVisibility(string fieldName, bool visible)
        {
            var info = Find(fieldName);
            if (info == null)
                return;
            info.Visible = visible;
            Recalculate();
        }

        public void SetFieldMinimumDisplayCharacters(string fieldName, int characters)
        {
            var info = Find(fieldName);
            if (info == null)
                return;
            info.MinimumDisplayCharacters = Math.Max(0, characters);
            Recalculate();
            OnMinimumFieldWidthsChanged();
        }

        public void SetFieldAbsoluteWidth(string fieldName, int? widthInPixels)
        {
            var info = Find(fieldName);
            if (info == null)
                return;
            info.AbsoluteWidth = widthInPixels;
            Recalculate();
        }

        /// <summary>
        /// Sets the minimum width measured from the field's representative sample.
        /// </summary>
        public void SetFieldMinimumWidth(string fieldName, int widthInPixels)
        {
            var info = Find(fieldName);
            if (info == null)
                return;
            info.MeasuredMinimumWidth = Math.Max(0, widthInPixels);
            Recalculate();
            OnMinimumFieldWidthsChanged();
        }

        /// <summary>
        /// The user gave the field this width; it keeps it from now on.
        /// </summary>
        public void FieldWidthManuallyModified(string fieldName, int width)
        {
            var info = Find(fieldName);
            if (info == null)
                return;
            info.WidthManuallyModified = true;
            info.ManualWidth = width;
            Recalculate();
        }

        private GridFieldInfo Find(string fieldName) => fields.FirstOrDefault(f => f.FieldName == fieldName);

        private bool IsDisplayed(GridFieldInfo info) => info.Visible && !maskedFields.Contains(info.FieldName);

        private void SetMasked(IList<string> maskedFieldNames)
        {
            maskedFields.Clear();
            if (maskedFieldNames != null)
                maskedFields.UnionWith(maskedFieldNames);
        }

        private static void CopyWeight(GridFieldInfo info, FieldWeight weight)
        {
            if (weight == null)
                return;
            info.RelativeWeight = weight.Weight;
            info.MinimumDisplayCharacters = weight.MinimumDisplayCharacters;
            info.AbsoluteWidth = weight.AbsoluteWidthInPixels;
        }

        private void Recalculate()
        {
            var displayed = fields.Where(IsDisplayed).ToList();
            int remaining = containerWidth;
            foreach (var info in displayed)
            {
                info.MinimumWidth = Math.Max(info.MeasuredMinimumWidth,
                    info.MinimumDisplayCharacters * (pixelsPerCharacter ?? 0));
                if (info.AbsoluteWidth.HasValue)
                    info.Weight = info.AbsoluteWidth.Value;
                else if (info.WidthManuallyModified)
                    info.Weight = info.ManualWidth;
                else
                    continue;
                remaining -= info.Weight;
            }

            var shared = displayed.Where(f => !f.AbsoluteWidth.HasValue && !f.WidthManuallyModified).ToList();
            long totalWeight = shared.Sum(f => (long) f.RelativeWeight);
            remaining = Math.Max(0, remaining);
            int given = 0;
            long weightSoFar = 0;
            foreach (var info in shared)
            {
                // Rounding follows the running total, so the shares add up to the remaining width.
                weightSoFar += info.RelativeWeight;
                int upTo = totalWeight == 0 ? 0 : (int) (remaining * weightSoFar / totalWeight);
                info.Weight = upTo - given;
                given = upTo;
            }
        }

        protected virtual void OnMinimumFieldWidthsChanged()
        {
            MinimumFieldWidthsChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
