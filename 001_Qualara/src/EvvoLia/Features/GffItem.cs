using Qualara.Common;
using Qualara.Common.ByteString;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;

namespace EvvoLia.Features
{
    /// <summary>
    /// GFF object with column 1 to 9.
    /// </summary>
    /// <remarks>
    /// Attributes are stored in a single byte string together with an array of the positions and lengths of their keys and values.
    /// </remarks>
    public class GffItem : IComparable<GffItem>
    {
        /// <summary>
        /// Char Unicode Character '\u0009' (Character tabulation) used for separating the columns of a GFF line
        /// </summary>
        public const char COLUMN_SEPARATOR = '\t';

        /// <summary>
        /// Char Character ',' (only supported/used by GFF3) for separating multiple values of a qualifier/attribute
        /// </summary>
        public const char QUALIFIER_MULTI_VALUE_SEPARATOR = ',';

        /// <summary>
        /// The 3rd column gene string.
        /// </summary>
        public const string TERM_GENE = "gene";

        /// <summary>
        /// The Sequence Ontology Id of 'gene'
        /// </summary>
        public const string TERM_GENE_SO = "SO:0000704";

        /// <summary>
        /// The 3rd column exon string.
        /// </summary>
        public const string TERM_EXON = "exon";

        /// <summary>
        /// The Sequence Ontology Id of 'exon'
        /// </summary>
        public const string TERM_EXON_SO = "SO:0000147";

        /// <summary>
        /// The 3rd column cds string.
        /// </summary>
        public const string TERM_CDS = "CDS";

        /// <summary>
        /// The Sequence Ontology Id of 'CDS'
        /// </summary>
        public const string TERM_CDS_SO = "SO:0000316";

        /// <summary>
        /// The 3rd column five_prime_UTR string.
        /// </summary>
        public const string TERM_UTR5 = "five_prime_UTR";

        /// <summary>
        /// The Sequence Ontology Id of 'five_prime_UTR'
        /// </summary>
        public const string TERM_UTR5_SO = "SO:0000204";

        /// <summary>
        /// The 3rd column three_prime_UTR string.
        /// </summary>
        public const string TERM_UTR3 = "three_prime_UTR";

        /// <summary>
        /// The Sequence Ontology Id of 'three_prime_UTR'
        /// </summary>
        public const string TERM_UTR3_SO = "SO:0000205";

        /// <summary>
        /// The ID attribute string (used in attribute keys)
        /// </summary>
        public const string ATTR_ID_STR = "ID";

        /// <summary>
        /// The Parent attribute string (used in attribute keys)
        /// </summary>
        public const string ATTR_PARENT_STR = "Parent";

        /// <summary>
        /// The Name attribute string (used in attribute keys)
        /// </summary>
        public const string ATTR_NAME_STR = "Name";

        /// <summary>
        /// The ID attribute (used in attribute keys)
        /// </summary>
        public static readonly PosLenLink ATTR_ID = new PosLenLink(ATTR_ID_STR);

        /// <summary>
        /// The Parent attribute (used in attribute keys)
        /// </summary>
        public static readonly PosLenLink ATTR_PARENT = new PosLenLink(ATTR_PARENT_STR);

        /// <summary>
        /// The Name attribute (used in attribute keys)
        /// </summary>
        public static readonly PosLenLink ATTR_NAME = new PosLenLink(ATTR_NAME_STR);


        /// <summary>
        ///  Get/set the 1-based line index of original file / viable storage in a file.
        /// </summary>
        /// <remarks>
        /// LineIndex is a dedicated property for performance reasons.
        /// Note that LineIndex is only stored as a plain local integer, while LineIndexAttr is stored in the attributes.
        /// </remarks>
        public int LineIndex { get; set; }

        /// <summary>
        ///  Get/set the 1-based line index of original file / viable storage in a file.
        /// </summary>
        /// <remarks>
        /// Note that the LineIndexAttr is stored in the attributes, while LineIndex is only stored as an integer.
        /// The setter appends the value to the line index(es) already present.
        /// </remarks>
        public string LineIndexAttr
        {
            get
            {
                PosLenLink str;
                // The stored value is URL decoded here. The setter stores text that contains ',',
                // and SetAttribute encodes that text.
                if (TryGetAttribute(ATTR_LINE_INDEX, out str, true))
                {
                    return (string)str;
                }
                // With no LineIndex attribute, the integer LineIndex is returned as text.
                return LineIndex.ToString();
            }
            set
            {
                PosLenLink currentLineIndexStr;
                if (TryGetAttribute(ATTR_LINE_INDEX, out currentLineIndexStr, true))
                {
                    // The setter never replaces the index. It appends ", " and the new value. On
                    // first use the value is prefixed with LineIndex, so LineIndex 5 set to "12"
                    // gives "5, 12".
                    PosLenLink lineIndexAttr = (PosLenLink)((string)currentLineIndexStr + ", " + value);
                    SetAttribute(ATTR_LINE_INDEX, lineIndexAttr);
                }
                else
                {
                    PosLenLink lineIndexAttr = (PosLenLink)(LineIndex.ToString() + ", " + value);
                    SetAttribute(ATTR_LINE_INDEX, lineIndexAttr);
                }
            }
        }

