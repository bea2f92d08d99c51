/*
 * Contract for a matrix-style synteny view controller built on the shared multi-map controller
 * base: maps sit on X and Y axes, rows and columns can be moved or inverted, and connector sets
 * are keyed by ConnectorSetKey.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

namespace NorveRel.MultiMap {

	public interface ISyntenyController : IMultiMapControllerBase {
		/// <summary>
		/// Hands back the X and Y axis map lists together through out parameters.
		/// </summary>
		void GetAxisMaps(out IList<IVarietyLine> outXMaps, out IList<IVarietyLine> outYMaps);
		IDictionary<ConnectorSetKey, ConnectorSet> GetAllConnectors();
		ConnectorCounts GetConnectorCounts();
		void GetMissingFeatureShadows(out IList<IList<double>> xShadows, out IList<IList<double>> yShadows);
		MatrixDisplayMode DisplayMode { get; }
		/// <summary>
		/// Annotated CanBeNull, so callers must check the result before using it.
		/// </summary>
		[CanBeNull] IMultiMapController GetHostController();

		void MoveRow(int oldIndex, int newIndex);
		void MoveColumn(int oldIndex, int newIndex);
		bool AutoSetAxisPrefixes { get; set; }
		void SetAxisPrefixes(string newXPrefix, string newYPrefix);
		void GetAxisPrefixes(out string xPrefix, out string yPrefix);

		AxisTitles GetAxisTitles();

		bool IsEmpty { get; }
		bool SetRowInverted(int rowIndex, bool inverted);
		bool SetColumnInverted(int colIndex, bool inverted);

	}

	public enum MatrixDisplayMode {
		Full,
		Diagonal,
		SingleColumn,
	}

}
