/*
 * Holds the small data types behind the SNP translation view: a gene annotation paired with its
 * display colour, a per-letter record that packs six flags into one byte beside its amino acid and
 * pixel offset, and two ramp marker models. A marker first gets a transcript coordinate, which
 * RemapNucs finds for SNP markers and which is set from outside for exon markers. RecalcX then
 * turns that coordinate into a screen x through the owning SnpTranslationForm. RecalcX throws when
 * no form was given, and until a link is found the coordinate stays -1.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using EvvoLia.Annotation;
using Qualara.Common;
using Qualara.Exceptions;
using Qualara.Collections.Generic;
using Qualara.GUI;
using Garvanor.Forms;
using System;

namespace Garvanor.Elements.SnpTranslation
{
	/// <summary>
	/// Pairs a GeneCoords with the colour used to draw it; Span, Ori and Exons all read through to
	/// Annot.
	/// </summary>
	public class GeneCoordsInfo
	{
		public readonly GeneCoords Annot;
		public readonly Color Color;
		public Interval Span { get { return Annot.Span; } }
		public ORI Ori { get { return Span.Ori; } }
		public IEnumerable<Exon> Exons => Annot.Exons;


		public GeneCoordsInfo(GeneCoords annot, Color color)
		{
			this.Annot = annot;
			this.Color = color;
		}
	}

	/// <summary>
	/// A struct that holds information about DNA letters related to snp translation
	/// </summary>
	public struct LetterPos
	{
		/// <summary>
		/// Each mask is its own bit of bits, so the six flags are independent; a differing
		/// nucleotide in an odd codon, for example, stores 0x1 | 0x4 = 0x5.
		/// </summary>
		private const byte DIF_NUC_MASK = 0x1;
		private const byte DIF_AA_MASK = 0x2;
		private const byte ODD_CODON_MASK = 0x4;
		private const byte HAS_SNP_MASK = 0x8;
		private const byte SNP_HAS_MULTI_ALLELES_MASK = 0x10;
		private const byte SNP_IS_PHASED_MASK = 0x20;

		private byte bits;

		/// <summary>
		/// The setters clear a flag by ANDing with 0xFF minus the mask, e.g. 0xFF - 0x1 = 0xFE,
		/// which leaves the other five bits as they were.
		/// </summary>
		public bool IsDifNuc { get { return (bits & DIF_NUC_MASK) > 0; } set { if (value) { bits |= DIF_NUC_MASK; } else { bits &= (0xFF - DIF_NUC_MASK); } } }
		public bool IsDifAa { get { return (bits & DIF_AA_MASK) > 0; } set { if (value) { bits |= DIF_AA_MASK; } else { bits &= (0xFF - DIF_AA_MASK); } } }
		public bool IsOddCodon { get { return (bits & ODD_CODON_MASK) > 0; } set { if (value) { bits |= ODD_CODON_MASK; } else { bits &= (0xFF - ODD_CODON_MASK); } } }
		public bool HasSnp { get { return (bits & HAS_SNP_MASK) > 0; } set { if (value) { bits |= HAS_SNP_MASK; } else { bits &= (0xFF - HAS_SNP_MASK); } } }
		public bool HasMultiAlts { get { return (bits & SNP_HAS_MULTI_ALLELES_MASK) > 0; } set { if (value) { bits |= SNP_HAS_MULTI_ALLELES_MASK; } else { bits &= (0xFF - SNP_HAS_MULTI_ALLELES_MASK); } } }
		public bool SnpIsPhased { get { return (bits & SNP_IS_PHASED_MASK) > 0; } set { if (value) { bits |= SNP_IS_PHASED_MASK; } else { bits &= (0xFF - SNP_IS_PHASED_MASK); } } }
		public char Aa;
		/// <summary>
		/// Pixel offset of the letter within its lane, added to the lane's left x when drawn; as a
		/// ushort it cannot exceed 65535.
		/// </summary>
		public ushort X;
		/// <summary>
		/// The amino acid letter is drawn only where this is 0.
		/// </summary>
		public byte InFramePos;
		/// <summary>
		/// Number of letters the SNP box spans; the box is CharSize * SnpLength + 2 pixels wide.
		/// </summary>
		public byte SnpLength;
	}

	/// <summary>
	/// Holds one Ramp element
	/// </summary>
	public class RampSnpModel
	{
		private readonly SnpTranslationForm parentForm;

		/// <summary>
		/// Needed to link RAMP marker with transcript coordinate: the wise value is the correspondent transcript coordinate
		/// </summary>
		public int LinkedTranscriptCoo { get; private set; }
		public int XinTranslation { get;  private set; }
		public int NucPos { get; private set; }

		/// <param name="pos">Exonic Nuc position</param>
		public RampSnpModel(int pos, SnpTranslationForm form)
		{
			NucPos = pos;
			parentForm = form;
			LinkedTranscriptCoo = -1;
			XinTranslation = -1;
		}

		/// <summary>
		/// Keeps the index of the first SeqArray entry whose Pos equals NucPos as the transcript
		/// coordinate; with no match the old value, -1 at first, stays.
		/// </summary>
		public void RemapNucs(TranslatedSnpLaneModel lane, int cdsOffset)
		{
			var ind = lane.SeqArray.IndexesWhere(s => s.Pos == NucPos);
			if (ind.Any())
			{
				LinkedTranscriptCoo = ind.First();
			}
		}

		/// <summary>
		/// The 4 pixel shift is added after the form's coordinate-to-x mapping and the split
		/// offset.
		/// </summary>
		public void RecalcX(int splitOffset)
		{
			if (parentForm != null)
				XinTranslation = parentForm.FromTranscriptCoordToScreenX(LinkedTranscriptCoo) + 4 + splitOffset;
			else
			{
				throw new QualaraProgrammerException("parentForm is null");
			}
		}
	}

	/// <summary>
	/// Holds one Ramp element
	/// </summary>
	public class RampExonModel
	{
		/// <summary>
		/// Width of one letter in pixels, the same 8 that SnpTranslationElement uses.
		/// </summary>
		private int CharSize => 8;
		public int StartXinTranslation { get; private set; }
		public int EndXinTranslation { get; private set; }
		public int NucStart { get; private set; }
		public int NucEnd { get; private set; }

		/// <summary>
		/// Needed to link RAMP marker with transcript coordinate: the wise value is the correspondent transcript coordinate
		/// </summary>
		public int LinkedTranscriptCooStart = -1;
		public int LinkedTranscriptCooEnd = -1;

		/// <summary>
		/// Whether or not this Ramp exon is currently highlighted 
		/// </summary>
		public bool IsHighlighted;
		private readonly SnpTranslationForm parentForm;

		/// <param name="left">NucStart:inclusive</param>
		/// <param name="right">NucEnd:exclusive</param>
		public RampExonModel(int left, int right, SnpTranslationForm form)
		{
			NucStart = left;
			NucEnd = right;
			parentForm = form;
			StartXinTranslation = -1;
			EndXinTranslation = -1;
		}

		/// <summary>
		/// The extra CharSize goes on the end for a forward annotation and on the start otherwise,
		/// so the marker covers the far letter's full width; e.g. with start at x 100, end at 180,
		/// no split and AnnotIsDir, the marker spans 100 to 188.
		/// </summary>
		public void RecalcX(int splitOffset)
		{
			if (parentForm != null)
			{
				StartXinTranslation = parentForm.FromTranscriptCoordToScreenX(LinkedTranscriptCooStart) + splitOffset +
						    (parentForm.Model.AnnotIsDir ? 0 : CharSize);
				EndXinTranslation = parentForm.FromTranscriptCoordToScreenX(LinkedTranscriptCooEnd) + splitOffset +
						    (parentForm.Model.AnnotIsDir ? CharSize : 0);
			}
			else
			{
				throw new QualaraProgrammerException("parentForm is null");
			}
		}
	}
}
