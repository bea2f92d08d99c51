using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using Qualara.Common;
using Qualara.Db;
using Qualara.Statistics.Clustering;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Highlight;
using NorveRel.Orth;
using JetBrains.Annotations;

namespace NorveRel.MultiMap {
	/// <summary>
	/// The enum is backed by a byte, so it has room for eight single-bit flags. Combine flags with
	/// | and test them with HasFlag or &amp;.
	/// </summary>
	[Flags]
	public enum FeatureFlags : byte
	{
		None = 0,
		Point = 1 << 0, // A point feature has no span
		OppStrand = 1 << 1, // Some features have separate names for each strand
		Duplicate = 1 << 2, // Stores whether there is more than one feature having this name
	}

	/// <summary>
	/// From/To coordinates are in the units of their own lines, so a connector's two ends can use
	/// different scales.
	/// </summary>
	public interface ILineConnector : IPlotPoint {
		double FromCoordUnits { get; }
		double ToCoordUnits { get; }
		ILineFeature FromFeature { get; }
		ILineFeature ToFeature { get; }
		//get a flipped version of this connector where the from and to are switched
		ILineConnector Flip();
	}

	public interface ILineFeature {
		NumId Id { get; }
		NumId GlobalId { get; }
		string DisplayName { get; }
		double Left { get; }
		double Right { get; }
		FeatureFlags Flags { get; }

		IItemHighlight ToItemHighlight();
	}

}
