/*
 * Builds an OcdnaAlignment subclass instance whose constructor takes each listed property's value
 * from a given alignment.
 */
using Qualara.Blast;
using Qualara.Common;

namespace Garvanor.Forms.Annot
{
	class AdjustableOcdnaAlignment : OcdnaAlignment
	{
		/// <summary>
		/// Properties not assigned here keep the base class defaults; a null original throws on the
		/// first property read.
		/// </summary>
		public AdjustableOcdnaAlignment(OcdnaAlignment original)
		{
			AlignmentLine        = original.AlignmentLine;
			BottomAlign          = original.BottomAlign;
			BottomSpan           = original.BottomSpan;
			Code                 = original.Code;
			ComputedIdentity     = original.ComputedIdentity;
			GenomeDnaId          = original.GenomeDnaId;
			GeneCoords           = original.GeneCoords;
			IdentityPct          = original.IdentityPct;
			IsTranscriptComplement = original.IsTranscriptComplement;
			RawAlignment         = original.RawAlignment;
			RawIdentity          = original.RawIdentity;
			TopAlign             = original.TopAlign;
			TopName              = original.TopName;
			TopSpan              = original.TopSpan;
			TranscriptId         = original.TranscriptId;
		}
	}
}
