/*
 * Holds the program's shared drawing resources (fonts, pens, brushes, colours, string formats) and
 * menu strings as static fields of Globals. They are created once, when the class is first
 * touched. The static constructor then fills the genotype font array and picks the default SNP
 * letter font from it. Most fields are readonly, but FontTrackH and OutputBuffer are plain static
 * fields that any code can reassign. ConfirmProtein and ConfirmDna both score a sequence with
 * Seq.ProteinProbability, open a dialog only when the score is missing or points the other way,
 * and return whether to go on.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Qualara;
using EvvoLia.Sequence;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.GUI;
using DevExpress.XtraEditors;

namespace Garvanor
{
    public class DemoLicenseException : Exception
    {
        public DemoLicenseException(String message)
            : base(message)
        {
        }
    }

    public class Globals {
        /// <summary>
        /// Number of entries in FontGenotypes; the static constructor makes one font per index.
        /// </summary>
        public const int NGENOTYPE_FONTS = 6; //Font of genotype
        /// <summary>
        /// Added to a genotype font index to get its size: index 0 gives a 4-point font and the
        /// last index, 5, gives a 9-point one.
        /// </summary>
        public const int FONT_INDEX_TO_HEIGHT_ADD = 4; //Font of genotype
        public const int FONT_INDEX_SEQ_SHIFT = 2;

        public static readonly Font FontLabel = new Font("Verdana", 7);
        public static readonly Font FixedFontLabel = new Font("lucida console", 7);
        public static readonly Font FontLabelBold = new Font("Verdana", 7, FontStyle.Bold);
        public static readonly Font FontTitleBold = new Font("Verdana", 8, FontStyle.Bold);
        public static readonly Font FontRuler = new Font("Verdana", 6);
        public static readonly Font FontSeq = new Font("Courier New", 9);
        public static readonly Font FontSnp = new Font(FontFamily.GenericMonospace, 11.6F); 
        public static readonly Font FontSnpIndel = new Font("Courier New", 12);
        public static readonly Font FontTrack = new Font("Verdana", 8);
        /// <summary>
        /// Neither readonly nor const, so any code can change this height at run time and later
        /// readers see the new value.
        /// </summary>
        public static int FontTrackH = 30;
        public static readonly Font FontMsft = new Font("Microsoft Sans Serif", 8.25F);
        /// <summary>
        /// Assigned in the static constructor after FontGenotypes is filled, so it is the same Font
        /// instance as the largest genotype font.
        /// </summary>
        public static readonly Font DefaultSnpLetterFont;

        /// <summary>
        /// Starts as an array of nulls that the static constructor fills slot by slot; readonly
        /// fixes only the array reference, so slots can still be overwritten.
        /// </summary>
        public static readonly Font[] FontGenotypes = new Font[NGENOTYPE_FONTS];
        public const String DefineDefaultTracks = "Define default tracks…";
        public const String RemoveExternalItem = "Remove from this list";
        public const String OpenFile = "Open";
        /// <summary>
        /// Alpha 120 of 255 lets the highlighted track show through the yellow.
        /// </summary>
        public static readonly Brush BrushTrackHighlight = new SolidBrush(Color.FromArgb(120, Color.Yellow));

        public const int NOT_INIT = -1;
        public static readonly StringFormat CenterAlignment = new StringFormat { Alignment = StringAlignment.Center };
        public static readonly StringFormat RightAlignment = new StringFormat { Alignment = StringAlignment.Far };

        /// <summary>
        /// These pens, and the brushes below taken from Pens or Brushes, are shared system objects:
        /// altering them throws, and they must not be disposed.
        /// </summary>
        public static readonly Pen MARKER_LINE_PEN = Pens.Gray;
        public static readonly Pen MARKER_LINE_PEN_SELECTED = Pens.Green;
        public static readonly Pen MARKER_LINE_PEN_HIGHLIGHTED = Pens.Black;
        public static readonly Pen LABEL_PEN_HIGHLIGHTED = Pens.Red;

        public static readonly Pen AXIS_PEN = new Pen(Color.Black, 3);
        public static readonly Brush LABEL_BRUSH = Brushes.Black;
        public static readonly Brush LABEL_BRUSH_HIGHLIGHTED = Brushes.Red;
        public static readonly Brush LABEL_BRUSH_SELECTED = Brushes.Green;
        public static readonly Brush LABEL_BRUSH_SELECTED_BG = Brushes.Yellow;
        public static readonly Brush QTL_HIGHLIGHT_BRUSH = Brushes.Yellow;
        public static readonly Color LANE_BACKGROUND_NORMAL = Color.FromArgb(239, 239, 239);
        public static readonly Color LANE_BACKGROUND_GRAY = Color.WhiteSmoke;
        /// <summary>
        /// The three selection brushes use alpha 100 so the item under the selection stays visible.
        /// </summary>
        public static readonly Brush ANNOT_SELECTION_BRUSH
            = new SolidBrush(Color.FromArgb(100, 255, 255, 0));
        public static readonly Brush MARKER_SELECTION_BRUSH
            = new SolidBrush(Color.FromArgb(100, Color.LightGreen));
        public static readonly Brush HSP_SELECTION_BRUSH
            = new SolidBrush(Color.FromArgb(100, Color.Cyan));
        public static readonly Brush FADED_BRUSH = new SolidBrush(Color.FromArgb(192, Color.LightGray));
        public static readonly Color MARKER_BAR_COLOR = Color.Brown;
        public const int MARKER_ALPHA = 150;
        public static readonly Color WARNING_TEXT_COLOR = Color.FromArgb((153), (102), (0));
        public static readonly Color WARNING_TEXT_BACK_COLOR = Color.Yellow;
        public static readonly Color ERROR_TEXT_COLOR = Color.Red;
        public static readonly Color ERROR_TEXT_BACK_COLOR = Color.FromArgb((255), (64), (64));
        public static readonly Color FILTERED_COLOR = Color.FromArgb((230), (250), (230));
        /// <summary>
        /// Built from FILTERED_COLOR above; static initialisers run in textual order, so the colour
        /// is already set when this line runs.
        /// </summary>
        public static readonly Brush FILTERED_BRUSH = new SolidBrush(FILTERED_COLOR);
        public static readonly Color DEFAULT_BACKRROUND_COLOR = Color.White;
        public static readonly Brush WHITE_BRUSH = Brushes.White;
        public static readonly Brush GRAY_BRUSH = Brushes.Gray;
        public static readonly Brush HINT_BRUSH = new SolidBrush(Color.FromArgb((128), Color.Gray));

        public const int TRACK_OFFSET_Y = 14;
        public const int LOCK_TIMEOUT = 1000;
        public static readonly Color OVER_EXPRESSED_COLOR = Color.OrangeRed;
        public static readonly Color UNDER_EXPRESSED_COLOR = Color.Blue;
        public static readonly Color SNP_UNKNOWN_COLOR = Color.FromArgb((192), (192), (192));
        public static readonly Pen SNP_UNKNOWN_PEN = new Pen(SNP_UNKNOWN_COLOR);

        /// <summary>
        /// Seven fixed colours, so any index into it must stay below 7.
        /// </summary>
        public static readonly Color[] DistinctColors = new[]
        {
            Color.Red,
            Color.Green,
            Color.Blue,
            Color.Orange,
            Color.DeepPink,
            Color.SaddleBrown,
            Color.DarkCyan
        };

        /// <summary>
        /// Six row colours; two of them are derived through the SameHueColor extension with factor
        /// 1.3.
        /// </summary>
        public static readonly Color[] RowHighlightColors = new[]
        {
            Color.GhostWhite,
            Color.PaleGreen.SameHueColor(1.3f),
            Color.LightBlue,
            Color.LightPink.SameHueColor(1.3f),
            Color.LightGoldenrodYellow,
            Color.LightGray
        };

        /// <summary>
        /// Mutable buffer shared by the whole process; nothing in this class clears it.
        /// </summary>
        public static StringBuilder OutputBuffer = new StringBuilder();

        public const string SUPPORT_EMAIL = "support@vendor.example";

        /// <summary>
        /// Runs once before Globals is first used and after every field initialiser, so
        /// FontGenotypes already exists as an empty array.
        /// </summary>
        static Globals()
        {
            for (int i = 0; i < NGENOTYPE_FONTS; i++)
                FontGenotypes[i] = new Font("Verdana", i + FONT_INDEX_TO_HEIGHT_ADD);

            // Index NGENOTYPE_FONTS - 1 = 5 selects the 9-point Verdana font.
            DefaultSnpLetterFont = FontGenotypes[NGENOTYPE_FONTS - 1];
        }

        /// <summary>
        /// A NaN score means the text is neither DNA nor protein, which gives a warning and false.
        /// A score above 0.5 passes without a dialog, and any other score goes to a Yes/No dialog.
        /// Below 0.0001 the dialog only asks whether to continue; otherwise it shows the score,
        /// e.g. 0.3 is printed as the protein probability.
        /// </summary>
        public static bool ConfirmProtein(string seq)
        {
            var pp = Seq.ProteinProbability(seq, 0.99);

            if (double.IsNaN(pp))
            {
                XtraMessageBox.Show("Sequence does not appear to be a DNA or a protein",
                                    "Garvanor", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            if (pp > 0.5)
                return true;

            return XtraMessageBox.Show(pp < 0.0001 ? "The sequence does not look like a protein. Continue?" :
                             "Are you sure that the query sequence is a protein?" + Environment.NewLine +
                             "(probability that the sequence is a protein: " + pp + ")", "Correct?",
                               MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes;

        }

        /// <summary>
        /// Mirror of ConfirmProtein: a score under 0.5 passes without a dialog, NaN warns and
        /// returns false, and anything else asks. The dialog reports 1 - score as the DNA
        /// probability, so a score of 0.75 shows 0.25. Above 0.9999 the shorter "Continue?" text is
        /// shown instead.
        /// </summary>
        public static bool ConfirmDna(string seq)
        {
            var pp = Seq.ProteinProbability(seq, 0.01);

            if (double.IsNaN(pp))
            {
                XtraMessageBox.Show("Sequence does not appear to be a DNA or a protein",
                    "Garvanor", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            if (pp < 0.5)
                return true;

            return XtraMessageBox.Show(pp > 0.9999 ? "The query sequence does not appear to be a DNA. Continue?" :
                             "Are you sure that the query sequence is a DNA?" + Environment.NewLine +
                             "(probability that the sequence is a DNA: " + (1 - pp) + ")", "Correct?",
                               MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes;

        }

    }
}
