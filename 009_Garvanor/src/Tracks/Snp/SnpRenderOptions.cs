/*
 * Holds the display settings for a SNP track and compares them at three levels: color-relevant
 * settings, distance-metric settings, and full value equality with a matching hash code so
 * instances can serve as keys.
 */
using System;
using Qualara.Db;
using static NorveRel.CommonModels.Snps;
using Qualara.GUI.QuickSearchGrid;

namespace Garvanor.Tracks.Snp {

	public class SnpRenderOptions {

		public ColorMode ColorMode { get; set; }
		public bool UseGradient { get; set; }
		public bool VariantsOnly { get; set; }
		public bool HideReference { get; set; }
		public bool SlidingWindow { get; set; }
		public NumId? Parent1Id { get; set; }
		public NumId? Parent2Id { get; set; }
		public bool ShowCoverage { get; set; }
		public bool ShowAssociation { get; set; }
		public IPropertyInfo AssociationQualifier { get; set; }

		/// <summary>
		/// Compares only the settings that affect coloring; coverage, association and qualifier are
		/// ignored. Parent ids matter only in TwoParents mode (both ids) and SelGenotype mode
		/// (first id only); in any other mode they are not checked.
		/// </summary>
		public bool SnpColorOptionsEqual(SnpRenderOptions other) {

			if (!ColorMode.Equals(other.ColorMode))
				return false;
			if (!SlidingWindow.Equals(other.SlidingWindow))
				return false;

			if (SlidingWindow && !UseGradient.Equals(other.UseGradient))
				return false;

			if (!VariantsOnly.Equals(other.VariantsOnly))
				return false;
			if (!UseGradient.Equals(other.UseGradient))
				return false;
			if (!HideReference.Equals(other.HideReference))
				return false;

			switch (ColorMode) {
				case ColorMode.TwoParents:
					if (!Equals(Parent1Id, other.Parent1Id) || !Equals(Parent2Id, other.Parent2Id))
						return false;
					break;
				case ColorMode.SelGenotype:
					if (!Equals(Parent1Id, other.Parent1Id))
						return false;
					break;
			}

			return true;
		}

		/// <summary>
		/// Depends only on the color mode and parent ids; gradient, filters and display flags are
		/// ignored. A mode not listed in the switch returns true whatever the other options hold.
		/// </summary>
		public bool DistanceMetricEquals(SnpRenderOptions other) {
			
			switch (ColorMode) {
				case ColorMode.RefGenome:
					return other.ColorMode == ColorMode.RefGenome;
				case ColorMode.SelGenotype:
					if (other.ColorMode != ColorMode.SelGenotype)
						return false;
					// Lifted nullable comparison: two null ids count as equal, a null and a value
					// do not.
					if (other.Parent1Id != Parent1Id)
						return false;
					break;
				case ColorMode.TwoParents:
					if (other.ColorMode != ColorMode.TwoParents)
						return false;
					if (other.Parent1Id != Parent1Id)
						return false;
					if (other.Parent2Id != Parent2Id)
						return false;
					break;
			}
			return true;
		}


		/// <summary>
		/// Checks all ten properties; the static Equals call tolerates a null qualifier on either
		/// side.
		/// </summary>
		protected bool Equals(SnpRenderOptions other) {
			return ColorMode == other.ColorMode && UseGradient.Equals(other.UseGradient) && VariantsOnly.Equals(other.VariantsOnly) && HideReference.Equals(other.HideReference) && SlidingWindow.Equals(other.SlidingWindow) && Parent1Id.Equals(other.Parent1Id) && Parent2Id.Equals(other.Parent2Id) && ShowCoverage.Equals(other.ShowCoverage) && ShowAssociation.Equals(other.ShowAssociation) && Equals(AssociationQualifier, other.AssociationQualifier);
		}

		public override bool Equals(object obj) {
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			// Requires an exact runtime type match, so a subclass instance never equals a base
			// instance.
			if (obj.GetType() != this.GetType()) return false;
			return Equals((SnpRenderOptions) obj);
		}

		/// <summary>
		/// Mixes the same ten properties that Equals checks, so equal options give equal hashes;
		/// unchecked lets the multiply by 397 wrap instead of throwing, and a null qualifier adds
		/// 0.
		/// </summary>
		public override int GetHashCode() {
			unchecked {
				var hashCode = (int) ColorMode;
				hashCode = (hashCode * 397) ^ UseGradient.GetHashCode();
				hashCode = (hashCode * 397) ^ VariantsOnly.GetHashCode();
				hashCode = (hashCode * 397) ^ HideReference.GetHashCode();
				hashCode = (hashCode * 397) ^ SlidingWindow.GetHashCode();
				hashCode = (hashCode * 397) ^ Parent1Id.GetHashCode();
				hashCode = (hashCode * 397) ^ Parent2Id.GetHashCode();
				hashCode = (hashCode * 397) ^ ShowCoverage.GetHashCode();
				hashCode = (hashCode * 397) ^ ShowAssociation.GetHashCode();
				hashCode = (hashCode * 397) ^ (AssociationQualifier != null ? AssociationQualifier.GetHashCode() : 0);
				return hashCode;
			}
		}
	}

}
