/*
 * Holds one QTL's identity, trait, markers, LOD, open-end setting, qualifiers and locations;
 * trait-derived values fall back to empty or invalid defaults when Trait is null.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Qualara.Db;
using NorveRel.Qualifier;
using NorveRel.TO;

namespace NorveRel.QtlModels 
{
	public class QtlModel
	{
		public NumId QtlId { get; set; }        
		public string QtlName { get; set; }
		public string AccessionNo { get; set; }
		public TraitTerm Trait { get; set; }
		public string TraitName => Trait != null ? Trait.Name : string.Empty;
		public Color Color => Trait?.Color ?? Color.Empty;
		[Browsable(false)]
		public bool IsVisible { get; set; }
		public string Description { get; set; }
		public NumId StudyId { get; set; }
		public NumId TraitId => Trait?.TraitId ?? NumId.INVALID_ID;
		public NumId? LeftMarkerId { get; set; }
		public NumId? RightMarkerId { get; set; }
		public NumId? PeakMarkerId { get; set; }
		public string LeftMarkerName { get; set; }
		public string RightMarkerName { get; set; }
		public string PeakMarkerName { get; set; }
		/// <summary>
		/// QtlMappingModel uses this as a fraction of the span length to place the peak.
		/// </summary>
		public double? PeakPos { get; set; }
		public double? AvgLod { get; set; }
		public OpenEndType OpenEnded { get; set; }

		/// <summary>
		/// Chooses which positions GetPositionsDependingOnOpenEndType hides; OpenBoth keeps only a
		/// single point.
		/// </summary>
		public enum OpenEndType
		{
			None = 0,
			OpenStart = 1,
			OpenEnd = 2,
			OpenBoth = 3
		}

		public IList<QualifierContent> Qualifiers { get; set; }
		
		public IList<QtlLocation> Locations { get; set; }

		public QtlModel()
		{
			// New QTLs start visible.
			IsVisible = true;
		}
	}
}
