// Stand-in for the DevExpress WinForms suite (DevExpress.XtraBars): bars and menus over ToolStrip
// and ContextMenuStrip. Each link of an item in a bar, sub-menu or popup menu becomes a
// ToolStripItem; a click on it raises the item's ItemClick.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;

namespace DevExpress.XtraBars
{
    public enum BarItemVisibility { Always, Never, OnlyInCustomizing, OnlyInRuntime }
    public enum BarDockStyle { None, Left, Top, Right, Bottom, Standalone }
    public enum BarItemPaintStyle { Standard, Caption, CaptionInMenu, CaptionGlyph }

    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(BarItem item, BarItemLink link) { Item = item; Link = link; }
        public BarItem Item { get; }
        public BarItemLink Link { get; }
    }
    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class BarItemImageOptions
    {
        private readonly BarItem owner;
        private Image image;
        internal BarItemImageOptions(BarItem owner) { this.owner = owner; }
        public Image Image { get => image; set { image = value; owner.Update(); } }
        public int ImageIndex { get; set; } = -1;
    }

    /// <summary>An item of bars and menus; its links show it.</summary>
    public class BarItem : Component
    {
        private string caption = "";
        private bool enabled = true;
        private BarItemVisibility visibility;
        internal readonly List<BarItemLink> links = new List<BarItemLink>();

        public BarItem() { ImageOptions = new BarItemImageOptions(this); }

        public event ItemClickEventHandler ItemClick;

        public BarManager Manager { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public object Tag { get; set; }
        public string Hint { get; set; }
        public SuperToolTip SuperTip { get; set; }
        public BarItemImageOptions ImageOptions { get; }
        public Image Glyph { get => ImageOptions.Image; set => ImageOptions.Image = value; }
        public AppearanceObject Appearance { get; } = new AppearanceObject();

        public string Caption { get => caption; set { caption = value ?? ""; Update(); } }
        public bool Enabled { get => enabled; set { enabled = value; Update(); } }
        public BarItemVisibility Visibility { get => visibility; set { visibility = value; Update(); } }

        /// <summary>The ToolStripItem that shows a link of this item.</summary>
        internal virtual ToolStripItem CreateToolStripItem(BarItemLink link, bool inMenu)
        {
            ToolStripItem item = inMenu ? new ToolStripMenuItem() : new ToolStripButton();
            item.Click += (s, e) => OnClick(link);
            return item;
        }

        internal virtual void ShowOn(ToolStripItem item, BarItemLink link)
        {
            item.Text = caption;
            // Only ImageOptions.Image is shown in this stub: ImageIndex with the manager's Images,
            // and the item's Appearance, have no effect. DevExpress draws the indexed image and
            // applies the appearance.
            item.Image = ImageOptions.Image;
            item.Enabled = enabled;
            item.ToolTipText = Hint ?? SuperTip?.ToString();
            item.Visible = link.Visible && visibility != BarItemVisibility.Never && visibility != BarItemVisibility.OnlyInCustomizing;
            item.Tag = this;
        }

        internal void Update() { foreach (var l in links) l.Update(); }

        /// <summary>Shows the item's caption, image and state again on its links.</summary>
        public void Refresh() => Update();

        public void PerformClick() => OnClick(links.FirstOrDefault());

        protected virtual void OnClick(BarItemLink link)
        {
            var e = new ItemClickEventArgs(this, link);
            ItemClick?.Invoke(this, e);
            Manager?.RaiseItemClick(this, e);
        }

        internal void RaiseItemClick(BarItemLink link) => OnClick(link);
    }

    public class BarShortcut
    {
        public BarShortcut(Keys key) { Key = key; }
        public Keys Key { get; }
    }

    public class BarButtonItem : BarItem
    {
        public BarButtonItem() { }
        public BarButtonItem(BarManager manager, string caption) { Manager = manager; Caption = caption; }
        /// <summary>
        /// Down is only stored in this stub and is not shown. DevExpress draws a check-style button
        /// that is down as pressed.
        /// </summary>
        public bool Down { get; set; }
    }

    public enum BarButtonStyle { Default, Check, DropDown, CheckDropDown }

    public class BarCheckItem : BarItem
    {
        private bool isChecked;

        public BarCheckItem() { }
        public BarCheckItem(BarManager manager, bool isChecked) { Manager = manager; this.isChecked = isChecked; }

        /// <summary>Raised when Checked changes, with the item, as ItemClick is.</summary>
        public event ItemClickEventHandler CheckedChanged;

        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                Update();
                CheckedChanged?.Invoke(this, new ItemClickEventArgs(this, links.FirstOrDefault()));
            }
        }

        public bool BindableChecked { get => Checked; set => Checked = value; }

        internal override ToolStripItem CreateToolStripItem(BarItemLink link, bool inMenu)
        {
            ToolStripItem item = inMenu ? new ToolStripMenuItem() : new ToolStripButton();
            item.Click += (s, e) => { Checked = !Checked; OnClick(link); };
            return item;
        }

        internal override void ShowOn(ToolStripItem item, BarItemLink link)
        {
            base.ShowOn(item, link);
            if (item is ToolStripMenuItem m) m.Checked = isChecked;
            else if (item is ToolStripButton b) b.Checked = isChecked;
        }
    }

    public class BarStaticItem : BarItem
    {
        public StringAlignment TextAlignment { get; set; }
        internal override ToolStripItem CreateToolStripItem(BarItemLink link, bool inMenu)
        {
            var item = new ToolStripLabel();
            item.Click += (s, e) => OnClick(link);
            return item;
        }
        internal override void ShowOn(ToolStripItem item, BarItemLink link)
        {
            base.ShowOn(item, link);
            item.TextAlign = TextAlignment == StringAlignment.Far ? ContentAlignment.MiddleRight : TextAlignment == StringAlignment.Center ? ContentAlignment.MiddleCenter : ContentAlignment.MiddleLeft;
        }
    }

    public class BarHeaderItem : BarItem
    {
        internal override ToolStripItem CreateToolStripItem(BarItemLink link, bool inMenu) => new ToolStripLabel();
        internal override void ShowOn(ToolStripItem item, BarItemLink link)
        {
            base.ShowOn(item, link);
            item.Font = new Font(item.Font, FontStyle.Bold);
        }
    }

    /// <summary>A sub-menu: its links drop down from it.</summary>
    public class BarSubItem : BarItem
    {
        public BarSubItem() { ItemLinks = new BarItemLinkCollection(this); LinksPersistInfo = new LinksInfo(ItemLinks); }
        public BarSubItem(BarManager manager, string caption) : this() { Manager = manager; Caption = caption; }

        public BarItemLinkCollection ItemLinks { get; }
        public LinksInfo LinksPersistInfo { get; }
        public event EventHandler Popup;


        internal override ToolStripItem CreateToolStripItem(BarItemLink link, bool inMenu)
        {
            ToolStripDropDownItem item = inMenu ? new ToolStripMenuItem() : new ToolStripDropDownButton();
            item.DropDownOpening += (s, e) => { Popup?.Invoke(this, EventArgs.Empty); ItemLinks.Fill(item.DropDownItems, true); };
            ItemLinks.Fill(item.DropDownItems, true);
            return item;
        }
    }

    /// <summary>A link of an item in a bar, sub-menu or popup menu.</summary>
    public class BarItemLink
    {
        private bool visible = true;
        internal readonly List<ToolStripItem> shown = new List<ToolStripItem>();

        internal BarItemLink(BarItem item, bool beginGroup) { Item = item; BeginGroup = beginGroup; item.links.Add(this); }

        public BarItem Item { get; }
        public bool BeginGroup { get; set; }
        public string Caption => Item.Caption;
        public bool Visible { get => visible; set { visible = value; Update(); } }

        internal void Update() { foreach (var t in shown) Item.ShowOn(t, this); }
    }

    /// <summary>The links of a bar, sub-menu or popup menu.</summary>
    public class BarItemLinkCollection : IEnumerable<BarItemLink>, ICollection
    {
        private readonly List<BarItemLink> links = new List<BarItemLink>();
        internal BarItemLinkCollection(object owner) { Owner = owner; }

        public object Owner { get; }
        public event CollectionChangeEventHandler CollectionChanged;
        public int Count => links.Count;
        public BarItemLink this[int index] => links[index];

        public BarItemLink Add(BarItem item) => Add(item, false);
        public BarItemLink Add(BarItem item, bool beginGroup)
        {
            var link = new BarItemLink(item, beginGroup);
            links.Add(link);
            CollectionChanged?.Invoke(this, new CollectionChangeEventArgs(CollectionChangeAction.Add, link));
            return link;
        }
        public void AddRange(BarItem[] items) { foreach (var i in items) Add(i); }
        public BarItemLink Insert(int index, BarItem item)
        {
            var link = new BarItemLink(item, false);
            links.Insert(Math.Min(index, links.Count), link);
            CollectionChanged?.Invoke(this, new CollectionChangeEventArgs(CollectionChangeAction.Add, link));
            return link;
        }
        public void Remove(BarItemLink link)
        {
            if (!links.Remove(link)) return;
            link.Item.links.Remove(link);
            CollectionChanged?.Invoke(this, new CollectionChangeEventArgs(CollectionChangeAction.Remove, link));
        }
        public void RemoveAt(int index) => Remove(links[index]);
        public void Clear()
        {
            foreach (var l in links) l.Item.links.Remove(l);
            links.Clear();
            CollectionChanged?.Invoke(this, new CollectionChangeEventArgs(CollectionChangeAction.Refresh, null));
        }

        /// <summary>Puts a ToolStripItem per link into the strip's items, a separator before each group.</summary>
        internal void Fill(ToolStripItemCollection items, bool inMenu)
        {
            foreach (var l in links) l.shown.Clear();
            items.Clear();
            foreach (var l in links)
            {
                if (l.BeginGroup && items.Count > 0) items.Add(new ToolStripSeparator());
                var t = l.Item.CreateToolStripItem(l, inMenu);
                l.shown.Add(t);
                l.Item.ShowOn(t, l);
                items.Add(t);
            }
        }

        public IEnumerator<BarItemLink> GetEnumerator() => links.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        void ICollection.CopyTo(Array array, int index) => ((ICollection)links).CopyTo(array, index);
        bool ICollection.IsSynchronized => false;
        object ICollection.SyncRoot => this;
    }

    public class LinkPersistInfo
    {
        private bool visible = true;
        public LinkPersistInfo(BarItem item) : this(item, false) { }
        public LinkPersistInfo(BarItem item, bool beginGroup) { Item = item; BeginGroup = beginGroup; }
        public BarItem Item { get; }
        public bool BeginGroup { get; }
        internal BarItemLink Link { get; set; }

        /// <summary>Shows or hides the link made from this entry.</summary>
        public bool Visible { get => visible; set { visible = value; if (Link != null) Link.Visible = value; } }
    }

    /// <summary>The designer's list of links: adding one adds a link.</summary>
    public class LinksInfo : IEnumerable<LinkPersistInfo>
    {
        private readonly List<LinkPersistInfo> infos = new List<LinkPersistInfo>();
        private readonly BarItemLinkCollection links;
        internal LinksInfo(BarItemLinkCollection links) { this.links = links; }
        public int Count => infos.Count;
        public void Add(LinkPersistInfo info) { infos.Add(info); info.Link = links.Add(info.Item, info.BeginGroup); info.Link.Visible = info.Visible; }
        public void AddRange(LinkPersistInfo[] range) { foreach (var i in range) Add(i); }
        public void Clear() { infos.Clear(); links.Clear(); }
        public IEnumerator<LinkPersistInfo> GetEnumerator() => infos.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BarOptions
    {
        /// <summary>
        /// MultiLine and UseWholeRow, like Bar.DockCol, are only stored in this stub. DevExpress
        /// wraps a multi-line bar's items, stretches a whole-row bar across its row and orders bars
        /// by DockCol.
        /// </summary>
        public bool MultiLine { get; set; }
        public bool UseWholeRow { get; set; }
    }

    /// <summary>A bar: a ToolStrip in the manager's dock control of its DockStyle.</summary>
    public class Bar : Component
    {
        private readonly ToolStrip strip = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden, Dock = System.Windows.Forms.DockStyle.Top };
        private BarManager manager;
        private BarDockStyle dockStyle = BarDockStyle.Top;

        public Bar() { ItemLinks = new BarItemLinkCollection(this); LinksPersistInfo = new LinksInfo(ItemLinks); ItemLinks.CollectionChanged += (s, e) => Rebuild(); }
        public Bar(BarManager manager) : this() { Manager = manager; }
        public Bar(BarManager manager, string name) : this(manager) { BarName = name; Text = name; }

        public BarItemLinkCollection ItemLinks { get; }
        public LinksInfo LinksPersistInfo { get; }
        public BarOptions OptionsBar { get; } = new BarOptions();
        public string BarName { get; set; }
        public string Text { get => strip.Text; set => strip.Text = value; }
        public int DockCol { get; set; }
        public bool Visible { get => strip.Visible; set => strip.Visible = value; }
        public ToolStrip ToolStrip => strip;

        public BarManager Manager
        {
            get => manager;
            set { manager = value; if (value != null && !value.Bars.Contains(this)) value.Bars.Add(this); }
        }

        public BarDockStyle DockStyle { get => dockStyle; set { dockStyle = value; manager?.PlaceBar(this); } }


        private void Rebuild() => ItemLinks.Fill(strip.Items, false);
    }

    /// <summary>A place on the form where bars dock.</summary>
    public class BarDockControl : Panel
    {
        private BarManager manager;
        public BarDockControl() { AutoSize = true; AutoSizeMode = AutoSizeMode.GrowAndShrink; }
        public BarManager Manager { get => manager; set { manager = value; if (value != null && !value.DockControls.Contains(this)) value.DockControls.Add(this); } }
    }

    public class BarDockControls : Collection2<BarDockControl>
    {
        private readonly BarManager manager;
        internal BarDockControls(BarManager manager) { this.manager = manager; }
        protected override void Added(BarDockControl item) { item.Manager = manager; foreach (var b in manager.Bars) manager.PlaceBar(b); }
    }

    public class Bars : Collection2<Bar>
    {
        private readonly BarManager manager;
        internal Bars(BarManager manager) { this.manager = manager; }
        protected override void Added(Bar item) { item.Manager = manager; manager.PlaceBar(item); }
        public Bar this[string name] => this.FirstOrDefault(b => b.BarName == name);
    }

    public class BarItems : Collection2<BarItem>
    {
        private readonly BarManager manager;
        internal BarItems(BarManager manager) { this.manager = manager; }
        protected override void Added(BarItem item) { item.Manager = manager; }
    }

    public abstract class Collection2<T> : System.Collections.ObjectModel.Collection<T>
    {
        public void AddRange(T[] items) { foreach (var i in items) Add(i); }
        protected virtual void Added(T item) { }
        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); Added(item); }
    }

    /// <summary>Holds the bars, items and dock controls of a form.</summary>
    public class BarManager : Component, ISupportInitialize
    {
        public BarManager() { DockControls = new BarDockControls(this); Bars = new Bars(this); Items = new BarItems(this); }
        public BarManager(IContainer container) : this() { container?.Add(this); }

        public event ItemClickEventHandler ItemClick;

        public BarDockControls DockControls { get; }
        public Bars Bars { get; }
        public BarItems Items { get; }
        public Control Form { get; set; }
        public int MaxItemId { get; set; }
        public object Images { get; set; }
        /// <summary>
        /// Bars and menus in this stub ignore this look and feel. In DevExpress it sets the skin
        /// they are painted with.
        /// </summary>
        public DevExpress.LookAndFeel.UserLookAndFeel LookAndFeel { get; } = new DevExpress.LookAndFeel.UserLookAndFeel(null);

        public void BeginInit() { }
        public void EndInit() { foreach (var b in Bars) PlaceBar(b); }
        /// <summary>
        /// BeginUpdate and EndUpdate do nothing in this stub. DevExpress holds back the bars'
        /// layout and repaint between them.
        /// </summary>
        public void BeginUpdate() { }
        public void EndUpdate() { }
        internal void RaiseItemClick(BarItem item, ItemClickEventArgs e) => ItemClick?.Invoke(item, e);

        /// <summary>Puts a bar's strip into the dock control on its side.</summary>
        internal void PlaceBar(Bar bar)
        {
            // None and Standalone bars go to the top dock control in this stub. DevExpress floats
            // a None bar and puts a Standalone bar in its own standalone dock control.
            var want = bar.DockStyle == BarDockStyle.Bottom ? DockStyle.Bottom : bar.DockStyle == BarDockStyle.Left ? DockStyle.Left : bar.DockStyle == BarDockStyle.Right ? DockStyle.Right : DockStyle.Top;
            var dock = DockControls.FirstOrDefault(d => d.Dock == want);
            if (dock == null || bar.ToolStrip.Parent == dock) return;
            bar.ToolStrip.Dock = want == DockStyle.Left || want == DockStyle.Right ? want : DockStyle.Top;
            dock.Controls.Add(bar.ToolStrip);
        }
    }

    /// <summary>A popup menu: a ContextMenuStrip holding a ToolStripItem per link.</summary>
    public class PopupMenu : Component, ISupportInitialize
    {
        private readonly ContextMenuStrip strip = new ContextMenuStrip();

        public PopupMenu() { ItemLinks = new BarItemLinkCollection(this); LinksPersistInfo = new LinksInfo(ItemLinks); strip.Closed += (s, e) => CloseUp?.Invoke(this, EventArgs.Empty); }
        public PopupMenu(IContainer container) : this() { container?.Add(this); }
        public PopupMenu(BarManager manager) : this() { Manager = manager; }

        public event EventHandler Popup;
        public event EventHandler CloseUp;
        public BarItemLinkCollection ItemLinks { get; }
        public LinksInfo LinksPersistInfo { get; }
        public BarManager Manager { get; set; }
        public string Name { get; set; }
        public bool Visible => strip.Visible;

        public void BeginInit() { }
        public void EndInit() { }

        /// <summary>Raises Popup, then shows the links at a point of the screen.</summary>
        public void ShowPopup(Point screenPoint)
        {
            Popup?.Invoke(this, EventArgs.Empty);
            ItemLinks.Fill(strip.Items, true);
            strip.Show(screenPoint);
        }

        public void ShowPopup(BarManager manager, Point screenPoint) { Manager = manager ?? Manager; ShowPopup(screenPoint); }

        protected override void Dispose(bool disposing) { if (disposing) strip.Dispose(); base.Dispose(disposing); }
    }
}

