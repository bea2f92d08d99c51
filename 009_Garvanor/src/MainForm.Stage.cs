using System;
using Qualara;
using System.Windows.Forms;
using Qualara.Db;
using NorveRel.Tree;
using Garvanor.Controls;
using Garvanor.Controls.MultiMap;

namespace Garvanor
{
	/// <summary>
	/// The main window's map browser, map stage, multi-map stage and QTL graph, made when the window
	/// loads, and the static ways in to them.
	/// </summary>
	public partial class MainForm : IHasStatusText
	{
		void IHasStatusText.SetStatusText(string text) => SetStatusText(text);

		internal GarvanorMapBrowserControl mapBrowserControl;
		internal MapStage mapStage;
		internal QtlGraphControl qtlGraphControl;

		/// <summary>The map stage of the open main window, or null.</summary>
		public static MapStage MapStage => MainFormInstance?.mapStage;

		public MultiMapStage MultiMapStage { get; private set; }

		public IMapSetTreeModel MapSetTreeModel => mapBrowserControl?.MapSetTreeModel;

		public IMapListModel MapListModel => mapBrowserControl?.MapListModel;

		protected override void OnLoad(EventArgs e)
		{
			if (mapStage == null)
			{
				mapStage = new MapStage { Dock = DockStyle.Fill, Name = "mapStage" };
				tabPageMapAlign.Controls.Add(mapStage);
				MultiMapStage = new MultiMapStage { Dock = DockStyle.Fill, Name = "multiMapStage" };
				tabPageMultiMap.Controls.Add(MultiMapStage);
				mapBrowserControl = new GarvanorMapBrowserControl { Dock = DockStyle.Fill, Name = "mapBrowserControl", MapStage = mapStage };
				splitContainerMain.Panel1.Controls.Add(mapBrowserControl);
				mapBrowserControl.Initialize();
				qtlGraphControl = new QtlGraphControl { Dock = DockStyle.Fill, Name = "qtlGraphControl", MapStage = mapStage };
				Garvanor.IoC.Hades.AutoWire(qtlGraphControl);
				tabPageQtl.Controls.Add(qtlGraphControl);
			}
			base.OnLoad(e);
		}

		/// <summary>
		/// Shows the map set in the map browser's tree, and its maps in the list.
		/// </summary>
		public static void NavigateToMapSet(NumId mapSetId)
		{
			MainForm form = MainFormInstance;
			if (form?.MapSetTreeModel == null)
				return;
			form.UIThread(() =>
			{
				ActivateMapAlignTab();
				form.MapSetTreeModel.SelectedMapSetId = mapSetId;
			});
		}
	}
}
