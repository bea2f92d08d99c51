using System;

namespace Garvanor.Controls.SyntenyMatrix
{
	/// <summary>
	/// The pair of tracks a synteny matrix plots: X across, Y down. Usable only when both axes
	/// hold a track.
	/// </summary>
	public struct SyntenyMatrixTrackSelection : IEquatable<SyntenyMatrixTrackSelection>
	{
		public static readonly SyntenyMatrixTrackSelection EMPTY = new SyntenyMatrixTrackSelection(SyntenyTrackSelection.EMPTY, SyntenyTrackSelection.EMPTY);

		public readonly SyntenyTrackSelection X;
		public readonly SyntenyTrackSelection Y;

		public SyntenyMatrixTrackSelection(SyntenyTrackSelection x, SyntenyTrackSelection y)
		{
			X = x;
			Y = y;
		}

		/// <summary>Empty when either axis has no track.</summary>
		public bool IsEmpty => X.IsEmpty || Y.IsEmpty;

		public bool IsValid => !IsEmpty;

		public bool Equals(SyntenyMatrixTrackSelection other) => X.Equals(other.X) && Y.Equals(other.Y);

		public override bool Equals(object obj) => obj is SyntenyMatrixTrackSelection other && Equals(other);

		public override int GetHashCode() => X.GetHashCode() * 397 ^ Y.GetHashCode();

		public override string ToString() => $"{X} x {Y}";
	}
}
