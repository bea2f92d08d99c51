/*
 * Holds a chromosome's name and length, plus an optional short display name that ToString uses
 * when it is set.
 */
using System.Collections.Generic;
using System.Linq;
using Qualara.Common;

namespace NorveRel.Search {
	public class ChromosomeInfo {
		public string Name { get; set; }
		public int Length { get; set; }
		public string ShortName { get; set; }
		public ChromosomeInfo() {
		}
		public ChromosomeInfo(string name, int length) {
			Name = name;
			Length = length;
		}
		public override string ToString() {
			// Falls back to Name when ShortName is null or empty.
			return $"{(string.IsNullOrEmpty(ShortName) ? Name : ShortName)}";
		}
		/// <summary>
		/// Shortens all names together through QualaraUtil and leaves the list unchanged if that
		/// call returns false. Otherwise each entry takes the name at its own index.
		/// </summary>
		public static void SetShortName(List<ChromosomeInfo> list) {
			var names = list.Select(l => l.Name).ToList();
			if (!QualaraUtil.SetShortName(names)) {
				return;
			}
			for (var i = 0; i < list.Count; i++) {
				list[i].ShortName = names[i];
			}
		}
	}
}
