/*
 * Holds one BLAST hit in a shape suited to grid display: DisplayName sets column captions and
 * Browsable(false) hides raw values from views that read those attributes. Numeric positions,
 * length, score and e-value are stored raw, and their setters write formatted copies, so each
 * setter-backed AsString property stays null until its setter first runs. Positions are kept
 * 0-based and shown 1-based. The string constants spell property names, so callers can name
 * columns without bare literals.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Qualara.Blast;
using Qualara.Db;

namespace NorveRel.CommonModels
{
    public class BlastResult : IBlastResult
    {
        /// <summary>
        /// These are public fields rather than properties, so binding based on TypeDescriptor,
        /// which lists properties, does not show them as columns.
        /// </summary>
        public IEnumerable<BlastResult> ParentList;
        public bool IsSelected;
        public int BlastId;

        public const string IDENTITY = "Identity";
        public const string QUERY_NAME = "QueryName";
        public const string QUERY_LENGTH_AS_STRING = "QueryLengthAsString";
        public const string ANNOT_ID = "AnnotId";
        public const string SCORE_AS_STRING = "ScoreAsString";
        public const string SUBJECT_START_AS_STRING = "SubjectStartAsString";
        public const string SUBJECT_END_AS_STRING = "SubjectEndAsString";
        public const string QUERY_START_AS_STRING = "QueryStartAsString";
        public const string QUERY_END_AS_STRING = "QueryEndAsString";
        public const string LENGTH_AS_STRING = "LengthAsString";
        public const string FRAME = "Frame";
        public const string GENOME_DNA_ID = "GenomeDnaId";
        public const string MAP_NAME = "MapName";
        public const string STRAND = "Strand";
        public const string E_VALUE_AS_STRING = "EValueAsString";
        public const string SUBJECT_NAME = "SubjectName";

        [DisplayName("Query")]
        public string QueryName { get; set; }

        /// <summary>
        /// Computed on every read from QueryLength, unlike the other AsString values, which are
        /// cached by setters; N0 groups thousands with no decimals, e.g. 12345 gives "12,345" under
        /// an English culture.
        /// </summary>
        [DisplayName("Query Length")]
        public string QueryLengthAsString => QueryLength.ToString("N0");

        [Browsable(false)]
        public int QueryLength { get; set; }

        [DisplayName("Map Name")]
        public string MapName { get; set; }

        [DisplayName("Gene ID")]
        public string SubjectName { get; set; }

        [DisplayName("Annot ID")]
        public NumId AnnotId { get; set; }

        [Browsable(false)]
        public string AnnotMethod { get; set; }

        [DisplayName("Genome Dna ID")]
        public NumId GenomeDnaId { get; set; }

        /// <summary>
        /// ScoreAsString is written only by the Score setter, so assigning this field directly
        /// would leave the two out of step.
        /// </summary>
        double _score;
        [DisplayName("Score")]
        public string ScoreAsString { get; private set; }

        /// <summary>
        /// N0 rounds to a whole number, e.g. a score of 87.6 displays as "88".
        /// </summary>
        [Browsable(false)]
        public double Score
        {
            get { return _score; }
            set
            {
                _score = value;
                ScoreAsString = value.ToString("N0");
            }
        }

        public double Identity { get; set; }

        [DisplayName("Subject Start")]
        public string SubjectStartAsString { get; private set; }

        /// <summary>
        /// Stored 0-based; the display string adds one, so a start of 0 shows as "1" and 1233 as
        /// "1,234".
        /// </summary>
        [Browsable(false)]
        public int SubjectStart
        {
            get { return _subjectStart;}
            set
            {
                _subjectStart = value;
                SubjectStartAsString = (value + 1).ToString("N0");
            }
        }

        [DisplayName("Subject End")]
        public string SubjectEndAsString { get; private set; }

        /// <summary>
        /// Same 0-based storage and +1 display rule as SubjectStart, which QueryStart and QueryEnd
        /// follow too.
        /// </summary>
        [Browsable(false)]
        public int SubjectEnd
        {
            get { return _subjectEnd;}
            set
            {
                _subjectEnd = value;
                SubjectEndAsString = (value + 1).ToString("N0");
            }
        }

        [DisplayName("Query Start")]
        public string QueryStartAsString { get; private set; }

        [Browsable(false)]
        public int QueryStart
        {
            get { return _queryStart; }
            set
            {
                _queryStart = value;
                QueryStartAsString = (value + 1).ToString("N0");
            }
        }

        [DisplayName("Query End")]
        public string QueryEndAsString { get; private set; }

        [Browsable(false)]
        public int QueryEnd
        {
            get { return _queryEnd;}
            set
            {
                _queryEnd = value;
                QueryEndAsString = (value + 1).ToString("N0");
            }
        }

        public string Strand { get; set; }

        [DisplayName("Length")]
        public string LengthAsString { get; private set; }

        /// <summary>
        /// Formatted as is, without the +1 offset that the position properties apply.
        /// </summary>
        [Browsable(false)]
        public int Length
        {
            get { return _length; }
            set
            {
                _length = value;
                LengthAsString = value.ToString("N0");
            }
        }

        double _evalue;
        [Browsable(false)]
        public double EValue
        {
            get { return _evalue; }
            set
            {
                _evalue = value;
                // g1 keeps one significant digit and switches to exponent form for very small
                // values, e.g. 0.00034 gives "0.0003" and 3.4e-20 gives "3e-20".
                EValueAsString = value.ToString("g1");
            }
        }

        [DisplayName("EValue")]
        public string EValueAsString { get; private set; }

        public int Frame { get; set; }

        [Browsable(false)]
        public int GenomeDnaStart { get; set; }

        [Browsable(false)]
        public int GenomeDnaEnd { get; set; }
        
        // used only by genome level blast
        [Browsable(false)]
        public string ChromosomeName { get; set; }

        // used only by genome level blast
        [Browsable(false)]
        public Color Color { get; set; }

        // used only by genome level blast
        [Browsable(false)]
        public NumId MapSetId { get; set; }

        [Browsable(false)]
        public string MapSetName { get; set; }

        // used only by genome level blast
        [Browsable(false)]
        public NumId MapId { get; set; }

        [Browsable(false)]
        public BlastHsp BlastHsp { get; set; }

        /// <summary>
        /// SubjectLeft and SubjectRight order the subject range whichever way round start and end
        /// were stored, e.g. start 500 and end 200 give left 200 and right 500.
        /// </summary>
        [Browsable(false)]
        public int SubjectLeft
        {
            get { return Math.Min(SubjectEnd, SubjectStart); }
        }

        [Browsable(false)]
        public int SubjectRight
        {
            get { return Math.Max(SubjectStart, SubjectEnd); }
        }

        /// <summary>
        /// Backing fields for the setters above; writing them directly skips updating the matching
        /// AsString strings.
        /// </summary>
        private int _length;
        private int _subjectStart;
        private int _subjectEnd;
        private int _queryStart;
        private int _queryEnd;

        [Browsable(false)]
        public int MapLength { get; set; }
    }
}