        /// <summary>
        /// Char Character ',' for separating multiple parent values in an attribute
        /// </summary>
        private const char MULTI_PARENT_SEPARATOR = ',';

        /// <summary>
        /// Char Character '=' for separating attribute key from attribute value
        /// </summary>
        private const char ATTRIBUTE_KEYVALUE_SEPARATOR = '=';

        /// <summary>
        /// Char Character ';' (only supported/used by GFF3) for separating key value pairs of attributes
        /// </summary>
        protected const char ATTRIBUTE_SEPARATOR = ';';


        protected PosLen[] keyValueAttributesArray = new PosLen[0];
        protected ByteString attributesByteString;

        /// <summary>
        /// Always 9
        /// </summary>
        public const int N_GFF_COLUMNS = 9;

        // The 1st column.
        /// <summary>
        /// The string of column 1 sequence name.
        /// </summary>
        public PosLenLink MapName { get; set; }

        /// <summary>
        /// The ID of this line
        /// </summary>
        /// <remarks>
        /// Could also be in the attributes, but ID is/must always be unique. Thus defining this dedicated/fix property is safe.
        /// </remarks>
        public PosLenLink Id { get; protected set; }

        /// <summary>
        /// The parent ID(s) of this line
        /// </summary>
        /// <remarks>
        /// Could also be in the attributes, but ID is/must always be unique (and this has to stay maintained).
        /// Thus defining this dedicated/fix property is safe.
        /// </remarks>
        public virtual PosLenLink[] Parents { get; protected set; }

        /// <summary>
        /// True for instanes with a Type of 'gene' or SO:0000704
        /// </summary>
        /// <remarks>
        /// Defining this dedicated/fix property is safe as Type is (must be) always defined.
        /// </remarks>
        public bool IsGene { get { return (ByteString)Type == TERM_GENE_BS || (ByteString)Type == TERM_GENE_SO_BS; } }

        /// <summary>
        /// True for instanes with a Type of 'CDS' or SO:0000316
        /// </summary>
        /// <remarks>
        /// Defining this dedicated/fix property is safe as Type is (must be) always defined.
        /// </remarks>
        public bool IsCds { get { return (ByteString)Type == TERM_CDS_BS || (ByteString)Type == TERM_CDS_SO_BS; } }

        /// <summary>
        /// True for instanes with a Type of 'exon' or SO:0000147
        /// </summary>
        /// <remarks>
        /// Defining this dedicated/fix property is safe as Type is (must be) always defined.
        /// </remarks>
        public bool IsExon { get { return (ByteString)Type == TERM_EXON_BS || (ByteString)Type == TERM_EXON_SO_BS; } }

        /// <summary>
        /// True for instanes with a Type of 'five_prime_UTR' or SO:0000204
        /// </summary>
        /// <remarks>
        /// Defining this dedicated/fix property is safe as Type is (must be) always defined.
        /// </remarks>
        public bool Is5Utr { get { return (ByteString)Type == TERM_UTR5_BS || (ByteString)Type == TERM_UTR5_SO_BS; } }

        /// <summary>
        /// True for instanes with a Type of 'three_prime_UTR' or SO:0000205
        /// </summary>
        /// <remarks>
        /// Defining this dedicated/fix property is safe as Type is (must be) always defined.
        /// </remarks>
        public bool Is3Utr { get { return (ByteString)Type == TERM_UTR3_BS || (ByteString)Type == TERM_UTR3_SO_BS; } }

        /// <summary>
        /// True for instanes with a not empty ID (as this should be obligatiry and identical with key 'ID' in attributes)
        /// </summary>
        /// <remarks>
        /// GFF has an ID (if at all) in the attributes. Defining this dedicated/fix property is safe as ID must be unique
        /// (if exists at all, but then must exists in attributes).
        /// </remarks>
        public bool IsIdNonEmpty { get { return Id.IsEmpty == false; } }

        //----- Getters ----
        /// <summary>
        /// The length of the GFF feature
        /// </summary>
        public int Length { get { return End - Start + 1; } }


        // The 2nd column.
        /// <summary>
        /// The string of column 2 source
        /// </summary>
        public PosLenLink Source { get; set; }


