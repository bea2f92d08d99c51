using System;

using Qualara.Common;
using Qualara.Threading;

namespace NorveRel.Plate {
	/// <summary>
	/// Defines a track data object that is buffered for better display - 
	/// provides the functions to build an index, compress and decompress.
	/// </summary>
	public interface ITrackData : ICloneable {
		/// <summary>
		/// Nullable, so a count may be absent.
		/// </summary>
		int? ElementCount { get; }
		Interval NucRange { get; }
		bool HasHighRes { get; }
		/// <summary>
		/// BuildIndex, Compress and Decompress prepare the buffered data for display.
		/// </summary>
		void BuildIndex();
		void Compress();
		void Decompress();
	}
}
