/*
 * Describes qualifiers, the named fields read from imported files, and parses their definitions.
 * QualifierNameFactory.Parse takes a key such as "Gff.gene:locus_tag" plus a value array. The
 * array becomes a QualifierInfo (name, label, data type, format). The part after the dot is read,
 * by source type, into a Text, Excel, Gff, Vcf or FeatureTable QualifierName that ties that info
 * to a place in the file. QualifierInfo instances are equal by Name alone, while QualifierName
 * equality needs the very same Info instance. QualifierConversion parses "New." definitions that
 * derive one qualifier from another through a regex capture group.
 */
using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Qualara.Common;
using Qualara.Db;
using Qualara.Exceptions;
using NorveRel.Common;
using JetBrains.Annotations;

namespace NorveRel.CommonModels
{
    /// <summary>
    /// Holds information about a single qualifier (i.e., a field that we are interested in) 
    /// from an alignment data or other source
    /// </summary>
    public class QualifierInfo : IEquatable<QualifierInfo>, ICloneable
    {
        /// <summary>
        /// Stores the values as given, without checks. DataType may be any Type here, though
        /// ParseDataType and TranslateDataTypeToDBCompatibleString handle only double, long, int
        /// and string.
        /// </summary>
        public QualifierInfo(string name, string displayName, Type type, string format = null)
        {
            Name = name;
            Label = displayName;
            DataType = type;
            ValueFormat = format;
        }

        /// <summary>
        /// The name doubles as the label and the type is string, as used by
        /// GffQualifierName.ParseFromAttributeName.
        /// </summary>
        public QualifierInfo(string name): this(name,name,typeof(string))
        {
            
        }

        public Boolean IsVisible { get; set; }

        public string Name { get; set; }
        public string Label { get; set; }

        /// <summary>
        /// Optional; when set, its Name replaces the attribute key in GffQualifierName.NameToSave.
        /// </summary>
        [CanBeNull] public QualifierConversion Conversion;

        public Type DataType { get; set; }

        public String ValueFormat { get; set; }
        
        /// <summary>
        /// Used to decide whether to show this qualifier column first, in the gray columns.
        /// </summary>
        public Boolean IsShownFirst { get; set; }

        public QualifierTables? QualifierType { get; set; }

        /// <summary>
        /// Chains through the one-argument constructor, so Name and Label start null and DataType
        /// is string.
        /// </summary>
        public QualifierInfo():this(null)
        {
        }

        /// <summary>
        /// Hashes Name only, matching Equals. A null Name hashes to 0, and infos that differ only
        /// in label, type or format hash alike and compare equal.
        /// </summary>
        public override int GetHashCode()
        {
            return Name?.GetHashCode() ?? 0;
        }

        /// <summary>
        /// Any object that is not a QualifierInfo becomes null through the as cast and compares
        /// unequal.
        /// </summary>
        public override bool Equals([CanBeNull] object other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            return Equals(other as QualifierInfo);
        }

        public bool Equals([CanBeNull] QualifierInfo other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            return Name == other.Name;
        }

        /// <summary>
        /// Creates a shallow copy of this qualifier info
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // Reference members such as Conversion and DataType are shared between the copy and
            // the original.
            return MemberwiseClone();
        }

        /// <summary>
        /// For example, Name "score", Label "Bit score", DataType double and format "F2" give
        /// "score(Bit score) System.Double:F2". The ":format" part is left off when ValueFormat is
        /// null or empty.
        /// </summary>
        public override string ToString()
        {
            var result = $"{Name}({Label}) {DataType}";
            if (!string.IsNullOrEmpty(ValueFormat)) result += $":{ValueFormat}";
            return result;
        }

        /// <summary>
        /// Populates a qualifier name
        /// </summary>
        /// <param name="array">array of strings, each one populate one member of QualifierInfo, except the last one that is ignored (do not need it)</param>
        /// <returns></returns>
        public static QualifierInfo Parse(string[] array)
        {
            // A null or empty array is rejected; every element after the first is optional.
            if ((array == null) || array.Length == 0)
                throw new System.FormatException("Cannot parse qualifier info: nothing to parse.");
            int size = array.Length;

            // The first element is "name" or "name:label". With more colons, parts after the
            // second are dropped, so "a:b:c" gives name "a" and label "b".
            var parts = array[0].Split(new char[] { ':' });
            var name = parts[0];
            var shownName = parts.Length > 1 ? parts[1] : parts[0];
            var type = typeof(string);
            String format = null;

            // Without a second element the type stays string.
            if (size > 1)
                type = ParseDataType(array[1]);

            // A third element becomes the value format. QualifierNameFactory allows a fourth
            // element, but it is not read here.
            if (size > 2) format = array[2];

            return new QualifierInfo(name, shownName, type, format);
        }