        // The 3rd column.
        /// <summary>
        ///  The string of column 3 type (like 'gene', 'exon', and 'CDS').
        /// </summary>
        public PosLenLink Type { get; set; }


        // The 4th column.
        /// <summary>
        ///  Column 4 physical/genomic Start (minimum) position
        /// </summary>
        public int Start { get; set; }


        // The 5th column.
        /// <summary>
        /// Column 5 physical/genomic End (maximum) position
        /// </summary>
        public int End { get; set; }


        // The 6th column.
        /// <summary>
        /// Column 6 Score
        /// </summary>
        public double? Score { get; set; }


        // The 7th column.
        /// <summary>
        /// Column 7 Strand
        /// </summary>
        public StrandType Strand { get; set; }


        // The 8th column.
        /// <summary>
        /// Column 8 Frame/Phase
        /// </summary>
        public FrameMode Phase { get; set; }


        /// <summary>
        /// Conntructor with all collumns splitted.
        /// </summary>
        /// <param name="mapName">The GFF column 1 sequence name. Like 'chr1'</param>
        /// <param name="source">The GFF column 2 source</param>
        /// <param name="type">The GFF column 3 type (like 'gene')</param>
        /// <param name="start">The GFF column 4 start</param>
        /// <param name="end">The GFF column 5 end</param>
        /// <param name="score">The GFF column 6 score</param>
        /// <param name="strand">The GFF column 7 strand</param>
        /// <param name="phase">The GFF column 8 frame/phase</param>
        /// <param name="attributes">The GFF column 9 attributes</param>
        public GffItem(PosLenLink mapName, PosLenLink source, PosLenLink type, int start, int end,
                         double? score, StrandType strand, FrameMode phase, IEnumerable<KeyValuePair<PosLenLink, PosLenLink>> attributes = null)
        {
            MapName = mapName;
            Source = source;
            Type = type;
            Start = start;
            End = end;
            Score = score;
            Strand = strand;
            Phase = phase;
            if (attributes != null)
            {
                SetAttributes(attributes);
            }
        }


        /// <summary>
        /// Conntructor with all collumns splitted.
        /// </summary>
        /// <param name="mapName">The GFF column 1 sequence name. Like 'chr1'</param>
        /// <param name="source">The GFF column 2 source</param>
        /// <param name="type">The GFF column 3 type (like 'gene')</param>
        /// <param name="start">The GFF column 4 start</param>
        /// <param name="end">The GFF column 5 end</param>
        /// <param name="score">The GFF column 6 score</param>
        /// <param name="strand">The GFF column 7 strand</param>
        /// <param name="phase">The GFF column 8 frame/phase</param>
        /// <param name="attributes">The GFF column 9 attributes</param>
        public GffItem(PosLenLink mapName, PosLenLink source, PosLenLink type, int start, int end,
                         double? score, StrandType strand, FrameMode phase, IEnumerable<KeyValuePair<string, string>> attributes)
        {
            MapName = mapName;
            Source = source;
            Type = type;
            Start = start;
            End = end;
            Score = score;
            Strand = strand;
            Phase = phase;
            if (attributes != null)
            {
                SetAttributes(attributes.Select(kv => new KeyValuePair<PosLenLink, PosLenLink>((PosLenLink)kv.Key, (PosLenLink)kv.Value)));
            }
        }


        /// <summary>
        /// Conntructor with all collumns splitted.
        /// </summary>
        /// <param name="mapName">The GFF column 1 sequence name. Like 'chr1'</param>
        /// <param name="source">The GFF column 2 source</param>
        /// <param name="type">The GFF column 3 type (like 'gene')</param>
        /// <param name="interval">The GFF colum 4 start and colums 5 end (0-based Interval [Start, End[ see IntLightInterval)</param>
        /// <param name="score">The GFF column 6 score</param>
        /// <param name="strand">The GFF column 7 strand</param>
        /// <param name="phase">The GFF column 8 frame/phase</param>
        /// <param name="attributes">The GFF column 9 attributes</param>
        public GffItem(string mapName, string source, string type, IntLightInterval interval,
                                double? score, string strand, int? phase, IEnumerable<KeyValuePair<string, string>> attributes = null)
        {
            // Only columns 1 to 3 hold data in this line. The trailing tabs are there so
            // SplitToColumns finds exactly nine columns, and the other columns are set directly
            // below.
            ByteString string_line = (ByteString)(mapName + COLUMN_SEPARATOR + source + COLUMN_SEPARATOR
                                            + type + COLUMN_SEPARATOR + COLUMN_SEPARATOR
                                            + COLUMN_SEPARATOR + COLUMN_SEPARATOR + COLUMN_SEPARATOR + COLUMN_SEPARATOR);
            PosLenLink[] columns = SplitToColumns(string_line);
            MapName = columns[0];
            Source = columns[1];
            Type = columns[2];
            Score = score;

            switch (strand)
            {
                case "+":
                    Strand = StrandType.Positive;
                    break;
                case "-":
                    Strand = StrandType.Negative;
                    break;
                default:
                    Strand = StrandType.Unknown;
                    break;
            }

            // Start takes interval.Start and End takes interval.End for every strand, so Start
            // stays the minimum position.
            Start = interval.Start;
            End = interval.End;

            if (phase != null)
            {
                switch (phase)
                {
                    case (0):
                        Phase = FrameMode.InFrame;
                        break;
                    case (1):
                        Phase = FrameMode.Offset1;
                        break;
                    case (2):
                        Phase = FrameMode.Offset2;
                        break;
                    // Phase values outside 0 to 2 become OffFrame, which is written as ".".
                    default:
                        Phase = FrameMode.OffFrame;
                        break;
                }
            }
            else
            {
                Phase = FrameMode.OffFrame;
            }
            if (attributes != null)
            {
                SetAttributes(attributes);
            }
        }


