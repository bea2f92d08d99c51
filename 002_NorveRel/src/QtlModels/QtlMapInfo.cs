/*
 * Pairs an organism with a map type string.
 */
namespace NorveRel.QtlModels
{
	public class QtlMapInfo
	{
		public OrganismItem Organism { get; set; }
		public string MapType { get; set; }

		public QtlMapInfo()
		{
		}

		public QtlMapInfo(string mapType, OrganismItem organism)
		{
			Organism = organism;
			MapType = mapType;
		}
	}
}
