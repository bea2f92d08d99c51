using System;
using System.Collections.Generic;
using System.Drawing;
using DevExpress.Utils;
using System.Windows.Forms;
using EvvoLia;
using EvvoLia.Annotation;
using Qualara.Blast;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using Qualara.GUI.HugeTextBox;
using NorveRel;
using NorveRel.Annot;
using NorveRel.Blast;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Export;
using NorveRel.MultiMap;
using NorveRel.Qualifier;
using NorveRel.Tracks;
using DevExpress.XtraEditors;
using JetBrains.Annotations;
using log4net;
using Garvanor.Controls;
using Garvanor.Export;
using Garvanor.Tracks;

namespace Garvanor.Forms.Annot
{
	public partial class AnnotDetailsForm : XtraForm
	{
		#region Constants

		// This constant indicates how many lines should be used to display each silence of the UTR sequence.
		// That is, the sequence "AAA CCC TTT GGG" (12 nucleotides) with SEQUENCE_LINE_LENGTH_MULTIPLIER=3 will be displayed as
		//		AAA
		// 		CCC
		//		TTT
		//		GGG
		private static readonly int SEQUENCE_LINE_LENGTH_MULTIPLIER = 3;

		/// <summary>
		/// Shared empty array used where no poly-N runs apply; an array is fixed-size, so callers
		/// must not try to add to it.
		/// </summary>
		private static readonly IList<Interval> EMPTY_POLY_N = new Interval[0];

		private static readonly string CDS_LENGTH_WARNING_TITLE = "Warning: CDS length is not divisible by 3";

		/// <summary>
		/// Format takes one argument, the CDS length, substituted at {0}.
		/// </summary>
		private static readonly string CDS_LENGTH_WARNING_MESSAGE_FORMAT = "This gene model is predicted by method TIGR that finds the coding segment of a gene (CDS) " +
		                                                               "and supposed to consist of full 3-nucleotide codons. However, the this CDS length is {0}, " +
		                                                               "which is not divisible by 3. Therefore, the final amino acid in the protein sequence is only an estimate";

		/// <summary>
		/// Format takes one argument, the CDS length, substituted at {0}.
		/// </summary>
		private static readonly string CDNA_LENGTH_WARNING_MESSAGE_FORMAT = "The annotated CDS for this transcript has length of {0}, " +
		                                                                "which is not divisible by 3. Therefore, the final amino acid " +
		                                                                "in the protein sequence is only an estimate.";

		private static readonly string STOP_CODON_WARNING_TITLE = "Warning: premature stop codons detected inside the protein sequence";

		private static readonly string START_SYMBOL_WARNING_TITLE = "Warning: Protein sequence does not start with 'M'.";

		private static readonly string CDS_START_SYMBOL_WARNING_MESSAGE = "This gene model is predicted by method TIGR that finds the coding segment of a gene (CDS). " +
		                                                              "Normally, the CDS should start with ‘ATG’ which translates to ‘M’.";

		private static readonly string CDNA_START_SYMBOL_WARNING_MESSAGE = "Normally, the CDS should start with ‘ATG’ which translates to ‘M’. " +
		                                                               "The annotated CDS for this transcript lacks the normal start codon.";

		private static readonly Color EXON_COUNT_TEXT_COLOR = Color.Red;
		private static readonly Color CDS_BACKGROUND_COLOR = Color.FromArgb(255, 255, 224, 192);

		private static readonly string DOUBLE_NEWLINE = Environment.NewLine + Environment.NewLine;

		private static readonly Point AUTO_OFFSET = new Point(20, 20);

		#endregion

		/// <summary>
		/// Static, so the last chosen tab is kept across every instance of this form within the
		/// process.
		/// </summary>
		private static string activeTabName = null;
		private static string activeLowerTabName = null;


		/// <summary> If UTR sequence is selected with shift key, then the first few nts right 
		/// after the end of UTR (or right before the beginning of UTR) are also displayed in white color. 
		/// These are remembered in 'savedExtra5' and 'savedExtra3' </summary>
		private static int savedExtra5 = 0;
		/// <summary>
		/// Static like savedExtra5, so the extra flank lengths carry over to the next form that
		/// opens.
		/// </summary>
		private static int savedExtra3 = 0;


		/// <summary>
		/// Static default for the transcript view options: all labels shown, no trimming, no
		/// residual, names on the left, genes sorted by name.
		/// </summary>
		private static TranscriptOptionsChangedEventArgs savedTranscriptViewOptions = 
             new TranscriptOptionsChangedEventArgs(
				Garvanor.Controls.TranscriptView.LabelsVisibility.ShowAll,
                false,
                false,
                Garvanor.Controls.TranscriptView.NameLocation.Left,
                Garvanor.Controls.TranscriptView.GeneSortStatus.ByName
         );




		/// <summary>
		/// True only when both spans share an orientation and touch; a gene on the opposite strand
		/// never matches, however close. Requires geneCoords to be set.
		/// </summary>
		private bool IsOnSameStrandAndTouching(GeneCoords gene)
		{
			return geneCoords.Span.Ori == gene.Span.Ori && geneCoords.Span.Touches(gene.Span);
		}


		/// <summary>
		/// Requires AnnotQualityConfigLoader to be assigned before the call, since its
		/// QualifierName is read directly.
		/// </summary>
		private bool IsQualityQualifier(QualifierContent q)
		{
			return q.Name == AnnotQualityConfigLoader.QualifierName;
		}