        private void SetAttributes(IEnumerable<KeyValuePair<string, string>> attributes)
        {
            List<KeyValuePair<PosLenLink, PosLenLink>> keyValues = new List<KeyValuePair<PosLenLink, PosLenLink>>();
            foreach (KeyValuePair<string, string> keyValue in attributes)
            {
                keyValues.Add(new KeyValuePair<PosLenLink, PosLenLink>(new PosLenLink(keyValue.Key),
                    new PosLenLink(keyValue.Value)));
            }
            SetAttributes(keyValues);
        }


        /// <summary>
        /// Sets the key value attributes (in add, append/modify, and removal cases).
        /// </summary>
        /// <param name="keyValues">The new key values</param>
        /// <remarks>This is the prefettered method, as it will also update the Id</remarks>
        internal void SetAttributes(IEnumerable<KeyValuePair<PosLenLink, PosLenLink>> keyValues)
        {
            CreateAttributesAndBuildNewString(keyValues);
            // Id and Parents are cached copies of the attributes. Any method that rewrites the
            // attributes without calling this leaves them stale. SetAttribute refreshes them itself.
            UpdateIdAndParents();
        }

        protected void CreateAttributesAndBuildNewString(IEnumerable<KeyValuePair<PosLenLink, PosLenLink>> keyValues)
        {
            var attributeArr = new ByteStringBuilder(64);
            List<PosLen> keyValuesList = new List<PosLen>();
            foreach (var keyValue in keyValues)
            {
                // Each pair adds two PosLen entries, key and then value. The key is always at
                // index 2*i and its value at 2*i+1, and every reader of keyValueAttributesArray
                // depends on this layout.
                keyValuesList.Add(new PosLen(attributeArr.Length, keyValue.Key.PosLen.Length));
                attributeArr.Append((string)keyValue.Key);
                keyValuesList.Add(new PosLen(attributeArr.Length, keyValue.Value.PosLen.Length));
                attributeArr.Append((string)keyValue.Value);
            }
            if (keyValuesList.Count == 0)
            {
                // With no attributes the array is empty and the byte string is null. Readers touch
                // attributesByteString only inside loops over the array, so a null string is never
                // dereferenced.
                keyValueAttributesArray = new PosLen[0];
                attributesByteString = null;
                return;
            }
            keyValueAttributesArray = keyValuesList.ToArray();
            attributesByteString = attributeArr;
        }


        protected void CreateAttributeArray(ICollection<KeyValuePair<PosLenLink, PosLenLink>> keyValues)
        {
            int keyValuesCount = keyValues.Count();
            if (keyValuesCount == 0)
            {
                keyValueAttributesArray = new PosLen[0];
                attributesByteString = null;
                return;
            }
            keyValueAttributesArray = new PosLen[keyValuesCount * 2];
            int index = 0;
            foreach (var keyValue in keyValues)
            {
                // In this path keys and values are not copied. The pairs point into the original
                // line's bytes, so every key and value must share one Data buffer. This holds for
                // pairs parsed from a single column 9.
                attributesByteString = keyValue.Key.Data;
                keyValueAttributesArray[index * 2] = keyValue.Key.PosLen;
                keyValueAttributesArray[index * 2 + 1] = keyValue.Value.PosLen;
                ++index;
            }
        }


