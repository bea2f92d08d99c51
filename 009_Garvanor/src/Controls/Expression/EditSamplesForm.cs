
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Garvanor.Controls.Expression {
   /// <summary>
   /// Provides a popup window for editing picked samples.
   /// </summary>
   public partial class EditSamplesForm : DevExpress.XtraEditors.XtraForm {

      /// <summary> Sample search window, if open. </summary>
      private Form sampleSearchForm;

      [Browsable(false)]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      /// <summary> Get the ExpressionControlModel. </summary>
      public ExpressionControlModel Model { get; private set; }

      /// <summary> Gets the DirtyFlag to indicate if contents of this dialog have been changed by the user. </summary>
      public bool Dirty { get; private set; }

      /// <summary>
      /// Initializes a new instance of the <see cref="EditSamplesForm"/> class.
      /// </summary>
      public EditSamplesForm(ExpressionControlModel model) {
         Model = model;
         sampleSearchForm = null;
         Dirty = false;
         InitializeComponent();

         // Must run after InitializeComponent, because the child controls do not exist before it.
         experimentsControl.Model = Model.PickedSamples;
         experimentsControl.ClusterPalette.ClusterColors = Model.ClusterSelectionModel.ClusterColors;
         clusterSelectionControl.ClusterSelectionModel = Model.ClusterSelectionModel;
         // Attaches the palette to the mark tool strip, whose label is set in the designer.
         experimentsControl.AttachClusterPalette(toolStripMark, toolStripLabelMark);

         addRemoveItemsControl.AvailableItems = Model.AvailableSamples;
         addRemoveItemsControl.PickedItems = Model.PickedSamples;
         addRemoveItemsControl.Grid = experimentsControl.QuickSearchGridSamples;
      }

      private void addRemoveItemsControl_AddButtonClicked(object sender, EventArgs e) {
         Dirty = true;
         if (sampleSearchForm == null) {
            sampleSearchForm = new Forms.Expression.SampleSearchForm {
               Fields = experimentsControl.QuickSearchGridSamples.Fields,
               Model = Model
            };

            // Clearing the field on close lets the next Add click create a fresh window instead of
            // reusing a disposed one.
            sampleSearchForm.FormClosed += (a, b) => sampleSearchForm = null;
            // Passing this as owner keeps the search window above this dialog and closes it along
            // with the dialog.
            sampleSearchForm.Show(this);
         }
         // When the window is already open, a second click only brings it forward, so at most one
         // search window exists at a time.
         sampleSearchForm.BringToFront();
      }

      /// <summary> Remove selected experiments. </summary>
      private void addRemoveItemsControl_RemoveButtonClicked(object sender, EventArgs e) {
         // Removal goes through the model; the grid is bound to Model.PickedSamples.
         Model.UnPickSamples(experimentsControl.SelectedItems);
         Dirty = true;
      }

      /// <summary> Close button click. </summary>
      private void buttonClose_Click(object sender, EventArgs e) {
         Close();
      }
   }
}
