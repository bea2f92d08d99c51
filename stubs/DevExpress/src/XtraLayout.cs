// Stand-in for the DevExpress WinForms suite (DevExpress.XtraLayout): a layout control is a panel
// whose items put their controls in the items' bounds, with the item's text beside or above.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;

namespace DevExpress.XtraLayout.Utils
{
    public enum LayoutVisibility { Always, Never, OnlyInCustomization, OnlyInRuntime }
}

namespace DevExpress.XtraLayout
{
    public abstract class BaseLayoutItem : Component, ISupportInitialize
    {
        public void BeginInit() { }
        public void EndInit() => Owner?.PerformLayout();
        public string Name { get; set; }
        public string Text { get; set; } = "";
        public string CustomizationFormText { get; set; }
        public Point Location { get; set; }
        public Size Size { get; set; }
        public bool TextVisible { get; set; } = true;
        public Utils.LayoutVisibility Visibility { get; set; }
        public LayoutControl Owner { get; internal set; }
        public Rectangle Bounds => new Rectangle(Location, Size);
    }

    public class LayoutControlItem : BaseLayoutItem
    {
        public LayoutControlItem() { }
        public LayoutControlItem(LayoutControl owner, Control control) { Owner = owner; Control = control; }

        public Control Control { get; set; }
        public Locations TextLocation { get; set; }
        public Size TextSize { get; set; }
        public int TextToControlDistance { get; set; } = 5;

        /// <summary>Shows the item again after LayoutControl.HideItem.</summary>
        public void RestoreFromCustomization()
        {
            Visibility = Utils.LayoutVisibility.Always;
            Owner?.PerformLayout();
        }

        /// <summary>The item's bounds less the room for its text.</summary>
        internal Rectangle ControlBounds(out Rectangle textBounds)
        {
            var r = Bounds;
            textBounds = Rectangle.Empty;
            if (!TextVisible || string.IsNullOrEmpty(Text)) return r;
            if (TextLocation == Locations.Top)
            {
                int h = TextSize.Height + TextToControlDistance;
                textBounds = new Rectangle(r.X, r.Y, r.Width, TextSize.Height);
                return new Rectangle(r.X, r.Y + h, r.Width, Math.Max(0, r.Height - h));
            }
            int w = TextSize.Width + TextToControlDistance;
            textBounds = new Rectangle(r.X, r.Y, TextSize.Width, r.Height);
            return new Rectangle(r.X + w, r.Y, Math.Max(0, r.Width - w), r.Height);
        }
    }


    public class LayoutItemCollection : Collection<BaseLayoutItem>
    {
        public void AddRange(BaseLayoutItem[] items) { foreach (var i in items) Add(i); }
    }

    public class LayoutControlGroup : BaseLayoutItem
    {
        public LayoutItemCollection Items { get; } = new LayoutItemCollection();
        public DefaultBoolean EnableIndentsWithoutBorders { get; set; }
        public bool GroupBordersVisible { get; set; } = true;
        public Padding Padding { get; set; }

        public LayoutControlItem AddItem(string text, Control control)
        {
            var item = new LayoutControlItem { Text = text, Control = control };
            Items.Add(item);
            return item;
        }

        internal IEnumerable<LayoutControlItem> AllItems()
        {
            foreach (var i in Items)
            {
                if (i is LayoutControlItem c) yield return c;
                else if (i is LayoutControlGroup g) foreach (var x in g.AllItems()) yield return x;
            }
        }
    }

    public class OptionsCustomizationForm
    {
        public Rectangle? DesignTimeCustomizationFormPositionAndSize { get; set; }
    }

    /// <summary>Places each item's control in the item's bounds, and draws the items' texts.</summary>
    public class LayoutControl : Panel, IStyleController, ISupportInitialize
    {
        public void BeginInit() => SuspendLayout();
        public void EndInit() => ResumeLayout(true);
        private LayoutControlGroup root = new LayoutControlGroup();

        public LayoutControl() { SetStyle(ControlStyles.ResizeRedraw, true); }

        public LayoutControlGroup Root { get => root; set { root = value ?? new LayoutControlGroup(); PerformLayout(); } }
        public OptionsCustomizationForm OptionsCustomizationForm { get; } = new OptionsCustomizationForm();
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public DevExpress.LookAndFeel.UserLookAndFeel LookAndFeel { get; } = new DevExpress.LookAndFeel.UserLookAndFeel(null);

        public void BeginUpdate() => SuspendLayout();
        public void EndUpdate() => ResumeLayout(true);

        /// <summary>Hides an item and its control, until RestoreFromCustomization.</summary>
        public void HideItem(BaseLayoutItem item)
        {
            item.Visibility = Utils.LayoutVisibility.Never;
            item.Owner = this;
            PerformLayout();
            Invalidate();
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            foreach (var item in root.AllItems())
            {
                item.Owner = this;
                // An item with an empty Size leaves its control untouched. This stub places
                // controls only in bounds set on the items beforehand, unlike DevExpress, whose
                // layout control works out every item's location and size itself.
                if (item.Control == null || item.Size.IsEmpty) continue;
                item.Control.Bounds = item.ControlBounds(out _);
                item.Control.Visible = item.Visibility != Utils.LayoutVisibility.Never;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Only the items' texts are painted here. Groups draw no borders or captions even with
            // GroupBordersVisible true, and a group's Padding is not applied, unlike DevExpress.
            foreach (var item in root.AllItems())
            {
                item.ControlBounds(out var text);
                if (text.IsEmpty) continue;
                TextRenderer.DrawText(e.Graphics, item.Text, Font, text, ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Left);
            }
        }
    }
}
