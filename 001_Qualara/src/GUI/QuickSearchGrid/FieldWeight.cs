/*
 * Describes a column's size share: a positive weight, a non-negative minimum character count and
 * an optional positive pixel width. Each setter swaps an invalid value for its default (null for
 * the pixel width) and raises PropertyChanged only when the stored value actually changes.
 * Equality and hashing look at the weight and the minimum characters.
 */
using System;
using System.ComponentModel;

namespace Qualara.GUI.QuickSearchGrid {
	/// <summary>
	/// Weight specification for a field/column, that consists of display properties and a numeric weight factor, used to determine the size share.
	/// </summary>
	public class FieldWeight : IEquatable<FieldWeight>, INotifyPropertyChanged {

		public static readonly int DEFAULT_MIN_DISPLAY_CHARS = 1;
		public static readonly int DEFAULT_WEIGHT = 1;

		private int minimumDisplayCharacters;

		private int weight;

		private int? absoluteWidthInPixels;

		public FieldWeight() : this(DEFAULT_WEIGHT) { }

		public FieldWeight(int weight) {
			this.weight = weight;
			// This goes through the setter, so a negative count becomes 1; no handler can be
			// attached yet to see the event.
			this.MinimumDisplayCharacters = DEFAULT_MIN_DISPLAY_CHARS;
			this.AbsoluteWidthInPixels = null;
		}

		public int MinimumDisplayCharacters {
			get {
				return this.minimumDisplayCharacters;
			}
			set {
				// For example, -3 is stored as 1, while 0 passes validation and is kept.
				var newMinDisplayChars = ValidateMinDisplayChars(value) ? value : DEFAULT_MIN_DISPLAY_CHARS;
				if (this.minimumDisplayCharacters != newMinDisplayChars) {
					this.minimumDisplayCharacters = newMinDisplayChars;
					OnPropertyChanged(nameof(MinimumDisplayCharacters));
				}
			}
		}

		public int Weight {
			get {
				return this.weight;
			}
			set {
				// For example, 0 or -2 are stored as 1, since only values above zero pass.
				var newWeight = ValidateWeight(value) ? value : DEFAULT_WEIGHT;
				if (this.weight != newWeight) {
					this.weight = newWeight;
					OnPropertyChanged(nameof(Weight));
				}
			}
		}

		public int? AbsoluteWidthInPixels {
			get {
				return this.absoluteWidthInPixels;
			}
			set {
				// Zero or a negative width becomes null, so no fixed pixel width is kept.
				var newAbsWidthInPixels = ValidateAbsoluteWidth(value) ? value : null;
				if (this.absoluteWidthInPixels != newAbsWidthInPixels) {
					this.absoluteWidthInPixels = newAbsWidthInPixels;
					OnPropertyChanged("AbsoluteWidth");
				}
			}
		}

		public override bool Equals(object obj) {
			if (!(obj is FieldWeight w)) {
				return false;
			}
			return this.Equals(w);
		}

		public override int GetHashCode() {
			return this.MinimumDisplayCharacters.GetHashCode() * 643 ^ Weight.GetHashCode();
		}

		/// <summary>
		/// AbsoluteWidthInPixels takes no part, so two weights that differ only in pixel width
		/// compare equal.
		/// </summary>
		public bool Equals(FieldWeight other) {
			return !(other is null) && this.MinimumDisplayCharacters == other.MinimumDisplayCharacters && this.Weight == other.Weight;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string property) {
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
		}

		private static bool ValidateWeight(int weight) {
			return weight > 0;
		}

		private static bool ValidateMinDisplayChars(int minimumDisplayCharacters) {
			return minimumDisplayCharacters >= 0;
		}

		private static bool ValidateAbsoluteWidth(int? absoluteWidthInPixels) {
			return !absoluteWidthInPixels.HasValue || absoluteWidthInPixels.Value > 0;
		}
	}
}
