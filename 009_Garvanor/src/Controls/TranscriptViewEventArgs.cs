/*
 * Read-only event argument types carrying values from transcript view events. They hold the
 * selected annotation id, scroll bar visibility and scroll values for either orientation, the
 * collapse state used for the CDS button text, and a label-united flag. Each sets its properties
 * once in its constructor and has no other logic.
 */
using System;
using TorleNex.GraphicsDX;
using EvvoLia.Annotation;
using Qualara.Common;
using Qualara.Db;
using GraphicsDX = TorleNex.GraphicsDX.GraphicsDX;
using Garvanor.Annotations;

namespace Garvanor.Controls
{
    public class SelectedTranscriptChangedEventArgs : EventArgs
    {
        public NumId AnnotId { get; }
        public SelectedTranscriptChangedEventArgs (NumId annotId)
        {
            AnnotId = annotId;
        }
    }
    

    public class ScrollVisibilityChangedEventArgs : EventArgs
    {
        public bool IsHorizontal { get; }
        public bool Visible { get; }

        public ScrollVisibilityChangedEventArgs(bool isHorizontal, bool visible)
        {
            IsHorizontal = isHorizontal;
            Visible = visible;
        }
    }

    /// <summary>
    /// IsHorizontal tells which scroll bar changed; Value, Max and LargeChange are passed through
    /// exactly as given.
    /// </summary>
    public class ScrollValueChangedEventArgs : EventArgs
    {
        public bool IsHorizontal { get; }
        public int Value { get; }
        public int Max { get; }
        public int LargeChange { get; }

        public ScrollValueChangedEventArgs(bool isHorizontal, int value, int max, int largeChange)
        {
            IsHorizontal = isHorizontal;
            Value = value;
            Max = max;
            LargeChange = largeChange;
        }
    }
    public class CollapseCdsButtonTextChangedEventArgs : EventArgs
    {
        public bool IsCollapsed { get; }
        public CollapseCdsButtonTextChangedEventArgs(bool isCollapsed)
        {
            IsCollapsed = isCollapsed;
        }

    }
    public class LabelUnitedEventArgs : EventArgs
    {
        public bool IsUnited { get; }
        public LabelUnitedEventArgs(bool isUnited)
        {
            IsUnited = isUnited;
        }

    }
}