        /// <summary>
        /// Returns all attributes as key value pairs
        /// </summary>
        /// <param name="urlDecodeValue">If true the values are URL decoded. Only use if you know the value got encoded, because normal values might be accidentially or classified as encoded. The current version supports area without percentage sign</param>
        /// <returns>The key value pairs</returns>
        /// <remarks>
        /// As values (and later IDs) can be used for sorting/find/indexing the result dictionary uses PosLenLink instead of string
        /// </remarks>
        public ICollection<KeyValuePair<PosLenLink, PosLenLink>> GetAttributes(bool urlDecodeValue = false)
        {
            int count = keyValueAttributesArray.Length / 2;
            var result = new List<KeyValuePair<PosLenLink, PosLenLink>>(count);
            for (int pos = 0; pos < count; ++pos)
            {
                PosLenLink value = new PosLenLink(attributesByteString, keyValueAttributesArray[pos * 2 + 1]);
                // Only values that contain '%' are decoded. Values without it are returned as
                // stored, and keys are never decoded.
                if (urlDecodeValue && value.IndexOf('%') != -1)
                {
                    value = (PosLenLink)HttpUtility.UrlDecode((string)value);
                }
                result.Add(new KeyValuePair<PosLenLink, PosLenLink>(new PosLenLink(attributesByteString, keyValueAttributesArray[pos * 2]), value));
            }
            return result;
        }


        /// <summary>
        /// Tries to get the value of an attribute (case-sensitive search)
        /// </summary>
        /// <param name="key">The key/attribute to search</param>
        /// <param name="value">The value</param>
        /// <param name="urlDecodeValue">If true the value is URL decoded. Only use if you know the value got encoded, because normal values might be accidentially or classified as encoded. The current version supports area without percentage sign</param>
        /// <returns>True if the value was found</returns>
        public bool TryGetAttribute(PosLenLink key, out PosLenLink value, bool urlDecodeValue = false)
        {
            // Scans from the last pair back to the first, so when a key occurs more than once the
            // later entry wins. SetAttribute keeps only one pair per key.
            for (int pos = keyValueAttributesArray.Length / 2 - 1; pos >= 0; --pos)
            {
                PosLenLink attrKey = new PosLenLink(attributesByteString, keyValueAttributesArray[pos * 2]);
                if (attrKey.Equals(key)) // Case-sensitive searching
                {
                    value = new PosLenLink(attributesByteString, keyValueAttributesArray[pos * 2 + 1]);
                    if (urlDecodeValue && value.IndexOf('%') != -1)
                    {
                        value = (PosLenLink)HttpUtility.UrlDecode((string)value);
                    }
                    return true;
                }
            }
            value = default(PosLenLink);
            return false;
        }


