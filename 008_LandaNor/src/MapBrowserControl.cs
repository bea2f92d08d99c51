/*
 * A user control stacks a map-set tree above a map grid and keeps the two selections in step.
 * Choosing a map set in the tree fills the grid with that set, and choosing any other node clears
 * the grid. When the grid's list model reports a new selected map, that map's set is selected in
 * the tree. If the map has a valid map ID but no known set ID, the set is looked up through a
 * single-task executor, and its completion selects the tree node on the UI thread.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.ViewInfo;
using Qualara;
using Qualara.Db;
using NorveRel.Tree;
using Qualara.Threading;
using NorveRel.CommonModels;
using Qualara.Collections;
using Qualara.DataStore;
using NorveRel.Session;
using Qualara.Collections.Generic;

namespace LandaNor
{
   public class MapBrowserControl : UserControl
   {
      /// <summary>
      /// Resolves a map's set ID from the grid's list model. The execute step yields INVALID_ID
      /// when no model is attached, and the completion step then stops without touching the map or
      /// the tree.
      /// </summary>
      private readonly SingleTaskExecutor<IMapItem, NumId> loadMapSet;

      private IContainer components;
      private SplitContainer splitContainer1;
      private MapSetTreeWithQualityControl mapSetTreeControl;
      private MapGridViewControl mapGridViewControl;

      public MapBrowserControl()
      {
         loadMapSet = new SingleTaskExecutor<IMapItem, NumId>(loadMapSet_execute, loadMapSet_complete, parentControl: this);

         InitializeComponent();
      }

      private NumId loadMapSet_execute(IMapItem map)
      {
         // The model is read when the task runs, not when it was queued, so a model swapped in
         // meanwhile is the one queried.
         IMapListModel model = mapGridViewControl.Model;
         if (model == null)
            return NumId.INVALID_ID;

         return model.GetMapSetForMap(map.MapId);
      }

      private void loadMapSet_complete(IMapItem map, NumId mapSetId)
      {
         if (!mapSetId.IsValid)
            return;

         // if read by map ID, we won't know the map set id unless we read it explicitly

         if (map.MapSet == null)
            map.MapSet = new MapSetItem();

         // The looked-up ID is stored on the map item itself, creating an empty MapSetItem first
         // if the map had none.
         map.MapSet.MapSetId = mapSetId;

         // Marshalled through UIThread because it changes the tree control's selection.
         this.UIThread(() => SelectMapGridViewItem(map));
      }
      
      [Browsable(false)]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public ISessionLogger Logger
      {
         get { return mapSetTreeControl.Logger; }
         set { mapSetTreeControl.Logger = value; }
      }

      /// <summary>
      /// Model that drives the TreeList of map sets
      /// </summary>
      [Browsable(false)]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public IMapSetTreeModel MapSetTreeModel
      {
         get { return mapSetTreeControl.Model; }
         set { mapSetTreeControl.Model = value; }
      }

      /// <summary>
      /// Model that drives the GridView and MapImageControl
      /// </summary>
      [Browsable(false)]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public IMapListModel MapListModel
      {
         get { return mapGridViewControl.Model; }
         set
         {
            // Assigning the same model again returns early. Otherwise the handler moves from the
            // old model to the new one, so only the current model can drive tree selection.
            if (mapGridViewControl.Model == value)
               return;

            if (mapGridViewControl.Model != null)
               mapGridViewControl.Model.SelectedMapChanged -= mapListModel_selectedMapChanged;

            mapGridViewControl.Model = value;

            if (mapGridViewControl.Model != null)
               mapGridViewControl.Model.SelectedMapChanged += mapListModel_selectedMapChanged;
         }
      }

      /// <summary>
      /// Maximum number of maps to show in grid view (read-only).
      /// </summary>
      [Browsable(false)]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public int MaxMapsInList
      {
         // Falls back to 100 while the grid control has not been created.
         get { return mapGridViewControl != null ? mapGridViewControl.MaxMapsInList : 100; }
      }

      [Description("Passthrough to MapSetTreeControl.ShowExternalDataNode")]
      public bool ShowExternalDataNode
      {
         get { return mapSetTreeControl.ShowExternalDataNode; }
         set { mapSetTreeControl.ShowExternalDataNode = value; }
      }

      [Description("Passthrough to MapSetTreeControl.TooltipTextConverter")]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      [Browsable(false)]
      public Func<string, string> TooltipTextConverter
      { 
         get { return mapSetTreeControl.TooltipTextConverter; } 
         set { mapSetTreeControl.TooltipTextConverter = value; } 
      }

      public void Initialize()
      {
         mapSetTreeControl.PopulateTree(false);
      }

      public void SetMapSetQualityProperties(ImageCollection qualityStateImages, string qualifierName)
      {
         mapSetTreeControl.SetMapSetQualityProperties(qualityStateImages, qualifierName);
      }

      #region Events and Eventhandlers

      private void mapSetTreeControl_MapSetSelected(object sender, MapSetTreeItemSelectedEventArgs args)
      {
         // Any node that is not a map set empties the grid rather than leaving the previous set's
         // maps shown.
         if (args.IsMapSet)
            mapGridViewControl.SelectMapSet(args.MapSetId);
         else
            mapGridViewControl.Clear(null);
      }

      /// <summary>
      /// Select the map set of the given map in the tree
      /// </summary>
      /// <param name="map">map whose map set is selected</param>
      private void SelectMapGridViewItem(IMapItem map)
      {
         // A map without a valid set ID leaves the tree selection as it was.
         if (!map.MapSetId.IsValid) return;
         mapSetTreeControl.SelectMapSet(map.MapSetId);
      }

      private void mapListModel_selectedMapChanged(object sender, SelectedMapChangedEventArgs e)
      {
         IMapItem map = e.NewMap;

         // With no new map, or with no model to query, there is nothing to sync.
         if (map == null || MapListModel == null)
            return;

         NumId mapSetId = map.MapSetId;
         
         if (!mapSetId.IsValid) // apparently MapSet is not stored in cell, so get it separately
         {
            // when reading maps without a MapSet, the MapSetId will not be known

            if (map.MapId.IsValid)
            {
               // Returns at once. The tree is updated later by loadMapSet_complete, and only if a
               // valid set ID comes back.
               loadMapSet.Execute(map, false, null);
               return;
            }
            else
            {
               if (map.MapSet == null)
                  map.MapSet = new MapSetItem();
               
               // A map with neither a valid map ID nor a set ID is marked with INVALID_ID, so the
               // call below returns without changing the tree.
               map.MapSet.MapSetId = NumId.INVALID_ID;
               SelectMapGridViewItem(map);
            }
         }
         else
            SelectMapGridViewItem(map);
      }

      // map grid view items

      private void mapGridViewControl_MapSpacePressed(object sender, MapSpacePressedEventArgs e)
      {
         // Space flips the current pin state.
         if (MapListModel != null) 
            MapListModel.SetMapPinned(e.Map.MapId, !e.Map.IsPinned);
      }

      #endregion

      protected override void Dispose(bool disposing)
      {
         if (disposing && components != null)
            components.Dispose();

         base.Dispose(disposing);
      }

      /// <summary>
      /// Lays out the controls as a horizontal split, with the tree above a 224-pixel splitter and
      /// the grid below it. It wires the tree's MapSetSelected and the grid's MapSpacePressed
      /// events. SelectedMapChanged is wired instead in the MapListModel setter, because the model
      /// can be replaced.
      /// </summary>
      private void InitializeComponent()
      {
         splitContainer1 = new SplitContainer();
         mapSetTreeControl = new MapSetTreeWithQualityControl();
         mapGridViewControl = new MapGridViewControl();
         splitContainer1.Panel1.SuspendLayout();
         splitContainer1.Panel2.SuspendLayout();
         splitContainer1.SuspendLayout();
         SuspendLayout();

         splitContainer1.BorderStyle = BorderStyle.Fixed3D;
         splitContainer1.Dock = DockStyle.Fill;
         splitContainer1.Location = new Point(0, 0);
         splitContainer1.Name = "splitContainer1";
         splitContainer1.Orientation = Orientation.Horizontal;
         splitContainer1.Panel1.Controls.Add(mapSetTreeControl);
         splitContainer1.Panel2.Controls.Add(mapGridViewControl);
         splitContainer1.Size = new Size(366, 574);
         splitContainer1.SplitterDistance = 224;
         splitContainer1.TabIndex = 0;

         mapSetTreeControl.Dock = DockStyle.Fill;
         mapSetTreeControl.EnableSelectionNodeClickedEvents = true;
         mapSetTreeControl.Location = new Point(0, 0);
         mapSetTreeControl.Margin = new Padding(0);
         mapSetTreeControl.Name = "mapSetTreeControl";
         mapSetTreeControl.ShowExternalDataNode = true;
         mapSetTreeControl.Size = new Size(362, 220);
         mapSetTreeControl.TabIndex = 0;
         mapSetTreeControl.MapSetSelected += mapSetTreeControl_MapSetSelected;

         mapGridViewControl.Dock = DockStyle.Fill;
         mapGridViewControl.Location = new Point(0, 0);
         mapGridViewControl.Margin = new Padding(0);
         mapGridViewControl.Name = "mapGridViewControl";
         mapGridViewControl.Size = new Size(362, 342);
         mapGridViewControl.TabIndex = 0;
         mapGridViewControl.MapSpacePressed += mapGridViewControl_MapSpacePressed;

         AutoScaleDimensions = new SizeF(6F, 13F);
         AutoScaleMode = AutoScaleMode.Font;
         Controls.Add(splitContainer1);
         Name = "MapBrowserControl";
         Size = new Size(366, 574);

         splitContainer1.Panel1.ResumeLayout(false);
         splitContainer1.Panel2.ResumeLayout(false);
         splitContainer1.ResumeLayout(false);
         ResumeLayout(false);
      }
   }

}
