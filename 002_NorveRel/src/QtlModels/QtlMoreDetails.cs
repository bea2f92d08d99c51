/*
 * Extends QtlDetails with marker details, trait, qualifiers and locations for one QTL mapping. It
 * is built by copying another details object or by flattening a QtlMappingModel and its QtlModel
 * into flat fields, after which study data can be layered on with InitializeFromStudyDetails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Common;
using Qualara.Db;
using NorveRel.CommonModels;
using NorveRel.Qualifier;
using NorveRel.TO;
using JetBrains.Annotations;

namespace NorveRel.QtlModels
{
	public class QtlMoreDetails : QtlDetails
	{		
		public NumId MappingId { get; set; }
		
		public MarkerDetails LeftMarkerDetails { get; set; }
		
		public MarkerDetails RightMarkerDetails { get; set; }
		
		public MarkerDetails PeakMarkerDetails { get; set; }
		
		public TraitTerm Trait { get; set; }

		public IList<QualifierContent> Qualifiers { get; set; }
		
		public IList<QualifierContent> StudyQualifiers { get; set; }

		public IList<OrganismConfigRow> QualifiersLinks { get; set; }

		public IList<QtlLocation> Locations { get; set; }
		
		public QtlMoreDetails()
		{
		}

		public QtlMoreDetails(QtlDetails qtlDetails)
		{
			ReflectionUtils.MemberwiseCopy<QtlDetails>(this, qtlDetails);
		}

		public QtlMoreDetails(QtlMoreDetails qtlDetails)
		{
			ReflectionUtils.MemberwiseCopy(this, qtlDetails);
		}

		/// <summary>
		/// The mapping's Qtl must be set, since most lines read it.
		/// </summary>
		public QtlMoreDetails(QtlMappingModel qtlMappingModel)
		{
			MappingId = qtlMappingModel.MappingId;
			QtlId = qtlMappingModel.Qtl.QtlId;
			QtlName = qtlMappingModel.Qtl.QtlName;
			QtlDescription = qtlMappingModel.Qtl.Description;
			// Invalid span ends become null rather than a number.
			StartPos = qtlMappingModel.Span.IsStartValid ? qtlMappingModel.Span.Start : null;
			EndPos = qtlMappingModel.Span.IsEndValid ? qtlMappingModel.Span.End : null;
			LeftMarker = qtlMappingModel.Qtl.LeftMarkerName;
			LeftMarkerId = qtlMappingModel.Qtl.LeftMarkerId;
			RightMarker = qtlMappingModel.Qtl.RightMarkerName;
			RightMarkerId = qtlMappingModel.Qtl.RightMarkerId;
			PeakMarker = qtlMappingModel.Qtl.PeakMarkerName;
			PeakMarkerId = qtlMappingModel.Qtl.PeakMarkerId;
			StudyId = qtlMappingModel.Qtl.StudyId;
			// Without an extension span the Ext positions keep their defaults.
			if (qtlMappingModel.ExtensionSpan != null)
			{
				ExtStartPos = qtlMappingModel.ExtensionSpan.IsStartValid ? qtlMappingModel.ExtensionSpan.Start : null;
				ExtEndPos = qtlMappingModel.ExtensionSpan.IsEndValid ? qtlMappingModel.ExtensionSpan.End : null;
			}
			double? lod = qtlMappingModel.GetLod();
			// The LOD from GetLod is narrowed to float, so digits beyond float precision are lost.
			Lod = lod != null ? (float?)lod.Value : null;
			LodCode = qtlMappingModel.LodCode;
			PeakPos = qtlMappingModel.Qtl.PeakPos;
			PrecisePeakPos = qtlMappingModel.PrecisePeakPos;
			TraitId = qtlMappingModel.Qtl.TraitId;
			Trait = qtlMappingModel.Qtl.Trait;
			AccessionNo = qtlMappingModel.Qtl.AccessionNo;
			OpenEnd = qtlMappingModel.Qtl.OpenEnded;
			// ToList gives this object its own lists; the elements stay shared with the QTL.
			Qualifiers = qtlMappingModel.Qtl.Qualifiers?.ToList();
			Locations = qtlMappingModel.Qtl.Locations?.ToList();
			// Runs last so it sees the positions and OpenEnd set above.
			RearrangePositionsDependingOnOpenEndType();
		}

		public void InitializeFromStudyDetails([CanBeNull] StudyDetails studyDetails)
		{
			// A null study leaves every field unchanged.
			if (studyDetails == null)
			{
				return;
			}
			// Overwrites the StudyId taken from the mapping's QTL.
			StudyId = studyDetails.StudyId;
			StudyName = studyDetails.StudyName;
			StudyDescription = studyDetails.Description;
			Treatment = studyDetails.TreatmentName;
			Genotype = studyDetails.Genotype;
			StudyQualifiers = studyDetails.Qualifiers?.ToList();
			Source = studyDetails.Source;
		}
	}
}