		#region Nested classes

		/// <summary>
		/// Result of one sequence load. AnnotErrors is never null because a missing list becomes an
		/// empty one, but PolyN stays null when none is given.
		/// </summary>
		private struct SequenceResult
		{
			public readonly IList<AnnotError> AnnotErrors;
			public readonly AnnotProperties AnnotProperties;
			public readonly IList<Interval> PolyN;


			public SequenceResult(AnnotProperties annotProperties, IList<AnnotError> annotErrors = null, IList<Interval> polyN = null)
			{
				AnnotProperties = annotProperties;
				AnnotErrors = annotErrors ?? new List<AnnotError>();
				PolyN = polyN;
			}
		}


		/// <summary>
		/// Overlays one style on another: a colour replaces the current one only when it is set,
		/// and font styles accumulate through OR, so bold plus italic gives both.
		/// </summary>
		private class AnnotDetailsFormStyleMixer : ITextStyleMixer
		{
			public void Mix(TextStyle to, TextStyle style)
			{
				to.TextColor = !style.TextColor.IsEmpty ? style.TextColor : to.TextColor;
				to.BgColor = !style.BgColor.IsEmpty ? style.BgColor : to.BgColor;
				to.FontStyle |= style.FontStyle;
			}
		}


		private struct RunBlastInfo
		{
			public readonly BlastProgram BlastProgram;
			public readonly IAnyTextBox TextBox;


			public RunBlastInfo(BlastProgram blastProgram, IAnyTextBox textBox)
			{
				this.BlastProgram = blastProgram;
				this.TextBox = textBox;
			}
		}
		

		private struct OrthologResults
		{
			public readonly IList<IOrtholog> Orthologs;
			public readonly AnnotProperties Properties;


			public OrthologResults(IList<IOrtholog> orthologs, AnnotProperties properties)
			{
				this.Orthologs = orthologs;
				this.Properties = properties;
			}
		}


		/// <summary>
		/// Key for a sequence load; two requests match only when annot id and both flank lengths
		/// are equal.
		/// </summary>
		private struct LoadSequenceArgs : IEquatable<LoadSequenceArgs>
		{
			public readonly NumId AnnotId;
			public readonly int Extra5;
			public readonly int Extra3;


			public LoadSequenceArgs(NumId annotId, int extra5 = 0, int extra3 = 0)
			{

				this.AnnotId = annotId;
				this.Extra5 = extra5;
				this.Extra3 = extra3;
			}


			public bool Equals(LoadSequenceArgs other)
			{
				return this.AnnotId.Equals(other.AnnotId) && this.Extra5 == other.Extra5 && this.Extra3 == other.Extra3;
			}

			public override bool Equals(object obj)
			{
				if (obj == null)
				{
					return false;
				}
				return obj is LoadSequenceArgs && this.Equals((LoadSequenceArgs) obj);
			}

			/// <summary>
			/// Unchecked so that multiplying by 397 wraps around on overflow rather than throwing
			/// in a checked build.
			/// </summary>
			public override int GetHashCode()
			{
				unchecked
				{
					var hashCode = this.AnnotId.GetHashCode();
					hashCode = (hashCode*397) ^ this.Extra5;
					hashCode = (hashCode*397) ^ this.Extra3;
					return hashCode;
				}
			}

			public override string ToString()
			{
				return string.Format("ANNOT_ID {0}: Extra5 {1}, Extra3 {2}", AnnotId, Extra5, Extra3);
			}
		}

		#endregion
	}


	public class AnnotDetailsFormLauncher : SingletonFormController<AnnotDetailsForm>
	{
		public AnnotDetailsFormLauncher()
			: base(null)
		{
		}


		public void Show(
			NumId annotId,
			NumId mapId, 
			[CanBeNull] NumId? mapSetId, 
			[CanBeNull] string method, 
			[CanBeNull] IMapStage ms,
			Control formParent = null,
			FormInitHandler customInitForm = null,
			Point? customLocation = null,
            TrackModel trackModel = null
		)
		{
			// Picks ms as parent only when it is a Control; any other stage leaves parent null.
			if (parent == null)
			{
				parent = ms as Control;
			}
			// annotId is passed as the key; the factory delegate builds a new form only when the
			// controller needs one.
			base.Show(
				annotId,
				() => new AnnotDetailsForm(annotId, mapId, mapSetId, method, ms, trackModel),
				customInitForm,
				formParent,
				customLocation
			);

		}
	}


	public class TranscriptOptionsChangedEventArgs : EventArgs
	{
		public Controls.TranscriptView.LabelsVisibility LabelVisibility;
        public bool LabelsTrimmedChecked;
        public bool ShowResidualChecked;
        public Controls.TranscriptView.NameLocation NameVisibility;
        public Controls.TranscriptView.GeneSortStatus GeneSortValue;

		public TranscriptOptionsChangedEventArgs(
			Controls.TranscriptView.LabelsVisibility labelVisibility,
            bool labelsTrimmedChecked,
            bool showResidualChecked,
            Controls.TranscriptView.NameLocation nameVisibility,
            Controls.TranscriptView.GeneSortStatus geneSortValue)
		{
			LabelVisibility = labelVisibility;
			LabelsTrimmedChecked = labelsTrimmedChecked;
			ShowResidualChecked = showResidualChecked;
			NameVisibility = nameVisibility;
			GeneSortValue = geneSortValue;
		}
	}
}
