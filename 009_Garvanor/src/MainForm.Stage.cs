using System;
using Qualara;
using System.Windows.Forms;
using Qualara.Db;
using NorveRel.Tree;
using Garvanor.Controls;
using Garvanor.Controls.MultiMap;
using Garvanor.Controls.Expression;
using Garvanor.Controls.NGS;
using Garvanor.Files;
using Garvanor.IoC;
using NorveRel.MultiMap;

namespace Garvanor
{
	/// <summary>
	/// The main window's map browser, map stage, multi-map stage, QTL graph, SNP and expression
	/// views, made with the window, and the static ways in to them.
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

		/// <summary>
		/// Makes the window's parts and joins them, so that they exist once the window is made
		/// (Program.Main hands the stage and the browser on at once).
		/// </summary>
		private void CreateParts()
		{
			mapStage = new MapStage { Dock = DockStyle.Fill, Name = "mapStage" };
			tabPageMapAlign.Controls.Add(mapStage);
			MultiMapStage = new MultiMapStage { Dock = DockStyle.Fill, Name = "multiMapStage", MapStage = mapStage };
			tabPageMultiMap.Controls.Add(MultiMapStage);
			Hades.Get<IMultiMapController>().AddView(MultiMapStage);
			var multiMapHeader = new HeaderControl { Dock = DockStyle.Top, Height = 65, Name = "multiMapHeader", Stage = MultiMapStage };
			tabPageMultiMap.Controls.Add(multiMapHeader);
			MultiMapStage.Header = multiMapHeader;
			Hades.Get<IMultiMapController>().AddView(multiMapHeader);
			MultiMapStage.ConfigureClickHanlders(mapStage);
			mapBrowserControl = new GarvanorMapBrowserControl { Dock = DockStyle.Fill, Name = "mapBrowserControl", MapStage = mapStage };
			splitContainerMain.Panel1.Controls.Add(mapBrowserControl);
			mapBrowserControl.Initialize();
			mapStage.MapListModel = mapBrowserControl.MapListModel;
			MapSetTreeModel.ExternalItemSelected += (s, e) => Hades.Get<ExternalFileManager>().Open(e.StringData, true);
			qtlGraphControl = new QtlGraphControl { Dock = DockStyle.Fill, Name = "qtlGraphControl", MapStage = mapStage };
			Garvanor.IoC.Hades.AutoWire(qtlGraphControl);
			tabPageQtl.Controls.Add(qtlGraphControl);
			tabPageSnp.Controls.Add(new VariantCompareControl { Dock = DockStyle.Fill, Name = "variantCompareControl" });
			ExpressionControl.MainInstance = new ExpressionControl { Dock = DockStyle.Fill, Name = "expressionControl", MapStage = mapStage, MapBrowserControl = mapBrowserControl };
			tabPageExpression.Controls.Add(ExpressionControl.MainInstance);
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
