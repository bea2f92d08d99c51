// Stand-in for the DevExpress WinForms suite (DevExpress.XtraTab): tabs over the Windows Forms
// TabControl. TabPages holds every page; a page with PageVisible false leaves the TabControl.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;

namespace DevExpress.XtraTab
{
    public enum TabHeaderLocation { Top, Bottom, Left, Right }

    public class TabPageChangedEventArgs : EventArgs
    {
        public TabPageChangedEventArgs(XtraTabPage prevPage, XtraTabPage page) { PrevPage = prevPage; Page = page; }
        public XtraTabPage PrevPage { get; }
        public XtraTabPage Page { get; }
    }
    public delegate void TabPageChangedEventHandler(object sender, TabPageChangedEventArgs e);


    public class PageAppearance
    {
        public AppearanceObject PageClient { get; } = new AppearanceObject();
    }

    public class XtraTabPage : TabPage
    {
        private bool pageVisible = true;

        public XtraTabPage() { Appearance.PageClient.Changed += (s, e) => Appearance.PageClient.ApplyTo(this); }
        public XtraTabPage(string text) : this() { Text = text; }

        public PageAppearance Appearance { get; } = new PageAppearance();
        public XtraTabControl TabControl { get; internal set; }
        /// <summary>
        /// The image is kept but never drawn on the tab, unlike DevExpress, which shows a page's
        /// Image in its header.
        /// </summary>
        public System.Drawing.Image Image { get; set; }
        /// <summary>
        /// This flag is stored but unused here, unlike DevExpress, where it scrolls the page to
        /// keep the focused control in view.
        /// </summary>
        public bool AlwaysScrollActiveControlIntoView { get; set; }

        public bool PageVisible
        {
            get => pageVisible;
            set { if (pageVisible == value) return; pageVisible = value; TabControl?.OnPageVisibleChanged(this); }
        }
    }

    /// <summary>All pages of a tab control, hidden ones too, in order.</summary>
    public class XtraTabPageCollection : IEnumerable<XtraTabPage>, IList
    {
        private readonly List<XtraTabPage> pages = new List<XtraTabPage>();
        private readonly XtraTabControl owner;
        internal XtraTabPageCollection(XtraTabControl owner) { this.owner = owner; }

        public int Count => pages.Count;
        public XtraTabPage this[int index] => pages[index];
        public XtraTabPage this[string name] => pages.FirstOrDefault(p => p.Name == name);
        public int IndexOf(XtraTabPage page) => pages.IndexOf(page);
        public bool Contains(XtraTabPage page) => pages.Contains(page);

        public XtraTabPage Add(string text) { var p = new XtraTabPage(text); Add(p); return p; }
        public XtraTabPage Add() => Add("");
        public void Add(XtraTabPage page) => Insert(pages.Count, page);
        public void AddRange(XtraTabPage[] range) { foreach (var p in range) Add(p); }

        public void Insert(int index, XtraTabPage page)
        {
            if (pages.Contains(page)) return;
            pages.Insert(Math.Min(index, pages.Count), page);
            page.TabControl = owner;
            owner.ShowPage(page);
        }

        public void Remove(XtraTabPage page)
        {
            if (!pages.Remove(page)) return;
            owner.HidePage(page);
            page.TabControl = null;
        }

        public void RemoveAt(int index) => Remove(pages[index]);
        public void Clear() { foreach (var p in pages.ToList()) Remove(p); }

        public IEnumerator<XtraTabPage> GetEnumerator() => pages.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        int IList.Add(object value) { Add((XtraTabPage)value); return pages.Count - 1; }
        bool IList.Contains(object value) => value is XtraTabPage p && Contains(p);
        int IList.IndexOf(object value) => value is XtraTabPage p ? IndexOf(p) : -1;
        void IList.Insert(int index, object value) => Insert(index, (XtraTabPage)value);
        void IList.Remove(object value) { if (value is XtraTabPage p) Remove(p); }
        bool IList.IsReadOnly => false;
        bool IList.IsFixedSize => false;
        object IList.this[int index] { get => pages[index]; set => throw new NotSupportedException(); }
        void ICollection.CopyTo(Array array, int index) => ((ICollection)pages).CopyTo(array, index);
        bool ICollection.IsSynchronized => false;
        object ICollection.SyncRoot => this;
    }

    public class XtraTabControl : TabControl, ISupportInitialize
    {
        private XtraTabPage pendingSelection;
        private XtraTabPage lastSelected;
        private DefaultBoolean showTabHeader = DefaultBoolean.Default;

        public XtraTabControl() { TabPages = new XtraTabPageCollection(this); }

        public void BeginInit() => SuspendLayout();
        public void EndInit() => ResumeLayout(true);

        public new XtraTabPageCollection TabPages { get; }
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel(null);
        /// <summary>
        /// This appearance is never applied to the control in this stub, unlike DevExpress, where
        /// it sets how the tabs look. Only a page's PageClient appearance reaches a page, through
        /// its Changed event.
        /// </summary>
        public new AppearanceObject Appearance { get; } = new AppearanceObject();

        public event TabPageChangedEventHandler SelectedPageChanged;

        /// <summary>False hides the tab headers, as a wizard does.</summary>
        public DefaultBoolean ShowTabHeader
        {
            get => showTabHeader;
            set
            {
                showTabHeader = value;
                if (value == DefaultBoolean.False) { base.Appearance = TabAppearance.FlatButtons; ItemSize = new System.Drawing.Size(0, 1); SizeMode = TabSizeMode.Fixed; }
                else { base.Appearance = TabAppearance.Normal; SizeMode = TabSizeMode.Normal; }
            }
        }

        public XtraTabPage SelectedTabPage
        {
            get => SelectedTab as XtraTabPage;
            set
            {
                if (value != null && value.PageVisible && base.TabPages.Contains(value)) SelectedTab = value;
                else pendingSelection = value;
            }
        }

        /// <summary>The index of the selected page among all pages.</summary>
        public int SelectedTabPageIndex
        {
            get => SelectedTabPage == null ? -1 : TabPages.IndexOf(SelectedTabPage);
            set { if (value >= 0 && value < TabPages.Count) SelectedTabPage = TabPages[value]; }
        }

        internal void ShowPage(XtraTabPage page)
        {
            if (!page.PageVisible || base.TabPages.Contains(page)) return;
            int index = 0;
            foreach (var p in TabPages) { if (p == page) break; if (p.PageVisible) index++; }
            base.TabPages.Insert(Math.Min(index, base.TabPages.Count), page);
            if (page == pendingSelection) { pendingSelection = null; SelectedTab = page; }
            if (lastSelected == null) OnSelectedIndexChanged(EventArgs.Empty);
        }

        internal void HidePage(XtraTabPage page)
        {
            if (base.TabPages.Contains(page)) base.TabPages.Remove(page);
        }

        internal void OnPageVisibleChanged(XtraTabPage page)
        {
            if (page.PageVisible) ShowPage(page); else HidePage(page);
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            var page = SelectedTab as XtraTabPage;
            if (page == lastSelected) return;
            var prev = lastSelected;
            lastSelected = page;
            SelectedPageChanged?.Invoke(this, new TabPageChangedEventArgs(prev, page));
        }
    }
}
