/*
 * Shows the items of a FacetFilterModel as group boxes in three FacetPanels (left, center and
 * right) that sit in a three-column table. Each model change rebuilds the boxes. A drop on a panel
 * updates the model's order and dock style, with model events ignored while that happens. Box
 * widths are recomputed on every resize from a unit count: narrow is 1 unit, medium 2 and wide 3.
 * Saved state is a "v1:"-prefixed, "|"-separated list of SavedFacetItem strings, held in
 * _itemsToRestore until a model with items can take it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TorleNex.Facet;
using DevExpress.XtraEditors;
using Qualara.Common;
using Qualara.GUI;
using Qualara.GUI.Facet;
using Trace = System.Diagnostics.Trace;
using Control = System.Windows.Forms.Control;
using Point = System.Drawing.Point;

namespace TorleNex.Facet
{
	/// <summary>Displays a collection of attribute value selectors, docked to the left, middle, or right
	/// side of the control. To allow the user to choose shich values to display and where, the user can
	/// drag/drop them from the Winforms, using a <see cref="FacetPickerForm"/> pop-up dialog.</summary>
	[Description(@"Displays child controls aligned horizontally, allowing the user to drag/dropand dock them.")]
	public class FacetControl: XtraUserControl, ISavedStateProvider
	{
	    [Description("The list of default item names, separated by '|'. These will take effect if there is no saved control state.For example, \"Organism|Source|Treatment|Study\".")]
		public string DefaultItems
		{
            get => _defaultItems;
            set
			{
                _defaultItems = value;
                // Defaults are skipped while restored items are still pending, so a saved state
                // that arrives earlier wins over DefaultItems.
                if (_itemsToRestore == null || _itemsToRestore.Count == 0)
				{
					try
					{
						// Default text carries no version tag, so one is added to get past the
						// RestoreControlState check: "Organism|Source" becomes
						// "v1:Organism|Source".
						var text = !string.IsNullOrEmpty(value) && !value.StartsWith(VERSION_TAG) ? VERSION_TAG + value : value;
						RestoreControlState(text);
					}
					catch (Exception x)
					{
						Trace.TraceError("Error restrong FacetControl state from string \"{0}\": {1}\n{2}",
							value, x.FullMessage(), x.FullStackTrace().FilterStackTrace());
					}
				}
            }
		}
        private string _defaultItems;

        private const int DEFAULT_MAX_UNIT_COUNT = 8;

		[Description("The maximum number of \"narrow\" boxes that should be visible on the screen at the same time. The \"medium\" boxes take 2 units each; the \"wide\" boxes take 3 each.")]
		[DefaultValue(DEFAULT_MAX_UNIT_COUNT)]
		public int MaxUnitCount { get; set; }

		public void ShowPicker()
		{
			_picker.Show(null);
		}

        /// <summary>
        /// Cleared during a drop so the model's own change events do not rebuild or move boxes that
        /// the drop has already placed.
        /// </summary>
        private bool _handleEvents;

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public FacetFilterModel Model
		{
			get { return _model; }
			set
			{
				// Detach from the old model so it no longer drives this control.
				if (_model != null)
				{
					_model.ItemsChanged -= model_ItemsChanged;
					_model.ItemDocked -= model_ItemDocked;
				}
                
				_model = value;

				if (_model != null)
				{
					// Pending restored items are pushed into the new model before the handlers are
					// attached; the AddItems call below builds the boxes in either case.
					if (_itemsToRestore != null)
					{
						_model.SetPickedItems(_itemsToRestore);
						_itemsToRestore = null;
					}

					_model.ItemsChanged += model_ItemsChanged;
					_model.ItemDocked += model_ItemDocked;
				}

                // AddItems returns without clearing when the model is null, so assigning null
                // leaves the old boxes on screen.
                AddItems(_model);
				ResizeControls();
			}
		}
        private FacetFilterModel _model;

		private int _narrowWidth;
		private int _mediumWidth;
		private int _wideWidth;

		private IList<SavedFacetItem> _itemsToRestore;

        [Description("Shows/hides the loading spinner")]
        [DefaultValue(false)]
        public bool SpinnerVisible
        {
            get { return spinner.Visible; }
            set { spinner.Visible = value; }
        }

        public FacetControl()
        {
            InitializeComponent();
            MaxUnitCount = DEFAULT_MAX_UNIT_COUNT;
            ResizePanels();
            // The callback gives the picker form this control's Model as it is when the callback
            // runs.
            _picker = new SingletonFormController<FacetPickerForm>(
                () => new FacetPickerForm(),
                this,
                (f, _) => { f.Model = Model; });

            _handleEvents = true;
            Disposed += this_Disposed;
        }
        private readonly SingletonFormController<FacetPickerForm> _picker;

        private void model_ItemsChanged(object sender, EventArgs e)
		{
			if (!_handleEvents) return;
			AddItems(_model);
			ResizeControls();
		}

		private void AddItems(FacetFilterModel model)
		{
            if (model == null)
                return;

            // Rebuilds from scratch: all three panels are emptied, then the selected items
            // followed by the locked items are each placed by their DockStyle, and the last one
            // placed is scrolled into view.
            facetPanelCenter.flowLayout.Controls.Clear();
			facetPanelRight.flowLayout.Controls.Clear();
			facetPanelLeft.flowLayout.Controls.Clear();
			FacetListItem last = null;

			foreach (var item in model.SelectedItems.Concat(model.LockedItems))
			{
                var box = CreateBox(item);
				if (box != null)
				{
					FindPanel(item.DockStyle).AddControl(box);
					last = item;
                }
			}

			if (last != null)
                ScrollIntoView(last);
        }

		/// <summary>
		/// Any style other than Left or Right, including None, goes to the center panel.
		/// </summary>
		private FacetPanel FindPanel(DockStyle dockStyle)
		{
			switch (dockStyle)
			{
				case DockStyle.Left: return facetPanelLeft;
				case DockStyle.Right: return facetPanelRight;
				default: return facetPanelCenter;
			}
		}

		/// <summary>
		/// The box is tagged with the item so FacetPanel can read its weight and name. A drag
		/// starts only on the left button, and only when there is no model or the item is not
		/// locked.
		/// </summary>
		public Control CreateBox(FacetListItem item)
		{
			if (item == null) return null;

			var box = new GroupControl { Text = item.Caption };
			box.Controls.Add(item.Control);
			box.Tag = item;
			item.Control.Dock = DockStyle.Fill;
			box.Width = GetWeight(item);
			box.Margin = new Padding(3, 0, 3, 0);

			box.MouseDown += (s, e) =>
				{
					if (e.Button == MouseButtons.Left && (Model == null || !Model.IsLocked(item)))
						box.DoDragDrop(box, DragDropEffects.All);
				};

			return box;
		}

		/// <summary>
		/// Returns the widths cached by the last ResizeControls. The Model setter calls
		/// ResizeControls right after AddItems, so boxes built with old widths are corrected.
		/// </summary>
		private int GetWeight(FacetListItem item)
		{
			switch (item.Weight)
			{
				case FacetListItem.WeightType.Medium: return _mediumWidth;
				case FacetListItem.WeightType.Wide: return _wideWidth;
				case FacetListItem.WeightType.Narrow: return _narrowWidth;
				default: return _narrowWidth;
			}
		}

		private void FacetControl_SizeChanged(object sender, EventArgs e)
		{
			ResizeControls();
		}

		private const int MIN_WIDTH = 20;

		private void ResizeControls()
		{
			// Worked example with a 17-pixel scroll bar: 669 - 30 - (17 + 2) * 2 = 601 pixels
			// available.
			int availableWidth = Math.Max(MIN_WIDTH, Width 
				- 30																// margin
				- (SystemInformation.VerticalScrollBarWidth + PANEL_MARGIN) * 2);	// scroll bars
			// Unit count is the sum of the item weights, clamped to 1..DEFAULT_MAX_UNIT_COUNT.
			// Narrow + medium + wide = 6 gives a unit width of 601 / 6 ≈ 100, so the widths are
			// 100, 200 and 300. Twelve units clamp to 8, giving 75, 150 and 225.
			int unitCount = Model == null ? 1 : Math.Max(1, Math.Min(DEFAULT_MAX_UNIT_COUNT, 
				Model.SelectedItems.Concat(Model.LockedItems).Sum(it =>
			{
				switch (it.Weight)
				{
					case FacetListItem.WeightType.Narrow: return 1;
					case FacetListItem.WeightType.Wide: return 3;
					default: return 2;
				}
			})));

			double unitWidth = availableWidth * Math.Max(0.1, 1.0/unitCount);
			_narrowWidth = Math.Max(MIN_WIDTH, (int) unitWidth);
			_mediumWidth = Math.Max(MIN_WIDTH, (int) (unitWidth * 2));
			_wideWidth = Math.Max(MIN_WIDTH, (int) (unitWidth * 3));
			// Layout is suspended so the table lays out once, after all three panels and the
			// column widths have changed.
			tableLayoutPanel.SuspendLayout();
			try
			{
				facetPanelLeft.ResizeControls(_narrowWidth, _mediumWidth, _wideWidth);
				facetPanelCenter.ResizeControls(_narrowWidth, _mediumWidth, _wideWidth);
				facetPanelRight.ResizeControls(_narrowWidth, _mediumWidth, _wideWidth);
				ResizePanels();
			}
			finally
			{
				tableLayoutPanel.ResumeLayout();
			}
		}

		private void this_Disposed(object sender, EventArgs e)
		{
            Disposed -= this_Disposed;
			_picker.Dispose();
		}

		/// <summary>
		/// The sender must be the box control itself. It is added to the panel that matches the
		/// item's new dock style, and the side columns are then resized to fit.
		/// </summary>
		private void model_ItemDocked(object sender, FacetItemChangedEventArgs e)
		{
			// sorry for a lot of conditional logic, but we have to ignore events during initialization
			// since they create control reentrancy issues
			if (!_handleEvents) return;
			var boxControl = sender as Control;
			if (boxControl == null) return;
			var item = e.Item;
			if (item == null) return;
			var panel = FindPanel(item.DockStyle);
			if (panel == null) return;
			tableLayoutPanel.SuspendLayout();
			try
			{
				panel.AddControl(boxControl);
				ResizePanels();
			}
			finally
			{
				tableLayoutPanel.ResumeLayout();
			}
		}

		/// <summary>
		/// Side columns are absolute, sized to their widest box plus the scroll bar and
		/// PANEL_MARGIN. The center column takes the remaining width. An empty side panel still
		/// reports 5 pixels of width.
		/// </summary>
		private void ResizePanels()
		{
			tableLayoutPanel.ColumnStyles.Clear();
			tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, GetColumnWidth(facetPanelLeft)));
			tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, GetColumnWidth(facetPanelRight)));
		}

		private int GetColumnWidth(FacetPanel panel)
		{
			return panel.GetWidestItem() + SystemInformation.VerticalScrollBarWidth + PANEL_MARGIN;
		}

		private const int PANEL_MARGIN = 2;

		/// <summary>
		/// The panel has already moved the box on screen, so this only records the new index and
		/// dock style in the model. Events stay off so the model does not move the box again, and
		/// they are turned back on in finally even if the model throws.
		/// </summary>
		private void facetPanel_ItemDropped(object sender, ItemDroppedEventArgs e)
		{
            if (Model == null || e.Item == null)
                return;
			try
			{
                _handleEvents = false;
				tableLayoutPanel.SuspendLayout();

                Model.Move(e.Item, e.NewIndex);
				Model.Dock(e.Item, e.NewDockStyle);
				ResizePanels();
			}
			finally
			{
				tableLayoutPanel.ResumeLayout();
				_handleEvents = true;
			}            
        }

		/// <summary>Scrolls the control so that the specified item is visible</summary>
		public void ScrollIntoView(FacetListItem item)
		{
			// Panels are searched center, left, right, stopping at the first one whose box has a
			// matching item name.
			if (facetPanelCenter.ScrollIntoView(item)) return;
			if (facetPanelLeft.ScrollIntoView(item)) return;
			facetPanelRight.ScrollIntoView(item);
		}

		/// <summary>Resets the scroll position</summary>
		public void ResetScroll()
		{
			facetPanelCenter.ResetScroll();
			facetPanelLeft.ResetScroll();
			facetPanelRight.ResetScroll();
		}

		private const string ITEM_SEPARATOR = "|";
		private static readonly string[] ITEM_SEPARATORS = { ITEM_SEPARATOR };
		private const string VERSION_TAG = "v1:";
		/// <summary>
		/// Only selected items are saved, not locked ones. No selection gives a null state. The
		/// method returns false in every case.
		/// </summary>
		public bool CollectControlState(out object state)
		{
			state = Model == null || Model.SelectedItems == null || Model.SelectedItems.Count == 0
				? null
				: VERSION_TAG + QualaraUtil.JoinString(Model.SelectedItems, ITEM_SEPARATOR, 
					it => new SavedFacetItem(it.Name, it.DockStyle).ToString());
			return false;
		}

		public void RestoreControlState(object state)
		{
			// Rejects non-strings, empty text, text without the version tag, and text that is only
			// the tag.
			if (!(state is string stateStr) || 
                string.IsNullOrEmpty(stateStr) || 
                !stateStr.StartsWith(VERSION_TAG) || 
                stateStr.Length == VERSION_TAG.Length)
                return;

			stateStr = stateStr.Substring(VERSION_TAG.Length);
			// Empty entries are dropped, and entries SavedFacetItem cannot parse are skipped.
			var saved = stateStr.Split(ITEM_SEPARATORS, StringSplitOptions.RemoveEmptyEntries);

			_itemsToRestore = new List<SavedFacetItem>();
			foreach (var s in saved)
			{
				if (SavedFacetItem.TryParse(s, out var it)) _itemsToRestore.Add(it);
			}
            
            // Items are applied now only if the model already has items. Otherwise they wait for
            // the Model setter. When no entry parsed, the pending list is cleared so DefaultItems
            // can still take effect.
            if (_itemsToRestore.Any())
            {
                if (Model != null && Model.Count > 0)
                {
				    Model.SetPickedItems(_itemsToRestore);
				    _itemsToRestore = null;
				}
            }
            else
                _itemsToRestore = null;
        }

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private IContainer components;
		private TableLayoutPanel tableLayoutPanel;
		private FacetPanel facetPanelRight;
		private FacetPanel facetPanelCenter;
		private FacetPanel facetPanelLeft;
		private TransparentSpinnerControl spinner;

		/// <summary>
		/// Builds the three-column table holding the panels, plus the loading spinner, which fills
		/// the control and starts hidden.
		/// </summary>
		private void InitializeComponent()
		{
			this.tableLayoutPanel = new TableLayoutPanel();
			this.facetPanelRight = new FacetPanel();
			this.facetPanelCenter = new FacetPanel();
			this.facetPanelLeft = new FacetPanel();
			this.spinner = new TransparentSpinnerControl();
			this.tableLayoutPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanel
			// 
			this.tableLayoutPanel.AllowDrop = true;
			this.tableLayoutPanel.ColumnCount = 3;
			this.tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 22F));
			this.tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 22F));
			this.tableLayoutPanel.Controls.Add(this.facetPanelRight, 0, 0);
			this.tableLayoutPanel.Controls.Add(this.facetPanelCenter, 0, 0);
			this.tableLayoutPanel.Controls.Add(this.facetPanelLeft, 0, 0);
			this.tableLayoutPanel.Dock = DockStyle.Fill;
			this.tableLayoutPanel.Location = new Point(0, 0);
			this.tableLayoutPanel.Name = "tableLayoutPanel";
			this.tableLayoutPanel.RowCount = 1;
			this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel.Size = new Size(669, 243);
			this.tableLayoutPanel.TabIndex = 1;
			// 
			// facetPanelRight
			// 
			this.facetPanelRight.AllowDrop = true;
			this.facetPanelRight.AutoScroll = true;
			this.facetPanelRight.Dock = DockStyle.Fill;
			this.facetPanelRight.ItemDockStyle = DockStyle.Right;
			this.facetPanelRight.Location = new Point(650, 3);
			this.facetPanelRight.Name = "facetPanelRight";
			this.facetPanelRight.Size = new Size(16, 237);
			this.facetPanelRight.TabIndex = 3;
			this.facetPanelRight.ItemDropped += new EventHandler<ItemDroppedEventArgs>(this.facetPanel_ItemDropped);
			// 
			// facetPanelCenter
			// 
			this.facetPanelCenter.AllowDrop = true;
			this.facetPanelCenter.AutoScroll = true;
			this.facetPanelCenter.Dock = DockStyle.Fill;
			this.facetPanelCenter.ItemDockStyle = DockStyle.None;
			this.facetPanelCenter.Location = new Point(25, 3);
			this.facetPanelCenter.Name = "facetPanelCenter";
			this.facetPanelCenter.Size = new Size(619, 237);
			this.facetPanelCenter.TabIndex = 2;
			this.facetPanelCenter.ItemDropped += new EventHandler<ItemDroppedEventArgs>(this.facetPanel_ItemDropped);
			// 
			// facetPanelLeft
			// 
			this.facetPanelLeft.AllowDrop = true;
			this.facetPanelLeft.AutoScroll = true;
			this.facetPanelLeft.Dock = DockStyle.Fill;
			this.facetPanelLeft.ItemDockStyle = DockStyle.Left;
			this.facetPanelLeft.Location = new Point(3, 3);
			this.facetPanelLeft.Name = "facetPanelLeft";
			this.facetPanelLeft.Size = new Size(16, 237);
			this.facetPanelLeft.TabIndex = 1;
			this.facetPanelLeft.ItemDropped += new EventHandler<ItemDroppedEventArgs>(this.facetPanel_ItemDropped);
			// 
			// spinner
			// 
			this.spinner.BackColor = Color.Transparent;
			this.spinner.Dock = DockStyle.Fill;
			this.spinner.FirstBladeColor = Color.Black;
			this.spinner.LastBladeColor = Color.WhiteSmoke;
			this.spinner.Location = new Point(0, 0);
			this.spinner.Name = "spinner";
			this.spinner.Size = new Size(669, 243);
			this.spinner.TabIndex = 2;
			this.spinner.Text = "Loading...";
			this.spinner.Visible = false;
			// 
			// FacetControl
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.spinner);
			this.Controls.Add(this.tableLayoutPanel);
			this.Name = "FacetControl";
			this.Size = new Size(669, 243);
			this.SizeChanged += new EventHandler(this.FacetControl_SizeChanged);
			this.tableLayoutPanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
    }
}