        public static Type ParseDataType(string dataType)
        {
            // Matching is case-insensitive through ToLower, so "Double" and "INTEGER" work. A null
            // or unknown name falls to the FormatException.
            switch (dataType?.ToLower())
            {
                case "double":
                    return typeof(Double);
                case "long":
                    return typeof(long);
                case "int":
                case "integer":
                    return typeof(int);
                case "string":
                    return typeof(string);
                default:
                    throw new FormatException("Cannot parse qualifier data type:" + dataType + ". Use one of 'String','Double','Integer','Long'");
            }
        }

        /// <summary>
        /// Maps back to lower-case names that ParseDataType accepts, so parsing the result yields
        /// the same Type. Any other type raises QualaraException.
        /// </summary>
        public static String TranslateDataTypeToDBCompatibleString(Type dataType)
        {
            if (dataType == typeof(double)) return "double";
            if (dataType == typeof(string)) return "string";
            if (dataType == typeof(int)) return "int";
            if (dataType == typeof(long)) return "long";
            throw new QualaraException("Can't translate data type '" + dataType.Name + "' into shorthand sql string");

        }
    }

    /// <summary>
    /// This class holds the name with which a qualifier will be stored
    /// as well as the format of the expression used to capture it from
    /// a text file.For example, gene:ID
    /// </summary>
    /// <seealso cref="QualifierInfo" />
    /// 
    public class QualifierName
    {

        /// <summary>
        /// Links this location to what is captured there; the base ToString and NameToSave read it
        /// without a null check.
        /// </summary>
        public QualifierInfo Info { get; set; }
        
        /// <summary>
        /// Compares Info by reference, not by QualifierInfo.Equals, and ignores subclass fields.
        /// Two names sharing one Info instance are therefore equal even with different column
        /// indexes, while separately parsed infos with the same Name are not.
        /// </summary>
        public bool Equals([CanBeNull] QualifierName other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            return ReferenceEquals(Info, other.Info);
        }

        public override bool Equals([CanBeNull] object other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            return Equals(other as QualifierName);
        }

        /// <summary>
        /// Uses Info's Name-based hash, which stays consistent with Equals because reference-equal
        /// infos always hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return Info?.GetHashCode() ?? 0;
        }

        public override string ToString()
        {
            return Info.ToString();
        }

        /// <summary>
        /// These defaults return empty strings, and NameToSave returns the Info name; each subclass
        /// overrides the ones its file format uses.
        /// </summary>
        public virtual string Category => "";

        public virtual string AttributeName => "";

        public virtual string NameToSave => Info.Name;

        public virtual string NameInFile => "";

    }

    /// <summary>
    /// ColumnIndex is the integer after the dot in the factory key, e.g. "Text.4" gives 4.
    /// </summary>
    public class TextQualifierName : QualifierName
    {
        public Int32 ColumnIndex { get; set; }

        public override string ToString()
        {
            return $"{base.ToString()}, ColumnIndex={ColumnIndex}";
        }
    }
    /// <summary>
    /// SheetName and ColumnIndex come from a "sheet$column" key, so "Excel.Results$3" gives sheet
    /// "Results" and column 3.
    /// </summary>
    public class ExcelQualifierName : TextQualifierName
    {
        public string SheetName { get; set; }

    }

    /// <summary>
    /// The whole part after the dot becomes Key, which is also reported as AttributeName.
    /// </summary>
    public class VcfQualifierName : QualifierName
    {
        public string Key { get; set; }
        public override string AttributeName => Key;
    }

    /// <summary>
    /// AttributeKeyOrGffType is the attribute key, or the literal "GffType" for the feature type.
    /// AttributeItemName is the optional category written before a colon.
    /// </summary>
    public class GffQualifierName : QualifierName
    {
        public string AttributeKeyOrGffType { get; set; }

        public string AttributeItemName { get; set; }


        /// <summary>
        /// This is used to get a shortcut method of refering to the value of the complete GFF 'type' string, e.g. 'gene'. The standard way to refer to this in the import file would be 'Column3' (or Attribute0), but it doesn't work for some readers.
        /// This string will have to replace GffType in the import file.
        /// </summary>
        public bool IsGffType => AttributeKeyOrGffType == "GffType";

        public override string Category => this.AttributeItemName;
        public override string AttributeName => AttributeKeyOrGffType;
        /// <summary>
        /// A conversion's new name wins over the attribute key; Info and Conversion may both be
        /// null here.
        /// </summary>
        public override string NameToSave => Info?.Conversion?.Name ?? AttributeKeyOrGffType;
        public override string NameInFile => AttributeKeyOrGffType;

        /// <summary>
        /// Requires the same Info instance through base.Equals, plus equal key and item-name
        /// strings.
        /// </summary>
        public bool Equals([CanBeNull] GffQualifierName other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            return
                base.Equals(other) &&
                this.AttributeKeyOrGffType == other.AttributeKeyOrGffType &&
                this.AttributeItemName == other.AttributeItemName;
        }

        /// <summary>
        /// Only another GffQualifierName can compare equal here; other types become null through
        /// the as cast.
        /// </summary>
        public override bool Equals([CanBeNull] object other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            return Equals(other as GffQualifierName);
        }

        /// <summary>
        /// XORs the base hash with the two string hashes, with null strings adding 0, so equal
        /// objects hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode() ^
                   (AttributeKeyOrGffType?.GetHashCode() ?? 0) ^
                   (AttributeItemName?.GetHashCode() ?? 0);
        }

        /// <summary>
        /// The base text is followed by Key= and the quoted key, prefixed by the item name and a
        /// colon when one is set, e.g. gene:locus_tag.
        /// </summary>
        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append(base.ToString());
            sb.Append("\", Key=\"");
            if (!string.IsNullOrEmpty(this.AttributeItemName))
            {
                sb.Append(this.AttributeItemName);
                sb.Append(":");
            }

            sb.Append(this.AttributeKeyOrGffType);
            sb.Append("\"");
            return sb.ToString();
        }


        /// <summary>
        /// Builds a plain string qualifier whose name and label are the key. For example,
        /// "gene:locus_tag" yields key "locus_tag", item name "gene" and an Info named "locus_tag".
        /// </summary>
        public static GffQualifierName ParseFromAttributeName(string attributeString)
        {
            ParseKeyAndItemNameFromAttributeName(attributeString, out string attributeKey, out string category);
            return new GffQualifierName
            {
                AttributeKeyOrGffType = attributeKey,
                AttributeItemName = category,
                Info = 
                    new QualifierInfo(attributeKey)
            };

        }

        /// <summary>
        /// Without a colon, the whole string is the key and category stays null. Exactly one colon
        /// splits it into category and key, and empty parts are allowed (":x" gives category "").
        /// Two or more colons throw ArgumentException.
        /// </summary>
        public static void ParseKeyAndItemNameFromAttributeName(string attributeString, out string attributeKey, out string category)
        {
            category = null;
            attributeKey = attributeString;
            if (attributeString.Contains(":"))
            {
                var parts = attributeString.Split(new char[] { ':' });
                if (parts.Length != 2)
                    throw new ArgumentException(
                        $"GffQualifier '{attributeString}' is wrongly formatted. Should be something like 'gene:locus_tag'",
                        nameof(attributeString));
                category = parts[0];
                attributeKey = parts[1];
            }
        }
    }

    /// <summary>
    /// FeatureKey serves as Category and QualifierKey as AttributeName; NameToSave and NameInFile
    /// keep the base behaviour.
    /// </summary>
    public class FeatureTableQualifierName : QualifierName
    {
        public string FeatureKey { get; set; }
        public string QualifierKey { get; set; }

        public override string Category => FeatureKey;
        public override string AttributeName => QualifierKey;
    }

    public static class QualifierNameFactory
    {
        /// <summary>
        /// Parse a Qualifier ("New.bitScore") with the contents of its QualifierInfo ("TextQualifier.bitScore=19 $ Double,-1,0")
        /// </summary>
        /// <param name="qualifierNameType">Which type of qualifier?</param>
        /// <param name="qualiferNameString">The name string (e.g. gene.locus_tag)</param>
        /// <param name="qualifierInfoArray">Array of qualifier info parameters</param>
        /// <returns>A parsed Qualifier</returns>
        public static QualifierName Parse(QualifierNameType qualifierNameType, [NotNull] string qualiferNameString, [NotNull] string[] qualifierInfoArray)
        {
            // These argument checks sit outside the try block, so they surface as
            // ArgumentNullException or ArgumentException rather than QualaraException.
            if (string.IsNullOrEmpty(qualiferNameString)) throw new ArgumentNullException(nameof(qualiferNameString));
            if (qualifierInfoArray == null) throw new ArgumentNullException("qualifierInfoArray");
            if (!qualifierInfoArray.Any()) throw new ArgumentException("Qualifier capture instruction for " + qualiferNameString + " is empty");

            // Splits on every dot and trims quotes and whitespace from each piece, so " Gff .
            // gene:ID " yields "Gff" and "gene:ID". Only the second piece is used below.
            var columns = qualiferNameString.Split(new char[] { '.' })
                                .Select(x => x.Trim('"', ' ', '\t', '\n', '\v', '\f', '\r')).ToArray();

            // Exactly one dot is allowed, so an inner name that itself contains a dot is rejected.
            if (columns.Length != 2)
                throw new ArgumentException("QualifierNameKey (*Qualifier.qualifierNameKey=qualifierInfo) is wrongly formatted. It should contain a dot symbol (.)", nameof(qualiferNameString));
            // At most four info parts are accepted, though QualifierInfo.Parse reads only the
            // first three.
            if (qualifierInfoArray.Length > 4)
                throw new ArgumentException("QualifierInfo (*Qualifier.qualifierNameKey=qualifierInfo) is wrongly formatted. It cannot contain more than 4 parts", nameof(qualifierInfoArray));

            try
            {
                var qualifierInfo = QualifierInfo.Parse(qualifierInfoArray);
                var innerQualifierName = columns[1];

                switch (qualifierNameType)
                {
                    // Unlisted enum values also take the text path, so the inner name must be an
                    // integer. Non-numeric text throws from Int32.Parse and is wrapped below.
                    case QualifierNameType.Text:
                    default:
                        var columnIndex = Int32.Parse(innerQualifierName);
                        return new TextQualifierName()
                        {
                            ColumnIndex = columnIndex,
                            Info = qualifierInfo
                        };
                    case QualifierNameType.Excel:
                        // Splits on '$' and requires exactly two parts, sheet name then column.
                        var excelCols = innerQualifierName.Split(new char[] { '$' });
                        if (excelCols.Length != 2)
                            throw new ArgumentException("QualifierInfo (*Qualifier.SheetName:ColumnIndex) is wrongly formatted.", nameof(qualiferNameString));
                        var sheetName = excelCols[0];
                        // int.TryParse accepts any integer text here.
                        if (!int.TryParse(excelCols[1], out var intIndex))
                            throw new ArgumentException("ColumnIndex (*Qualifier.SheetName:ColumnIndex) is not a positive integer.", nameof(qualiferNameString));

                        return new ExcelQualifierName()
                        {
                            SheetName = sheetName,
                            ColumnIndex = intIndex,
                            Info = qualifierInfo
                        };
                    case QualifierNameType.Gff:
                        // Applies the same colon rules as ParseFromAttributeName, but the Info
                        // comes from the value array instead of the key.
                        GffQualifierName.ParseKeyAndItemNameFromAttributeName(innerQualifierName, out string attributeKey, out string category);
                        return new GffQualifierName
                        {
                            AttributeKeyOrGffType = attributeKey,
                            AttributeItemName = category,
                            Info = qualifierInfo
                        };
                    // The inner name is taken whole as the key, colons included.
                    case QualifierNameType.Vcf:
                        return new VcfQualifierName
                        {
                            Key = innerQualifierName,
                            Info = qualifierInfo
                        };
                    case QualifierNameType.FeatureTable:
                        // Requires exactly one colon. For example, "FeatureTable.CDS:product"
                        // gives feature key "CDS" and qualifier key "product".
                        var ftCols = innerQualifierName.Split(new char[] { ':' });
                        if (ftCols.Length != 2) throw new ArgumentException($"Qualifier name '{qualiferNameString}' is wrongly formatted. Expected type:name", nameof(qualiferNameString));
                        var featureKey = ftCols[0];
                        var qualifierKey = ftCols[1];
                        return new FeatureTableQualifierName
                        {
                            FeatureKey = featureKey,
                            QualifierKey = qualifierKey,
                            Info = qualifierInfo
                        };
                }
            }
            catch (Exception e)
            {
                // Every failure inside the try, including the ArgumentExceptions thrown above, is
                // rethrown as QualaraException with the original as its inner exception.
                throw new QualaraException($"Qualifier name '{qualiferNameString}' is wrongly formatted.", e);
            }
        }
    }



    /// <summary>
    /// Holds information about how to convert qualifier values into something else.
    /// Used when parsing a text file and at charting time
    /// </summary>
    public class QualifierConversion
    {

        /// <summary>
        /// Required prefix of the new qualifier's name, matched case-sensitively.
        /// </summary>
        public const string NEW_PREFIX = "New.";
        /// <summary>
        /// Null when no regex was given; otherwise the constructor has checked that it holds at
        /// least one capture group.
        /// </summary>
        public readonly Regex ConversionRegex;
        public readonly string FeatureKey;

        public string Name { get; set; }
        public string OrigQualName { get; set; }

        /// <summary>
        /// newname is "New.name". oldname is either a string "feature:oldname,regex", or an array
        /// whose first element holds "feature:oldname" and whose second element, if any, holds the
        /// regex.
        /// </summary>
        public QualifierConversion(string newname, object oldname)
        {
            try
            {
                if (newname.StartsWith(NEW_PREFIX))
                {
                    // Strips the prefix and surrounding spaces, so "New. geneId" gives Name
                    // "geneId".
                    Name = newname.Substring(NEW_PREFIX.Length).Trim();
                }
                else
                {
                    throw new QualaraException("New Qualifier should start with New.");
                }

                if (oldname is string s)
                {
                    // The first column returned by QuoteRemover.Parse is the source name, and a
                    // second one, when present, is the regex. For example, "gene:locus_tag,(\d+)"
                    // gives FeatureKey "gene", OrigQualName "locus_tag" and regex (\d+).
                    var columns = QuoteRemover.Parse(s, ',');
                    OrigQualName = columns[0];
                    ConversionRegex = (columns.Count > 1) ? new Regex(columns[1], RegexOptions.Compiled) : null;

                    var ncolumns = OrigQualName.Split(':');
                    // Without exactly one colon, FeatureKey stays null and the check below fails.
                    // With one, OrigQualName keeps only the part after the colon.
                    if (ncolumns.Length == 2)
                    {
                        FeatureKey = ncolumns[0];
                        OrigQualName = ncolumns[1];
                    }
                }
                else if (oldname is string[] sList)
                {
                    // Only the first column of the first element is read for the names;
                    // OrigQualName is set only when it has exactly one colon.
                    var ncolumns = QuoteRemover.Parse(sList[0], ',')[0].Split(':');
                    if (ncolumns.Length == 2)
                    {
                        FeatureKey = ncolumns[0];
                        OrigQualName = ncolumns[1];
                    }

                    // The second element, taken whole, is the regex; any further elements are
                    // ignored.
                    if (sList.Length > 1)
                    {
                        ConversionRegex = new Regex(sList[1], RegexOptions.Compiled);
                    }
                }


                // Also reached when oldname is neither a string nor a string array, since neither
                // branch then sets FeatureKey.
                if (FeatureKey == null)
                    throw new QualaraException(string.Format("New qualifier ({0}) should have the type prefix for the source qualifier, such as 'gene:' or 'mRNA:'", oldname));

                // GetGroupNumbers always includes group 0, so a length of 1 means no capture
                // group: "\d+" gives [0] and fails, while "(\d+)" gives [0, 1] and passes. With no
                // regex, the lifted comparison against null is false and nothing is thrown.
                if (ConversionRegex?.GetGroupNumbers().Length <= 1)
                    throw new QualaraException(string.Format("The regular expression {0} for new qualifier must have a capture group, e.g., (.+)", ConversionRegex));
            }
            catch (Exception ex)
            {
                // Any failure here, including its own QualaraExceptions and a null newname, is
                // rethrown with the usage hint and the inner exception's FullMessage text. The
                // inner exception itself is not attached.
                throw new QualaraException(
                    "Cannot parse info on new qualifier. It should be New.newqualname=qualtype:oldqualname,regex. " +
                    ex.FullMessage());
            }
        }
    }
}