        /// <summary>
        /// Determines whether the attribute list contains the specified key
        /// </summary>
        /// <param name="key">The key</param>
        /// <returns>True/False</returns>
        public bool ContainsAttribute(PosLenLink key)
        {
            for (int pos = keyValueAttributesArray.Length / 2 - 1; pos >= 0; --pos)
            {
                PosLenLink attrKey = new PosLenLink(attributesByteString, keyValueAttributesArray[pos * 2]);
                if (attrKey.Equals(key)) // Case-sensitive searching
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Sets the value of an attribute (addds new attribute if not existing)
        /// </summary>
        /// <param name="key">The key to set</param>
        /// <param name="value">The value to set</param>
        public void SetAttribute(PosLenLink key, PosLenLink value)
        {
            // A value that holds ',', '=' or ';' would break the column 9 syntax or be split as
            // multiple parents, so it is URL encoded before it is stored. Values without these
            // characters are stored as given.
            if (value.IndexOf(MULTI_PARENT_SEPARATOR) != -1 || value.IndexOf(ATTRIBUTE_KEYVALUE_SEPARATOR) != -1 || value.IndexOf(ATTRIBUTE_SEPARATOR) != -1)
            {
                // The encoded string is a new PosLenLink that no longer refers to the line's
                // bytes.
                value = (PosLenLink)HttpUtility.UrlEncode((string)value);
            }

            PosLenLink currentValue;
            // The comparison uses the value after encoding, so setting an unchanged value adds no
            // duplicate pair.
            if (TryGetAttribute(key, out currentValue, false) && currentValue.Equals(value))
            {
                return;
            }
            var attributes = GetAttributes(false);
            // Any old pair with the same key is removed before the new pair is appended.
            attributes = attributes.Where(kv => !kv.Key.Equals(key)).ToList();
            attributes.Add(new KeyValuePair<PosLenLink, PosLenLink>(key, value));
            CreateAttributesAndBuildNewString(attributes);
            UpdateIdAndParents();
        }


        public override string ToString()
        {
            // GFF3 string
            const string NULL_FIELD = ".";
            const string TABULATOR = "\t";
            StringBuilder sb = new StringBuilder();

            // A null score is written as ".". Start and End are written as stored, even when Start
            // is greater than End.
            sb.AppendFormat($"{MapName}{TABULATOR}{Source}{TABULATOR}{Type}{TABULATOR}{Start}{TABULATOR}{End}{TABULATOR}{Score?.ToString() ?? NULL_FIELD}{TABULATOR}");

            if (Strand == StrandType.Positive)
            {
                sb.Append("+");
            }
            else if (Strand == StrandType.Negative)
            {
                sb.Append("-");
            }
            else
            {
                sb.Append(NULL_FIELD);
            }
            sb.Append(TABULATOR);

            if (Phase == FrameMode.InFrame)
            {
                sb.Append("0");
            }
            else if (Phase == FrameMode.Offset1)
            {
                sb.Append("1");
            }
            else if (Phase == FrameMode.Offset2)
            {
                sb.Append("2");
            }
            else
            {
                sb.Append(NULL_FIELD);
            }
            sb.Append(TABULATOR).Append(AttributesToString());

            return sb.ToString();
        }



        public int CompareTo(GffItem other)
        {
            // Sequence names are compared case-insensitively and naturally. At equal Start the
            // longer feature comes first, so a parent usually sorts before the children it
            // contains.
            int compareResult = QualaraUtil.NaturalCompare(MapName, other.MapName, true);  // 'case in insensitive natural compare'

            if (compareResult == 0)
            {
                compareResult = Start.CompareTo(other.Start);

                if (compareResult == 0)
                {
                    // Negating the result puts the larger Length first. For example, Start 100
                    // with lengths 50 and 20 puts the length 50 item before the length 20 item.
                    compareResult = -Length.CompareTo(other.Length);  // '-' to get longer item placed first
                }
            }

            return compareResult;
        }



        public bool Equals(GffItem other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Distinct instances are equal when their columns are, the attributes aside.
            return
                MapName == other.MapName &&
                Start == other.Start &&
                End == other.End &&
                Source == other.Source &&
                Type == other.Type &&
                Score == other.Score &&
                Strand == other.Strand &&
                Phase == other.Phase;
        }

        public override bool Equals(object other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return Equals(other as GffItem);
        }

        public override int GetHashCode()
        {
            // Built from the columns Equals compares, so equal items hash alike.
            return
                MapName.GetHashCode() ^ Start ^ End ^
                Source.GetHashCode() ^
                Type.GetHashCode() ^
                (Score?.GetHashCode() ?? 0) ^
                Strand.GetHashCode() ^
                Phase.GetHashCode();
        }



        /// <summary>
        /// Creates a copy of the item
        /// </summary>
        /// <returns>The copy</returns>
        public GffItem Copy()
        {
            // The copy gets new attribute storage built from the current pairs. LineIndex is
            // copied separately, because the constructor does not take it.
            return new GffItem(MapName, Source, Type, Start, End,
                Score, Strand, Phase, GetAttributes())
            { LineIndex = LineIndex };
        }


        /// <summary>
        /// Creates a GFF item from a GFF line.
        /// </summary>
        /// <param name="line">The line.</param>
        public static GffItem CreateGffFromLine(ByteString line)
        {
            PosLenLink[] columns = SplitToColumns(line);

            PosLenLink mapName;
            PosLenLink source;
            PosLenLink type;
            int start;
            int end;
            double? score;
            StrandType strand;
            FrameMode phase;
            ParseColumns07(columns, out mapName, out source, out type, out start, out end, out score, out strand, out phase);

            // The attributes are passed as null and parsed in the next step, so SetAttributes does
            // not run twice.
            GffItem result = new GffItem(mapName, source, type, start, end, score, strand, phase, (IEnumerable<KeyValuePair<PosLenLink, PosLenLink>>)null);
            result.ParseAttributes(columns[8]);
            return result;
        }

        /// <summary>
        /// Spllits a GFF line into the 9 columns
        /// </summary>
        /// <param name="line">The line</param>
        /// <returns>An arrary with 9 PolLenLinks</returns>
        /// <remarks>
        /// We are only splitting those ranges of the data containing the column's data. PosLenLinks are an indirection keeping references to the split line
        /// </remarks>
        protected static PosLenLink[] SplitToColumns(ByteString line)
        {
            PosLenLink[] columnsData = new PosLenLink[N_GFF_COLUMNS];

            int colCount = 0;
            bool found9th = false;
            int pos = 0;

            while (colCount < N_GFF_COLUMNS)
            {
                // Each separator ends one column. The ninth column is the rest of the line, taken
                // when no further tab is found.
                int pos2 = line.IndexOf(COLUMN_SEPARATOR, pos);
                if (pos2 == -1)
                {
                    columnsData[colCount++] = new PosLenLink(line, new PosLen(pos, line.Length - pos));
                    found9th = true;
                    break;
                }

                columnsData[colCount++] = new PosLenLink(line, new PosLen(pos, pos2 - pos));
                pos = pos2 + 1;
            }

            // Too few tabs throws this exception. Extra tabs also throw, because the loop stops at
            // nine columns before it reaches the end of the line, so found9th stays false.
            if (colCount < N_GFF_COLUMNS || !found9th)
                throw new FormatException(string.Format("The GFF line does not have {0} columns delimited by TAB", N_GFF_COLUMNS));

            return columnsData;
        }

        /// <summary>
        /// Parses the first 8 columns of a GFF line (the 9th are the attributes)
        /// </summary>
        /// <param name="columns">The columns as byte->string helper objects</param>
        /// <param name="mapName">Out: The map name</param>
        /// <param name="source">Out: The source</param>
        /// <param name="type">Out: The feature type</param>
        /// <param name="start">Out: The start</param>
        /// <param name="end">Out: The end</param>
        /// <param name="score">Out: The score</param>
        /// <param name="strand">Out: The strand</param>
        /// <param name="phase">Out: The frame/phase</param>
        protected static void ParseColumns07(PosLenLink[] columns, out PosLenLink mapName, out PosLenLink source, out PosLenLink type, out int start, out int end, out double? score, out StrandType strand, out FrameMode phase)
        {
            mapName = columns[0];
            source = columns[1];
            type = columns[2];
            // Start and End are parsed as integers and are not checked to be in order.
            start = columns[3].ToInt32(true);
            end = columns[4].ToInt32(true);

            score = null;
            // A score of "." gives null. A score that fails to parse also gives null and throws
            // nothing, so bad scores are lost without notice.
            if (columns[5].PosLen.Length == 1 && columns[5][0] == '.')
            {
                score = null;
            }
            else if (columns[5].PosLen.Length >= 1 && double.TryParse(columns[5].ToString(), out var scoreValue))
            {
                score = scoreValue;
            }

            strand = StrandType.Unknown;
            // A strand column longer than one byte stays Unknown. "." alone maps to NotStranded.
            if (columns[6].PosLen.Length == 1)
            {
                byte strandChar = columns[6][0];
                if (strandChar == '+')
                {
                    strand = StrandType.Positive;
                }
                else if (strandChar == '-')
                {
                    strand = StrandType.Negative;
                }
                else if (strandChar == '.')
                {
                    strand = StrandType.NotStranded;
                }
            }

            phase = FrameMode.OffFrame;
            // Any phase column other than a single '0', '1' or '2' gives OffFrame, and this
            // includes ".".
            if (columns[7].PosLen.Length == 1)
            {
                var phaseChar = columns[7][0];
                if (phaseChar == '0')
                {
                    phase = FrameMode.InFrame;
                }
                else if (phaseChar == '1')
                {
                    phase = FrameMode.Offset1;
                }
                else if (phaseChar == '2')
                {
                    phase = FrameMode.Offset2;
                }
            }
        }


        /// <summary>
        /// Parses the attributes (9th column of a GFF line)
        /// </summary>
        /// <param name="column8">The 9th column (index 8) as byte->string helper object</param>
        protected virtual void ParseAttributes(PosLenLink column8)
        {
            // These tables are lookups indexed by byte value. Only the marked byte is trimmed from
            // each end.
            bool[] trimWs = new bool[256];
            trimWs[32] = true; // 32: Space
            bool[] trimDubleQuote = new bool[256];
            trimDubleQuote[34] = true; // 34: "(dublequote)

            bool multiValueModified = false;
            var attributeEntries = new Dictionary<PosLenLink, PosLenLink>(4);   // initial capacity 4 (performance: assuming 4 is the most common number of attributes)

            int pos = column8.PosLen.Pos;
            int end = pos + column8.PosLen.Length;
            while (pos < end)
            {
                // Find a key value pair (separated by semicolons)
                int pos2 = column8.Data.IndexOf(ATTRIBUTE_SEPARATOR, pos, end - 1);
                if (pos2 == -1)
                {
                    pos2 = end;
                }

                PosLen keyValuePair = new PosLen(pos, pos2 - pos);

                pos = pos2 + 1; // Setup for next iteration of this while loop

                // Split by the equal sign
                int splitPos = column8.Data.IndexOf(ATTRIBUTE_KEYVALUE_SEPARATOR, keyValuePair.Pos, keyValuePair.Pos + keyValuePair.Length - 1) - keyValuePair.Pos;
                // A pair with no '=' or with '=' at index 0 (an empty key) is dropped without
                // notice. Empty segments, such as the one after a trailing ';', are dropped the
                // same way.
                if (splitPos >= 1)   // We need at least one byte. Therefore splitting at position 0 is not allowed.
                {
                    PosLenLink key = new PosLenLink(column8.Data, new PosLen(keyValuePair.Pos, splitPos)).Trim(trimWs);
                    // Only double quotes are trimmed from values. Spaces are trimmed only from
                    // keys, so "ID= x" keeps its leading space.
                    PosLenLink value = new PosLenLink(column8.Data, new PosLen(keyValuePair.Pos + splitPos + 1, keyValuePair.Length - splitPos - 1)).Trim(trimDubleQuote);

                    if (attributeEntries.TryGetValue(key, out PosLenLink existingValue))
                    {
                        multiValueModified = true;     // IF a key is appearing multiple times in col 9 we have to merge them to one. Therefore the method has to build a new string
                        // A repeated key is merged into one comma-separated value. For example
                        // "Parent=a;Parent=b" is stored as Parent "a,b".
                        attributeEntries[key] = new PosLenLink((string)existingValue + "," + (string)value);
                    }
                    else
                    {
                        attributeEntries.Add(key, value);
                    }
                }
            }

            if (multiValueModified == true)
            {
                // A merged value is a new string that lives outside the line's buffer, so the
                // whole attribute string has to be rebuilt. Otherwise the slices made by
                // CreateAttributeArray would point into the wrong data.
                CreateAttributesAndBuildNewString(attributeEntries);
            }
            else
            {
                CreateAttributeArray(attributeEntries);
            }
            UpdateIdAndParents();
        }


        /// <summary>
        /// Converts attributes into a string
        /// </summary>
        /// <returns>The string</returns>
        /// <remarks>The attribute values are URL encoded</remarks>
        protected virtual string AttributesToString()
        {
            StringBuilder attrStrBuilder = new StringBuilder();
            int overallCount = keyValueAttributesArray.Length / 2;
            for (int pos = 0; pos < overallCount; ++pos)
            {
                if (pos > 0)
                {
                    attrStrBuilder.Append(ATTRIBUTE_SEPARATOR);
                }
                attrStrBuilder.Append((string)new PosLenLink(attributesByteString, keyValueAttributesArray[pos * 2]));
                attrStrBuilder.Append(ATTRIBUTE_KEYVALUE_SEPARATOR);
                PosLenLink value = new PosLenLink(attributesByteString, keyValueAttributesArray[pos * 2 + 1]);
                // Values are stored in encoded form, so only values that still contain ';' or '='
                // are URL encoded when written. Keys are written as they are stored.
                if (value.IndexOf(ATTRIBUTE_SEPARATOR) != -1 || value.IndexOf(ATTRIBUTE_KEYVALUE_SEPARATOR) != -1)
                {
                    attrStrBuilder.Append(HttpUtility.UrlEncode((string)value));
                }
                else
                {
                    attrStrBuilder.Append((string)value);
                }
            }
            return attrStrBuilder.ToString();
        }


        /// <summary>
        /// Updates the dedicated Id and Parent properties (as defined by the GFF specification) from ID and Parent attributes
        /// </summary>
        protected virtual void UpdateIdAndParents()
        {
            TryGetAttribute(ATTR_ID, out PosLenLink id);
            // When there is no ID attribute, Id is the default PosLenLink.
            Id = id;

            // Parent values are split on ',', so "Parent=a,b" gives two parents. A missing Parent
            // attribute gives an empty array rather than null.
            Parents = TryGetAttribute(ATTR_PARENT, out PosLenLink parent)
                ? parent.Split(MULTI_PARENT_SEPARATOR).ToArray()
                : new PosLenLink[0];
        }



        #region Static Fields

        /// <summary>
        ///  The LineIndex attribute (used in attribute keys)
        /// </summary>
        public static readonly PosLenLink ATTR_LINE_INDEX = new PosLenLink("LineIndex");

        //The Type string cashed for better performance
        protected static readonly ByteString TERM_GENE_BS = new ByteString(TERM_GENE);
        protected static readonly ByteString TERM_GENE_SO_BS = new ByteString(TERM_GENE_SO);

        protected static readonly ByteString TERM_EXON_BS = new ByteString(TERM_EXON);
        protected static readonly ByteString TERM_EXON_SO_BS = new ByteString(TERM_EXON_SO);

        protected static readonly ByteString TERM_CDS_BS = new ByteString(TERM_CDS);
        protected static readonly ByteString TERM_CDS_SO_BS = new ByteString(TERM_CDS_SO);

        protected static readonly ByteString TERM_UTR5_BS = new ByteString(TERM_UTR5);
        protected static readonly ByteString TERM_UTR5_SO_BS = new ByteString(TERM_UTR5_SO);

        protected static readonly ByteString TERM_UTR3_BS = new ByteString(TERM_UTR3);
        protected static readonly ByteString TERM_UTR3_SO_BS = new ByteString(TERM_UTR3_SO);

        #endregion
    }
}
