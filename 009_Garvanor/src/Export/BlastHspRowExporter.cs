/*
 * Turns a list of BLAST HSP results into export rows, one row per HSP, through the IRowExporter
 * contract. Columns are declared as static properties. GetFixedColumns and GetDynamicColumns offer
 * them, and GetRows maps each requested column to a value function built by BuildColumnGetters.
 * BASIC fields and the three raw alignment lines are read through OGNL expressions cached per
 * instance; the gap-free lines, the combined alignment, the genome sequence and the row key are
 * computed locally. Hsps must be set before any row, count or dynamic-column call, and
 * SequenceStore must be set before the genome sequence column is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Qualara.Blast;
using Qualara.Db;
using Qualara.Db.Factory;
using Qualara.OGNL;
using Qualara.Threading;
using NorveRel.Blast;
using NorveRel.CommonModels;
using NorveRel.Export;
using NorveRel.Sequence;

namespace Garvanor.Export
{
    using Blast = Qualara.Blast.Blast;

    public class BlastHspRowExporter : IRowExporter
    {
        /// <summary>
        /// Names of columns that have no matching HSP property; BuildColumnGetters computes their
        /// values itself instead of using OGNL.
        /// </summary>
        public const string TOP_NO_GAPS = "TopNoGaps";
        public const string BOTTOM_NO_GAPS = "BottomNoGaps";
        public const string ALIGNMENT = "Alignment";
        public const string GENOME_SEQ = "GenomeSequence";
        /// <summary>
        /// Cache of OGNL expressions keyed by column name. It is filled lazily, shared by every
        /// BuildColumnGetters call on this instance, and only touched while holding a lock on this
        /// dictionary.
        /// </summary>
        private readonly IDictionary<string, OgnlExpression> getters;
        public SequenceStore SequenceStore { get; set; }
        public IList<BlastHspResult> Hsps { get; set; }
        public Blast.BlastTypes? BlastType { get; set; }
        public IQualaraDbFactory QualaraDbFactory { get; set; }

        /// <summary>
        /// Built by reflection from each public static IExportDataColumn property whose name ends
        /// in _FIELD, so a new column property is included only if it keeps that suffix. Each
        /// property getter builds a new ExportDataColumn, so this list holds its own instances,
        /// taken once at type initialization.
        /// </summary>
        public static readonly IList<IExportDataColumn> ALL_COLUMNS = typeof(BlastHspRowExporter).GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
            .Where(p => p.PropertyType == typeof(IExportDataColumn) && p.Name.EndsWith("_FIELD"))
            .Select(p => (IExportDataColumn)p.GetValue(null))
            .ToList();

        /// <summary>
        /// Row key column; its values are BlastHspExportKey objects made in BuildColumnGetters.
        /// </summary>
        public static IExportDataColumn ID_FIELD
        {
            get { return new ExportDataColumn("Id", ExportDataColumnCategory.BASIC, typeof(CompositeExportRowKey), false, false); }
        }

        /// <summary>
        /// For OGNL-read columns the Name is used as a property path on BlastHspResult, so it must
        /// match a property of that type; DisplayName is only the label users see.
        /// </summary>
        public static IExportDataColumn QUERY_FIELD
        {
            get { return new ExportDataColumn("QueryName", ExportDataColumnCategory.BASIC, typeof(string)) {DisplayName = "Query Name"}; }
        }

        public static IExportDataColumn QUERY_LENGTH_FIELD
        {
            get { return new ExportDataColumn("QueryLength", ExportDataColumnCategory.BASIC, typeof(int?)){DisplayName = "Query Length"}; } 
        }

        public static IExportDataColumn GENE_NAME_FIELD
        {
            get { return new ExportDataColumn("SubjectName", ExportDataColumnCategory.BASIC, typeof(string)){DisplayName="Gene ID"}; }
        }
        
        public static IExportDataColumn ANNOT_ID_FIELD
        {
            get { return new ExportDataColumn("AnnotId", ExportDataColumnCategory.BASIC, typeof(NumId)){DisplayName="Annot ID"}; }
        }

        public static IExportDataColumn PCT_IDENTITY_FIELD
        {
            get { return new ExportDataColumn("PercentIdentity", ExportDataColumnCategory.BASIC, typeof(double)){DisplayName="Identity"}; }
        }

        public static IExportDataColumn GENOME_START_FIELD
        {
            get { return new ExportDataColumn("SubjectStart1", ExportDataColumnCategory.BASIC, typeof(int?), true, true) { DisplayName = "Genome Start" }; }
        }

        public static IExportDataColumn GENOME_END_FIELD
        {
            get { return new ExportDataColumn("SubjectEnd1", ExportDataColumnCategory.BASIC, typeof(int?), true, true){ DisplayName = "Genome End" }; }
        }

        public static IExportDataColumn QUERY_START_FIELD
        {
            get { return new ExportDataColumn("QueryStart1", ExportDataColumnCategory.BASIC, typeof(int?), true, true){ DisplayName = "Query Start" }; }
        }

        public static IExportDataColumn QUERY_END_FIELD
        {
            get { return new ExportDataColumn("QueryEnd1", ExportDataColumnCategory.BASIC, typeof(int?), true, true){ DisplayName = "Query End" }; }
        }

        public static IExportDataColumn LENGTH_FIELD
        {
            get { return new ExportDataColumn("Length", ExportDataColumnCategory.BASIC, typeof(int), true, true){ DisplayName = "Length" }; }
        }

        public static IExportDataColumn SCORE_FIELD
        {
            get { return new ExportDataColumn("Score", ExportDataColumnCategory.BASIC, typeof(double?), true, true){ DisplayName = "Score" }; }
        }

        public static IExportDataColumn E_VALUE_FIELD
        {
            get { return new ExportDataColumn("EValue", ExportDataColumnCategory.BASIC, typeof(double?), true, true){ DisplayName = "E-Value" }; }
        }

        public static IExportDataColumn FRAME_FIELD
        {
            get { return new ExportDataColumn("Frame", ExportDataColumnCategory.BASIC, typeof(int?), true, true){ DisplayName = "Frame" }; }
        }

        public static IExportDataColumn ORDER_NO_FIELD
        {
            get { return new ExportDataColumn("OrderNo", ExportDataColumnCategory.BASIC, typeof(int?), true, true){ DisplayName = "Order" }; }
        }

        public static IExportDataColumn TOP_FIELD
        {
            // SEQUENCE columns are not in the BASIC category, so only the three raw
            // alignment lines get OGNL getters. The other SEQUENCE names are computed in
            // BuildColumnGetters.
            get { return new ExportDataColumn("TopAlignmentLine", ExportDataColumnCategory.SEQUENCE, typeof(string), false, false){DisplayName="Query Seq"}; }
        }

        public static IExportDataColumn TOP_NO_GAPS_FIELD
        {
            get { return new ExportDataColumn(TOP_NO_GAPS, ExportDataColumnCategory.SEQUENCE, typeof(string), false, false){DisplayName="Query Seq (no gaps)"}; }
        }

        public static IExportDataColumn MIDDLE_FIELD
        {
            get { return new ExportDataColumn("MiddleAlignmentLine", ExportDataColumnCategory.SEQUENCE, typeof(string), false, false){DisplayName="Alignment Line"}; }
        }

        public static IExportDataColumn BOTTOM_FIELD
        {
            get { return new ExportDataColumn("BottomAlignmentLine", ExportDataColumnCategory.SEQUENCE, typeof(string), false, false){DisplayName="Genome Seq"}; }
        }

        public static IExportDataColumn BOTTOM_NO_GAPS_FIELD
        {
            get { return new ExportDataColumn(BOTTOM_NO_GAPS, ExportDataColumnCategory.SEQUENCE, typeof(string), false, false){DisplayName="Genome Seq (no gaps)"}; }
        }

        public static IExportDataColumn ALIGNMENT_FIELD
        {
            get { return new ExportDataColumn(ALIGNMENT, ExportDataColumnCategory.SEQUENCE, typeof(string), false, false){DisplayName="Full HSP"}; }
        }

        /// <summary>
        /// Offered by neither GetFixedColumns nor GetDynamicColumns, so it is filled only when a
        /// request names it; each read fetches DNA through SequenceStore.
        /// </summary>
        public static IExportDataColumn GENOME_SEQ_FIELD
        {
            get { return new ExportDataColumn(GENOME_SEQ, ExportDataColumnCategory.SEQUENCE, typeof(string), false, false){DisplayName="Full Genome Sequence"}; }
        }

        /// <summary>
        /// Chains to the parameterless constructor first so the getter cache exists before the
        /// inputs are set.
        /// </summary>
        public BlastHspRowExporter(Blast.BlastTypes? blastType, IList<BlastHspResult> hsps, SequenceStore sequenceStore) : this()
        {
            BlastType = blastType;
            Hsps = hsps;
            SequenceStore = sequenceStore;
        }

        public BlastHspRowExporter()
        {
            getters = new Dictionary<string, OgnlExpression>();
        }

        /// <summary>
        /// Offered whatever the HSP data holds; row values follow the request's column order, not
        /// the order of this list.
        /// </summary>
        public ICollection<IExportDataColumn> GetFixedColumns(IExportSourceInfo sourceInfo)
        {
            return new List<IExportDataColumn>
            {
                ID_FIELD,
                QUERY_FIELD,
                RowExporter.MAPSET_NAME_FIELD,
                RowExporter.MAP_NAME_FIELD,
                QUERY_LENGTH_FIELD,
                PCT_IDENTITY_FIELD,
                GENOME_START_FIELD,
                GENOME_END_FIELD,
                QUERY_START_FIELD,
                QUERY_END_FIELD,
                LENGTH_FIELD,
                SCORE_FIELD,
                E_VALUE_FIELD,
                TOP_FIELD,
                TOP_NO_GAPS_FIELD,
                MIDDLE_FIELD,
                BOTTOM_FIELD,
                BOTTOM_NO_GAPS_FIELD,
                ALIGNMENT_FIELD,
                ORDER_NO_FIELD
            };
        }

        /// <summary>
        /// Adds columns only when the data can fill them: annotation id and gene name when at least
        /// one HSP has a valid AnnotId, and frame when at least one HSP has a non-empty Frame. An
        /// empty Hsps list yields no dynamic columns.
        /// </summary>
        public ICollection<IExportDataColumn> GetDynamicColumns(IExportRequest request, ICancellableTask status = null)
        {
            bool hasAnnots = Hsps.Any(h => h.AnnotId.IsValid);
            bool hasFrames = Hsps.Any(h => !string.IsNullOrEmpty(h.Frame));
            var dynaCols = new List<IExportDataColumn>();
            if (hasAnnots)
            {
                dynaCols.Add(ANNOT_ID_FIELD);
                dynaCols.Add(GENE_NAME_FIELD);
            }

            if (hasFrames)
            {
                dynaCols.Add(FRAME_FIELD);
            }

            return dynaCols;
        }

        /// <summary>
        /// Rows are produced lazily, so the getters are built on the first MoveNext. The id column
        /// is forced to index 0 and any copy of it in the request is dropped. A request of [Score,
        /// Id, EValue] therefore yields values in the order Id, Score, EValue.
        /// </summary>
        public IEnumerable<ExportRow> GetRows(IExportRequest request, ICancellableTask status = null)
        {
            var allColumns = new List<IExportDataColumn> {ID_FIELD};
            allColumns.AddRange(request.Columns.Where(c => !Equals(c, ID_FIELD)));

            var columnGetters = BuildColumnGetters(allColumns);

            foreach (var hsp in Hsps)
            {
                var columnValues = new object[columnGetters.Count];
                for (int i = 0; i < columnGetters.Count; i++)
                {
                    columnValues[i] = columnGetters[i](hsp);
                }

                yield return new ExportRow {ColumnValues = columnValues};
            }
        }

        /// <summary>
        /// Returns one value function per column, in the same order as the columns. Id and the
        /// computed-name columns get local functions; every other column uses a cached OGNL getter
        /// if one exists, else GetNull, so an unknown column exports as null rather than throwing.
        /// </summary>
        private IList<Func<BlastHspResult, object>> BuildColumnGetters(List<IExportDataColumn> columns)
        {
            var columnGetters = new List<Func<BlastHspResult, object>>();

            Dictionary<string, OgnlExpression> getterCopy;
            // BASIC columns plus the three raw alignment-line names get expressions; other
            // SEQUENCE columns fall through to the local functions below or to GetNull.
            var getterColumns = columns.Where(c => (Equals(c.Category, ExportDataColumnCategory.BASIC) && !"Id".Equals(c.Name)) || Equals(c.Category, ExportDataColumnCategory.BASIC) || Equals("TopAlignmentLine", c.Name) || Equals("MiddleAlignmentLine", c.Name) || Equals("BottomAlignmentLine", c.Name));
            if (getterColumns.Any())
            {
                // Expressions are added and the cache is copied under the lock, so concurrent
                // calls on one instance never change the dictionary while another reads it. The
                // copy lets the lookups below run without holding the lock.
                lock (getters)
                {
                    foreach (var col in getterColumns)
                    {
                        if (!getters.ContainsKey(col.Name))
                        {
                            getters.Add(col.Name, new OgnlExpression(typeof(BlastHspResult), col.Name));
                        }
                    }

                    getterCopy = new Dictionary<string, OgnlExpression>(getters);
                }
            }
            else
            {
                // No expression is needed, so the shared cache is neither locked nor changed.
                getterCopy = new Dictionary<string, OgnlExpression>();
            }

            foreach (var col in columns)
            {
                if ("Id".Equals(col.Name))
                {
                    // The key wraps the HSP's Id, so rows from HSPs with equal ids get equal keys.
                    columnGetters.Add(h => new BlastHspExportKey(h.Id));
                }
                else if (Equals(col.Name, GENOME_SEQ))
                {
                    columnGetters.Add(GetGenomeSeq);
                }
                else if (Equals(col.Name, TOP_NO_GAPS))
                {
                    columnGetters.Add(h => RemoveGaps(h.TopAlignmentLine));
                }
                else if (Equals(col.Name, BOTTOM_NO_GAPS))
                {
                    columnGetters.Add(h => RemoveGaps(h.BottomAlignmentLine));
                }
                else if (Equals(col.Name, ALIGNMENT))
                {
                    columnGetters.Add(GetAlignment);
                }
                else
                {
                    OgnlExpression getter;
                    if (getterCopy.TryGetValue(col.Name, out getter))
                    {
                        columnGetters.Add(getter.Getter);
                    }
                    else
                    {
                        columnGetters.Add(GetNull);
                    }
                }
            }

            return columnGetters;
        }

        /// <summary>
        /// Removes every character that is not a letter, digit or underscore, so dashes and spaces
        /// go: "AC-G T" becomes "ACGT".
        /// </summary>
        private static readonly Regex RX_NOGAP = new Regex("[^\\w]", RegexOptions.Multiline | RegexOptions.Compiled);
        /// <summary>
        /// Only CR and LF are trimmed from the ends of alignment lines; spaces and other characters
        /// stay.
        /// </summary>
        private static readonly char[] TRIM_CHARS = new char[] {'\r', '\n'};

        /// <summary>
        /// Null or empty input yields an empty string, never null.
        /// </summary>
        private static string RemoveGaps(string alignmentLine)
        {
            if (String.IsNullOrEmpty(alignmentLine))
            {
                return string.Empty;
            }

            return RX_NOGAP.Replace(alignmentLine, string.Empty);
        }

        /// <summary>
        /// Joins the top, middle and bottom lines with "\n" after trimming CR and LF from their
        /// ends. A null line becomes empty, so the result always holds exactly the two joining
        /// newlines, for example "AC-GT\r\n", "|| ||" and "ACTGT" become "AC-GT\n|| ||\nACTGT".
        /// </summary>
        private static object GetAlignment(BlastHspResult arg)
        {
            return SafeTrim(arg.TopAlignmentLine) + "\n" +
                   SafeTrim(arg.MiddleAlignmentLine) + "\n" +
                   SafeTrim(arg.BottomAlignmentLine);
        }

        private static string SafeTrim(string line)
        {
            return !String.IsNullOrEmpty(line)
                ? line.Trim(TRIM_CHARS)
                : string.Empty;
        }

        /// <summary>
        /// Looks up the DNA for the HSP's genome span on the map of its parent's map item, so
        /// Parent, its MapItem and SequenceStore must all be set.
        /// </summary>
        private object GetGenomeSeq(BlastHspResult arg)
        {
            return SequenceStore.GetDnaFragment(arg.Parent.MapItem.MapId, arg.GenomeSpan).Sequence;
        }

        /// <summary>
        /// Value function for any column without a getter, giving a null cell.
        /// </summary>
        private static object GetNull(BlastHspResult arg)
        {
            return null;
        }

        /// <summary>
        /// No names are resolved: the result is always an empty collection.
        /// </summary>
        public ICollection<KeyValuePair<string, object>> ResolveIds(ICollection<string> names, ICancellableTask status = null)
        {
            return new Dictionary<string, object>();
        }

        /// <summary>
        /// Counts every HSP regardless of the request, which matches GetRows yielding exactly one
        /// row per HSP.
        /// </summary>
        public int CountRows(IExportRequest request, ICancellableTask status = null)
        {
            return Hsps.Count;
        }

        public IExportDataColumn GetPrimaryKeyColumn()
        {
            return ID_FIELD;
        }

        public IList<IExportDataColumn> GetAllInternalColumns()
        {
            return new List<IExportDataColumn>
            {
                ANNOT_ID_FIELD
            };
        }

        /// <summary>
        /// Returns null, so no column is named as the mapping column.
        /// </summary>
        public IExportDataColumn GetMappingColumn()
        {
            return null;
        }

        public void Dispose()
        { }
    }

    public class BlastHspExportKey : CompositeExportRowKey, IComparable<BlastHspExportKey>, IEquatable<BlastHspExportKey>
    {
        /// <summary>
        /// Fixed at one key part. The setters of NumberOfKeys and ObjectId discard assigned values,
        /// and ObjectId always returns BlastHspId.
        /// </summary>
        public override int NumberOfKeys { get { return 1; } set { } }
        public override NumId ObjectId { get { return BlastHspId; } set { } }
        public NumId BlastHspId { get; set; }

        public BlastHspExportKey()
        { }

        public BlastHspExportKey(NumId blastHspId)
        {
            BlastHspId = blastHspId;
        }

        /// <summary>
        /// This key sorts after null or after a key of another type, because the result is 1.
        /// </summary>
        public override int CompareTo(CompositeExportRowKey obj)
        {
            var otherKey = obj as BlastHspExportKey;
            if (otherKey == null)
            {
                return 1;
            }

            return CompareTo(otherKey);
        }

        /// <summary>
        /// Orders by the id's magnitude, ignoring sign: -3 sorts before 7, and -5 compares equal to
        /// 5. The argument must not be null.
        /// </summary>
        public int CompareTo(BlastHspExportKey obj)
        {
            return Math.Abs(BlastHspId.Value).CompareTo(Math.Abs(obj.BlastHspId.Value));
        }

        /// <summary>
        /// All three Equals overloads rest on BlastHspId.Equals, which matches GetHashCode hashing
        /// the same id.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            var typedObj = obj as BlastHspExportKey;
            return typedObj != null && Equals(typedObj);
        }

        public override int GetHashCode()
        {
            return BlastHspId.GetHashCode();
        }

        public override string ToString()
        {
            // The doubled braces are literal braces, so the id's string form is printed inside {
            // }.
            return string.Format("{{{0}}}", BlastHspId);
        }

        public override bool Equals(CompositeExportRowKey other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            var typedObj = other as BlastHspExportKey;
            return typedObj != null && Equals(typedObj);
        }

        public bool Equals(BlastHspExportKey obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            return BlastHspId.Equals(obj.BlastHspId);
        }

        /// <summary>
        /// The copy holds the same BlastHspId value.
        /// </summary>
        public override object Clone()
        {
            return new BlastHspExportKey(BlastHspId);
        }
    }

    /// <summary>
    /// Carries a BLAST type and an HSP list together, the same pair taken by the exporter's
    /// three-argument constructor.
    /// </summary>
    public struct BlastHspExportArgs
    {
        public Blast.BlastTypes? BlastType { get; set; }
        public IList<BlastHspResult> Hsps { get; set; }

        public BlastHspExportArgs(Blast.BlastTypes? blastType, IList<BlastHspResult> hsps)
        {
            Hsps = hsps;
            BlastType = blastType;
        }
    }
}
