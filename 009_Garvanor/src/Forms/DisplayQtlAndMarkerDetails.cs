using NorveRel.CommonModels;
using NorveRel.QtlModels;
using Qualara.Db;
using Garvanor.Controls;

namespace Garvanor.Forms
{
	/// <summary>
	/// Data and display options related to showing QTL details as a popup.
	/// </summary>
	public class DisplayQtlAndMarkerDetails : QtlMoreDetails
	{
		#region Properties

		public IMapItem MapItem { get; set; }
		public IMapStage MapStage { get; set; }

		/// <summary> If <c>MapItem == null</c>, then this is the QTL's map's id.
		/// Else, it's the <seealso cref="MapItem"/>'s map's id </summary>
		public NumId MapId => (MapItem == null) ? base.MapId : MapItem.MapId;

		/// <summary> If <paramref name="MapItem"/> is <c>null</c>, then this is
		/// the QTL's map name. Else, it's the <paramref name="MapItem"/>'s map name </summary>
		public string MapName => (MapItem == null) ? base.MapName : MapItem.MapName;

		/// <summary>
		/// The QTL's own value wins and the map item's fills in only when it is null, the reverse
		/// of how MapId is chosen.
		/// </summary>
		public string MapSetName => base.MapSetName ?? MapItem?.MapSetName;

		public string DistanceUnit => base.DistanceUnit ?? MapItem?.DistanceUnit;

		/// <summary>
		/// The organism is read through the map item's map set, so a map item with no map set gives
		/// null here.
		/// </summary>
		public string MapOrganism => base.MapOrganism ?? MapItem?.MapSet?.OrganismName;

		#endregion Properties

		public DisplayQtlAndMarkerDetails(QtlDetails qtlDetails) : base(qtlDetails) { }
	}
}
