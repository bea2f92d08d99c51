/*
 * Opens the detail view for a gene of an annotation track. Genes of externally loaded tracks go to
 * the marker details form, filled from the gene's coordinates and name, while others go to the
 * annotation details form, keyed by gene number and map, along with a method and an optional map
 * set id.
 */
using System;
using EvvoLia.Annotation;
using Qualara.Db;
using Qualara.GUI;
using NorveRel.CommonModels;
using Garvanor.Forms;
using Garvanor.Forms.Annot;
using Garvanor.Tracks.Annot;

namespace Garvanor.Elements
{
	public static class Utils
	{
		public static void LaunchDetailForm(AnnotTrackModel annotTrackModel, GeneCoords gene, System.Windows.Forms.Control parentControl, SingletonFormController<AnnotDetailsForm>.FormInitHandler handler = null
			, bool isColorEditable = false)
		{
			if (annotTrackModel.IsExternallyLoaded)
			{
				// Both marker and mapping ids take the gene number and the score is fixed at 0;
				// the colour is editable when asked for or when the gene already has one.
				MarkerDetailsForm.ShowForm(new MarkerDetails
					{
						MarkerId = gene.GeneNo,
						MappingId = gene.GeneNo,
						StartPos = gene.Span.Start,
						EndPos = gene.Span.End,
						Score = 0,
						PrimaryName = gene.Span.Name,
						Source = annotTrackModel.Method,
						MapId = annotTrackModel.MapModel.MapId,
						ColorIsEditable = isColorEditable || gene.Color != System.Drawing.Color.Empty,
						Color = gene.Color
					},
					annotTrackModel.MapModel.MapItem,
					MainForm.MapStage,
					parentControl);
			}
			else
			{
				// Get the method from the gene or the method of the track
				var method = gene.Method;
				// An empty or null gene method falls back to the track's method.
				if (string.IsNullOrEmpty(method))
				{
					method = annotTrackModel.Method;
				}

				// Without a map item, a null map set id is passed on.
				var mapSetId = annotTrackModel.MapModel.MapItem != null
					? (NumId?)annotTrackModel.MapModel.MapItem.MapSetId
					: null;

				// The init handler and the track model are passed through, with null in the slot
				// between them.
				AnnotDetailsForm.ShowForm(gene.GeneNo, annotTrackModel.MapModel.MapId, mapSetId,
					method, MainForm.MapStage, parentControl, handler
					, null
					, annotTrackModel);
			}
		}


	}
}
