/*
 * Wraps a quick-search grid of SampleItem rows so the user can assign selected samples to
 * clusters. Setting Model binds the grid to an ExperimentsListModel and rebuilds its columns.
 * Setting ClusterPalette wires the palette's events and its toolstrip, and has the grid colour
 * rows by the ClusterString column. When the palette's current cluster changes or is cleared, the
 * grid's selected rows go to the model's MarkItems with that cluster or with null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using NorveRel.Expression;
using Qualara.GUI.QuickSearchGrid;

namespace Garvanor.Controls.Expression
{
    public partial class ExperimentsPickerControl : UserControl 
    {
        /// <summary>
        /// Null until Model is set; MarkSelectedRows does nothing while it is null.
        /// </summary>
        ExperimentsListModel model;
        
        ClusterPalette clusterPalette;
        
        public DataGridView DataGridMain
        {
            get { return QuickSearchGridSamples.DataGridMain; }
        }

        public IList SelectedItems
        {
            get { return QuickSearchGridSamples.SelectedItems; }
        }

        public IEnumerable Items
        {
            get { return QuickSearchGridSamples.Items; }
        }

        public ExperimentsListModel Model
        {
            get { return model; }
            set
            {
                // Assigning the same model again is ignored, so the grid is not rebound and its
                // field list is not rebuilt.
                if (model == value)
                    return;

                model = value;
                QuickSearchGridSamples.DataSource.DataSource = value;
                BuildFields();
            }
        }

        public bool ShowMarkButton
        {
            get
            {
                return toolStripMark.Visible;
            }
            set
            {
                toolStripMark.Visible = value;
            }
        }

        public ClusterPalette ClusterPalette
        {
            get
            {
                return clusterPalette;
            }
            set
            {
                if (clusterPalette == value)
                    return;

                // Unsubscribing the old palette first keeps a replaced palette from still marking
                // rows in this grid.
                if (clusterPalette != null)
                {
                    clusterPalette.CurrentClusterChanged -= ClusterPaletteCurrentClusterChanged;
                    clusterPalette.CurrentClusterCleared -= ClusterPaletteCurrentClusterCleared;
                }

                clusterPalette = value;

                if (clusterPalette != null)
                {
                    clusterPalette.CurrentClusterChanged += ClusterPaletteCurrentClusterChanged;
                    clusterPalette.CurrentClusterCleared += ClusterPaletteCurrentClusterCleared;

                    clusterPalette.AttachToolstrip(toolStripMark, toolStripLabelCluster, true);
                }
                // Runs even when the new palette is null, which clears the grid's row colour
                // source.
                QuickSearchGridSamples.DataSource.RowColorSource = clusterPalette;
                QuickSearchGridSamples.DataSource.RowColorColumnName = "ClusterString";
            }
        }
        
        public ExperimentsPickerControl()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because the ClusterPalette setter attaches the
            // palette to toolStripMark, which only exists afterwards.
            ClusterPalette = new ClusterPalette()
            {
                StickySelection = false
            };
        }

        void BuildFields()
        {
            // Columns are SampleItem's ordered properties plus a computed Cluster column bound to
            // ClusterString. The row colour settings are set again after Fields is replaced.
            var f = FieldList.AddOrderedProperties(typeof(SampleItem));
            f.Add(new FieldInfo("ClusterString", "Cluster", typeof(string), true));
            QuickSearchGridSamples.DataSource.Fields = f;
            QuickSearchGridSamples.DataSource.RowColorSource = clusterPalette;
            QuickSearchGridSamples.DataSource.RowColorColumnName = "ClusterString";
        }

        void ClusterPaletteCurrentClusterChanged(object sender, EventArgs e)
        {
            MarkSelectedRows(ClusterPalette.CurrentCluster);
        }

        void ClusterPaletteCurrentClusterCleared(object sender, EventArgs e)
        {
            MarkSelectedRows(null);
        }

        public void MarkSelectedRows(int? cluster)
        {
            if (Model == null)
                return;

            var selectedItems = QuickSearchGridSamples.SelectedItems;
            // Each selected item must be a SampleItem, or the cast fails while MarkItems
            // enumerates the sequence.
            Model.MarkItems(selectedItems.Cast<SampleItem>(), cluster, false);
        }

        public void HideExpressionColumn()
        {
            var f = QuickSearchGridSamples.Fields["ExprValue"];
            // A missing ExprValue column makes this a no-op.
            if (f == null)
                return;
            QuickSearchGridSamples.Fields.Remove(f);
        }

        public void AttachClusterPalette(ToolStrip toolStrip, ToolStripLabel label)
        {
            ClusterPalette.AttachToolstrip(toolStrip, label, true);
            // These handlers are added next to the ones the ClusterPalette setter registered and
            // are never removed, so after this call each palette event marks the selection once
            // per handler.
            ClusterPalette.CurrentClusterChanged += (s, e) => 
                MarkSelectedRows(ClusterPalette.CurrentCluster);
            ClusterPalette.CurrentClusterCleared += (s, e) => 
                MarkSelectedRows(null);
        }
    }
}
