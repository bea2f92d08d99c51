/*
 * Reads the settings for a QTL import run from an INI control file into one command object, checks
 * them, and later helps split and check the data lines. FromFile builds the object and reads the
 * run, map set, mapping, Study and Qtl sections in turn. It then builds a TextParserInfo holding
 * the delimiter regex, the source-header options, the column indices and the qualifier
 * definitions. The option checks run last because they read ParserInfo. While lines are read,
 * SplitCommaSeparatedLine uses the compiled regex from ParserInfo, and ValidateColumnIndices
 * compares every configured index with the column count of a sample line.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

using Qualara.Common;
using Qualara.Db;
using Qualara.IO;

using NorveRel.Common;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;

namespace NorveRel.Qtl
{
    public sealed class QtlAddCommandInfo : CommandInfoBase
    {
        /// <summary>
        /// Name of the optional section that describes how to find study and map set values in the
        /// source file's own header.
        /// </summary>
        private const string INISECTION_QTLHEADER = "QtlHeader";
        public const string INISECTION_QTL = "Qtl";
        private const string INISECTION_QUALIFIERLINKS = "QualifierLinks";

        private const string KEY_MAPSETFROMSOURCEHEADER = "MapSetFromSourceHeader";
        public const string KEY_STUDY_ID = "StudyId";
        private const string KEY_STUDY_NAME = "StudyName";
        private const string KEY_STUDY_DESCRIPTION = "StudyDescription";
        private const string KEY_STUDY_FROMSOURCEHEADER = "StudyFromSourceHeader";
        private const string KEY_STUDY_TREATMENTNAME = "TreatmentName";
        private const string KEY_STUDY_TREATMENTDESCRIPTION = "TreatmentDescription";
        private const string KEY_SOURCEID = "Origin";
        private const string KEY_FILETYPE = "FileType";
        public const string KEY_TRACKNAME = "TrackName";
        /// <summary>
        /// Any Study key that starts with this prefix becomes a study qualifier; the rest of the
        /// key, trimmed, is the qualifier name.
        /// </summary>
        private const string KEY_STUDY_QUAL_PREFIX = "StudyQualifier.";

        /// <summary>
        /// Keys of the QtlHeader section. The two substrings mark where the study part and the QTL
        /// part begin in the source header, and the other keys name the header entries that hold
        /// each value.
        /// </summary>
        private const string KEY_QTLHEADER_STUDYSECTIONSUBSTR = "StudySectionSubstr";
        private const string KEY_QTLHEADER_QTLSECTIONSUBSTR = "QtlSectionSubstr";
        private const string KEY_QTLHEADER_QTLSECTIONSKIPLINES = "QtlSectionSkipLines";
        public const string KEY_QTLHEADER_MAPSETKEY = "MapSetKey";
        public const string KEY_QTLHEADER_STUDYNAMEKEY = "StudyNameKey";
        public const string KEY_QTLHEADER_STUDYDESCRIPTIONKEY = "StudyDescriptionKey";
        public const string KEY_QTLHEADER_GENOTYPEKEY = "GenotypeKey";
        public const string KEY_QTLHEADER_SOURCEKEY = "OriginKey";

        /// <summary>
        /// Keys of the Qtl section that control text parsing. The values of the ...Index keys are
        /// column positions in a split data line.
        /// </summary>
        private const string KEY_PARSER_SKIPHEADERLINES = "TextSkipHeaderLines";
        private const string KEY_PARSER_COMMENTPREFIX = "TextCommentPrefix";
        private const string KEY_PARSER_DELIMITER = "TextDelimiter";
        private const string KEY_PARSER_QTLNAME_INDEX = "TextQtlNameIndex";
        private const string KEY_PARSER_QTLACCESSION_INDEX = "TextQtlAccessionIndex";
        private const string KEY_PARSER_QTLDESCR_INDEX = "TextQtlDescriptionIndex";
        /// <summary>
        /// Used as a prefix: every Qtl key that starts with it defines one QTL qualifier column.
        /// </summary>
        private const string KEY_PARSER_QTLQUAL_INDEX = "TextQtlQualifierIndex";
        private const string KEY_PARSER_TRAIT_INDEX = "TextTraitTermAccessionIndex";
        private const string KEY_PARSER_MAPNAME_INDEX = "TextMapNameIndex";
        private const string KEY_PARSER_EXTSTART_INDEX = "TextExtStartIndex";
        private const string KEY_PARSER_EXTEND_INDEX = "TextExtEndIndex";
        private const string KEY_PARSER_START_INDEX = "TextStartIndex";
        private const string KEY_PARSER_END_INDEX = "TextEndIndex";
        private const string KEY_PARSER_PEAK_INDEX = "TextPeakIndex";
        private const string KEY_PARSER_PEAKSKEW_INDEX = "TextPeakSkewnessIndex";
        private const string KEY_PARSER_LOD_INDEX = "TextLodIndex";
        /// <summary>
        /// Used as a prefix like KEY_PARSER_QTLQUAL_INDEX, but for mapping qualifiers.
        /// </summary>
        private const string KEY_PARSER_MAPPINGQUAL_INDEX = "TextMappingQualifierIndex";
        private const string KEY_PARSER_STARTMARKER_INDEX = "TextStartMarkerNameIndex";
        private const string KEY_PARSER_ENDMARKER_INDEX = "TextEndMarkerNameIndex";
        private const string KEY_PARSER_PEAKMARKER_INDEX = "TextPeakMarkerNameIndex";

        public bool VerboseMode { get; private set; }
        public bool TestMode { get; private set; }

        /// <summary>
        /// True when either the map set or the study must come from the source header.
        /// CheckRequiredOptions then requires a valid QtlHeader section.
        /// </summary>
        public bool ReadSourceHeader { get { return ReadMapSetFromSourceHeader || ReadStudyFromSourceHeader; } }

        public bool ReadMapSetFromSourceHeader { get; set; }

        public bool ReadStudyFromSourceHeader { get; set; }

        public NumId? StudyId { get; set; }
        public string StudyName { get; set; }
        public string StudyDescription { get; set; }
        /// <summary>
        /// Name and value pairs taken from the StudyQualifier.* keys, in the order the Study
        /// section lists them.
        /// </summary>
        public IList<KeyValuePair<string, string>> StudyQualifiers { get; set; }
        public string TreatmentName { get; set; }
        public string TreatmentDescription { get; set; }
        public string Genotype { get; set; }
        public string[] Sources { get; set; }
        public SupportedDataFileType FileType { get; set; }
        public string DataSource { get; set; }
        public bool? SearchAliases { get; set; }

        public CoordinateSystem CoordinateSystem { get; set; }

        public bool? RebuildIndex { get; set; }

        public int? CommitFrequency { get; set; }

        public string MappingMethod { get; set; }

        public string TrackName { get; set; }
        public string ParentGroupName { get; set; }
        public bool IsShownFirst { get; set; }
        public bool RebuildSearchIndex { get; set; }
        public bool ValidateTrackName { get; set; }
        public string TrackDescription { get; set; }
        public AddMode QtlQualifierAddMode { get; set; }
        public AddMode MappingAddMode { get; set; }
        public AddMode MappingQualifierAddMode { get; set; }
        public TextParserInfo ParserInfo { get; set; }

        /// <summary>
        /// Both sets start empty in the constructor and are exposed read-only, so callers fill the
        /// existing instances.
        /// </summary>
        public ISet<NumId> CollectedMapSetIds { get; private set; }
        public ISet<string> CollectedStudyNames { get; private set; }

        public MapSetItem MapSetItem { get; set; }

        public DistanceUnitTypes DistanceUnit { get; set; }

        /// <summary>
        /// Private, so FromFile is the only way this code creates an instance. Track name checking
        /// is on by default and the distance unit starts as UNKNOWN_DU until something sets it.
        /// </summary>
        private QtlAddCommandInfo(Qualara.IO.IMessageLogger messageLogger) : base(messageLogger, CancellationToken.None)
        {
            ValidateTrackName = true;
            CollectedMapSetIds = new HashSet<NumId>();
            CollectedStudyNames = new HashSet<string>();
            DistanceUnit = DistanceUnitTypes.UNKNOWN_DU;
        }

        /// <summary>
        /// The order of steps matters here. ParserInfo is built only after the file type check, and
        /// CheckRequiredOptions and CheckMutuallyExclusiveOptions dereference ParserInfo, so they
        /// must come after ReadIniParsingOptions. Any invalid option stops loading with an
        /// exception instead of returning a partial object.
        /// </summary>
        public static QtlAddCommandInfo FromFile(string controlFile, bool verboseMode, bool testMode, Qualara.IO.IMessageLogger messageLogger)
        {
            var commandInfo = new QtlAddCommandInfo(messageLogger)
            {
                VerboseMode = verboseMode,
                TestMode = testMode
            };

            using (var reader = new IniReader(controlFile))
            {
                var ini = reader.Read();

                ReadRunSection(ini, commandInfo);
                ReadMapSetSection(ini, commandInfo);
                // The comparison with true turns a missing or null value into false.
                commandInfo.ReadMapSetFromSourceHeader = ini["MapSet"].GetValue<bool?>(KEY_MAPSETFROMSOURCEHEADER) == true;
                ReadMapMappingSection(ini, commandInfo);
                ReadIniStudySection(ini, commandInfo);

                var qtlSection = ini[INISECTION_QTL];

                commandInfo.Sources = commandInfo.GetSourcesFromIniSection(qtlSection);

                // If a culture name is given, numbers are read with that culture's format.
                // CultureInfo.GetCultureInfo throws CultureNotFoundException for an unknown name,
                // and when the key is empty the NumberFormat already on the object is kept.
                var numberFormat = qtlSection.GetValue<string>("NumberFormatCulture");

                if (!string.IsNullOrEmpty(numberFormat))
                    commandInfo.NumberFormat = CultureInfo.GetCultureInfo(numberFormat).NumberFormat;

                commandInfo.DataSource = qtlSection.GetValue<string>(KEY_SOURCEID);
                commandInfo.SearchAliases = qtlSection.GetValue<bool?>("SearchAliases");

                commandInfo.FileType = qtlSection.GetValue<SupportedDataFileType>(KEY_FILETYPE);

                commandInfo.CoordinateSystem = qtlSection.GetValue<CoordinateSystem>("CoordinateSystem");
                // A missing MappingMethod becomes the literal "Unknown" instead of null.
                commandInfo.MappingMethod = qtlSection.GetValue<string>("MappingMethod") ?? "Unknown";
                commandInfo.CommitFrequency = qtlSection.GetValue<int?>("CommitFrequency");
                commandInfo.TrackName = qtlSection.GetValue<string>(KEY_TRACKNAME);
                commandInfo.TrackDescription = qtlSection.GetValue<string>("TrackDescription");
                // IsShownFirst is true unless the key is present. If it is present, its value is
                // used, so IsShownFirst=false turns it off.
                commandInfo.IsShownFirst = qtlSection.GetValue<bool?>("IsShownFirst").HasValue ? qtlSection.GetValue<bool?>("IsShownFirst").GetValueOrDefault() : true;
                commandInfo.ParentGroupName = qtlSection.GetValue<string>("ParentGroupName");
                // Same pattern as IsShownFirst: rebuilding the search index is on unless the key
                // explicitly sets it.
                commandInfo.RebuildSearchIndex = qtlSection.GetValue<bool?>(KEYS_REBUILD_INDEX).HasValue ? qtlSection.GetValue<bool?>(KEYS_REBUILD_INDEX).GetValueOrDefault() : true;

                AddMode qtlQualifierAddMode = AddMode.AddAnyway;
                qtlSection.TryGetValue("QtlQualifierAddMode", out qtlQualifierAddMode);
                commandInfo.QtlQualifierAddMode = qtlQualifierAddMode;

                AddMode mappingAddMode = AddMode.AddAnyway;
                qtlSection.TryGetValue("MappingAddMode", out mappingAddMode);
                commandInfo.MappingAddMode = mappingAddMode;

                AddMode mappingQualifierAddMode = AddMode.AddAnyway;
                qtlSection.TryGetValue("MappingQualifierAddMode", out mappingQualifierAddMode);
                commandInfo.MappingQualifierAddMode = mappingQualifierAddMode;

                // A default description is built only when the Run section gave none. For example,
                // TrackName "T1" with sources a.txt and b.txt gives: Loaded qtls of T1 from
                // "a.txt, b.txt".
                if (string.IsNullOrEmpty(commandInfo.RunDescription))
                    commandInfo.RunDescription = "Loaded qtls of " + commandInfo.TrackName + " from \"" + string.Join(", ", commandInfo.Sources) + "\".";

                // Only text input is accepted. This check comes before ReadIniParsingOptions, so
                // the text parser options are never built for another file type.
                if (commandInfo.FileType != SupportedDataFileType.Text)
                    throw new NotSupportedException($"{KEY_FILETYPE}: {commandInfo.FileType} is not supported.");

                ReadIniParsingOptions(ini, commandInfo);
                ReadDbSequencesSection(ini, commandInfo);

                commandInfo.CheckRequiredOptions();
                commandInfo.CheckMutuallyExclusiveOptions();
            }

            return commandInfo;
        }

        /// <summary>
        /// Reads the Study section. CheckRequiredOptions and CheckMutuallyExclusiveOptions later
        /// require exactly one of StudyId, StudyName or StudyFromSourceHeader.
        /// </summary>
        private static void ReadIniStudySection(Ini ini, QtlAddCommandInfo commandInfo)
        {
            var studySection = ini["Study"];

            commandInfo.StudyId = studySection.GetNullableNumId(KEY_STUDY_ID);
            commandInfo.StudyName = studySection.GetValue<string>(KEY_STUDY_NAME);
            commandInfo.StudyDescription = studySection.GetValue<string>(KEY_STUDY_DESCRIPTION);
            commandInfo.ReadStudyFromSourceHeader = studySection.GetValue<bool?>(KEY_STUDY_FROMSOURCEHEADER) == true;

            // Each key with the qualifier prefix becomes one pair. For example,
            // "StudyQualifier.Tissue = leaf" gives ("Tissue", "leaf"). Keys without the prefix are
            // ignored here.
            var keysToQualifierNames = studySection.Cast<DictionaryEntry>().Where(x => ((string)x.Key).StartsWith(KEY_STUDY_QUAL_PREFIX)).Select(x => (string)x.Key);
            commandInfo.StudyQualifiers = keysToQualifierNames.Select(x => new KeyValuePair<string, string>(
                x.Substring(KEY_STUDY_QUAL_PREFIX.Length).Trim(), studySection.GetValue<string>(x))).ToList();

            commandInfo.TreatmentName = studySection.GetValue<string>(KEY_STUDY_TREATMENTNAME);
            commandInfo.TreatmentDescription = studySection.GetValue<string>(KEY_STUDY_TREATMENTDESCRIPTION);
        }

        /// <summary>
        /// Builds ParserInfo from the Qtl section and the optional QtlHeader and QualifierLinks
        /// sections. Each configured delimiter is turned into its character through DelimiterMap,
        /// and the same characters feed the splitting regex.
        /// </summary>
        private static void ReadIniParsingOptions(Ini ini, QtlAddCommandInfo commandInfo)
        {
            var headerSection = ini.GetSectionOrNull(INISECTION_QTLHEADER);
            var qtlSection = ini[INISECTION_QTL];

            var skipHeaderLines = qtlSection.GetValue<int?>(KEY_PARSER_SKIPHEADERLINES);
            var commentPrefix = qtlSection.GetValue<string>(KEY_PARSER_COMMENTPREFIX);
            var delimiters = qtlSection.GetArrayFromPluralKeys<Delimiters>(KEY_PARSER_DELIMITER).Select(x => DelimiterMap[x]).ToArray();

            var actualDelimiters = delimiters ?? new[] { '\t' };
            // The pattern matches either a double-quoted field, with group 2 holding the text
            // inside the quotes, or a run of non-delimiter characters, each match starting at line
            // start or just after a delimiter. Delimiter characters go into a character class
            // as \u escapes.
            var delimiterClass = string.Concat(actualDelimiters.Select(c => $@"\u{(int)c:X4}"));
            var regexPattern = $@"(?:^|[{delimiterClass}])(""(.*?)""|[^{delimiterClass}]*)";
            var regexDelimiters = new Regex(regexPattern, RegexOptions.Compiled);

            // Every key beginning with TextQtlQualifierIndex is read as a string array and parsed
            // into a text qualifier definition. The keys of the mapping qualifiers do not share
            // this prefix, so the two lists do not overlap.
            var qtlQualifiers = (from DictionaryEntry x in qtlSection
                                 where ((string)x.Key).StartsWith(KEY_PARSER_QTLQUAL_INDEX)
                                 select (string)x.Key into qualifierKey
                                 select QualifierNameFactory.Parse(QualifierNameType.Text, qualifierKey, qtlSection.GetValue<string[]>(qualifierKey))).ToList();
            var mappingQualifiers = (from DictionaryEntry x in qtlSection
                                     where ((string)x.Key).StartsWith(KEY_PARSER_MAPPINGQUAL_INDEX)
                                     select (string)x.Key into qualifierKey
                                     select QualifierNameFactory.Parse(QualifierNameType.Text, qualifierKey, qtlSection.GetValue<string[]>(qualifierKey))).ToList();

            // Key and value pairs from QualifierLinks are copied as they stand. Dictionary.Add
            // throws if the same key is enumerated twice. If the section is missing, the
            // dictionary stays empty.
            var qualifierLinks = new Dictionary<string, string>();
            var qualifierLinksSection = ini.GetSectionOrNull(INISECTION_QUALIFIERLINKS);
            if (qualifierLinksSection != null)
                foreach (string key in qualifierLinksSection.Keys)
                {
                    var val = qualifierLinksSection.GetValue<string>(key);
                    qualifierLinks.Add(key, val);
                }

            // Names must be unique across QTL and mapping qualifiers combined, not only within
            // each list.
            VerifyUniqueQualifierNames(qtlQualifiers.Concat(mappingQualifiers));

            commandInfo.ParserInfo = new TextParserInfo
            {
                SkipHeaderLines = skipHeaderLines,
                CommentPrefix = commentPrefix,
                Delimiters = delimiters,
                RegexDelimiters = regexDelimiters,
                Header = ReadTextHeaderInfo(headerSection),
                ColumnIndices = ReadColumnIndices(qtlSection),
                QtlQualifiers = qtlQualifiers,
                MappingQualifiers = mappingQualifiers,
                QualifierLinks = qualifierLinks
            };
        }

        /// <summary>
        /// Uses a set of names seen so far. The first qualifier with a given name is accepted, and
        /// each later one with that name goes into the duplicate set. For names A, B, A, only the
        /// second A is reported, in one exception that lists every duplicate found, separated by
        /// semicolons.
        /// </summary>
        public static void VerifyUniqueQualifierNames(IEnumerable<QualifierName> qualifiers)
        {
            var hashedNames = new HashSet<string>();
            var duplicateQualifiers = new HashSet<QualifierName>();
            foreach (var qual in qualifiers)
            {
                if (!hashedNames.Add(qual.Info.Name))
                    duplicateQualifiers.Add(qual);
            }
            if (duplicateQualifiers.Any())
            {
                var duplicatedNamesString = string.Join(";", duplicateQualifiers.Select(x => x.ToString()));
                throw new Qualara.Exceptions.QualaraException("There are qualifier definitions with duplicate names: " + duplicatedNamesString);
            }
        }

        /// <summary>
        /// A missing QtlHeader section gives the shared INVALID instance. Its strings are null and
        /// its skip count is 0, so the checks that follow treat header-based options as absent.
        /// </summary>
        private static TextParserInfo.TextHeaderInfo ReadTextHeaderInfo(IniSection iniSection)
        {
            if (iniSection == null)
                return TextParserInfo.TextHeaderInfo.INVALID;

            var skipLines = iniSection.GetValue<int?>(KEY_QTLHEADER_QTLSECTIONSKIPLINES);
            return new TextParserInfo.TextHeaderInfo
            {
                StudySectionSubstr = iniSection.GetValue<string>(KEY_QTLHEADER_STUDYSECTIONSUBSTR),
                QtlSectionSubstr = iniSection.GetValue<string>(KEY_QTLHEADER_QTLSECTIONSUBSTR),
                QtlSectionSkipLines = skipLines.HasValue ? skipLines.Value : 0,
                MapSetKey = iniSection.GetValue<string>(KEY_QTLHEADER_MAPSETKEY),
                StudyNameKey = iniSection.GetValue<string>(KEY_QTLHEADER_STUDYNAMEKEY),
                StudyDescriptionKey = iniSection.GetValue<string>(KEY_QTLHEADER_STUDYDESCRIPTIONKEY),
                GenotypeKey = iniSection.GetValue<string>(KEY_QTLHEADER_GENOTYPEKEY),
                SourceKey = iniSection.GetValue<string>(KEY_QTLHEADER_SOURCEKEY)
            };
        }

        /// <summary>
        /// QtlName, MapName, Start and End are read with GetValue&lt;int&gt;. The other indices are
        /// read as int?, so a missing key leaves them null and ValidateColumnIndices skips them.
        /// </summary>
        private static TextParserInfo.TextColumnIndicesInfo ReadColumnIndices(IniSection iniSection)
        {
            return new TextParserInfo.TextColumnIndicesInfo
            {
                QtlName = iniSection.GetValue<int>(KEY_PARSER_QTLNAME_INDEX),
                QtlAccession = iniSection.GetValue<int?>(KEY_PARSER_QTLACCESSION_INDEX),
                QtlDescription = iniSection.GetValue<int?>(KEY_PARSER_QTLDESCR_INDEX),
                TraitTermAccession = iniSection.GetValue<int?>(KEY_PARSER_TRAIT_INDEX),
                MapName = iniSection.GetValue<int>(KEY_PARSER_MAPNAME_INDEX),
                ExtStart = iniSection.GetValue<int?>(KEY_PARSER_EXTSTART_INDEX),
                ExtEnd = iniSection.GetValue<int?>(KEY_PARSER_EXTEND_INDEX),
                Start = iniSection.GetValue<int>(KEY_PARSER_START_INDEX),
                End = iniSection.GetValue<int>(KEY_PARSER_END_INDEX),
                Peak = iniSection.GetValue<int?>(KEY_PARSER_PEAK_INDEX),
                PeakSkewness = iniSection.GetValue<int?>(KEY_PARSER_PEAKSKEW_INDEX),
                Lod = iniSection.GetValue<int?>(KEY_PARSER_LOD_INDEX),
                StartMarkerName = iniSection.GetValue<int?>(KEY_PARSER_STARTMARKER_INDEX),
                EndMarkerName = iniSection.GetValue<int?>(KEY_PARSER_ENDMARKER_INDEX),
                PeakMarkerName = iniSection.GetValue<int?>(KEY_PARSER_PEAKMARKER_INDEX)
            };
        }

        /// <summary>
        /// Each group requires at least one source for a value. Map set: an id, a path or the
        /// source header. Study: an id, a name or the source header. Origin: either [Qtl]:Origin,
        /// or a valid header with OriginKey. For example, with Origin empty and no QtlHeader
        /// section, Header is INVALID and the origin check throws.
        /// </summary>
        private void CheckRequiredOptions()
        {
            if (!MapSetId.HasValue && string.IsNullOrEmpty(MapSetPath) && !ReadMapSetFromSourceHeader)
                ThrowOneOfRequiredOptionsException(KEY_MAPSETID, KEY_MAPSETPATH, KEY_MAPSETFROMSOURCEHEADER);

            if (!StudyId.HasValue && string.IsNullOrEmpty(StudyName) && !ReadStudyFromSourceHeader)
                ThrowOneOfRequiredOptionsException(KEY_STUDY_ID, KEY_STUDY_NAME, KEY_STUDY_FROMSOURCEHEADER);

            if (string.IsNullOrEmpty(DataSource))
                if (!ParserInfo.Header.IsValid || string.IsNullOrEmpty(ParserInfo.Header.SourceKey))
                    ThrowOneOfRequiredOptionsException("[Qtl]:Origin", "[QtlHeader]:OriginKey");

            // Reading from the source header needs both section marker substrings. Reading the
            // study from the header also needs the origin key.
            if (ReadSourceHeader)
            {
                if (!ParserInfo.Header.IsValid)
                    throw new Qualara.Exceptions.QualaraException("[QtlHeader] ini section is invalid (it's required since you've set MapSetFromSourceHeader or StudyFromSourceHeader");

                CheckForNonEmptyString(ParserInfo.Header.StudySectionSubstr, "[QtlHeader]:StudySectionSubstr");
                CheckForNonEmptyString(ParserInfo.Header.QtlSectionSubstr, "[QtlHeader]:QtlSectionSubstr");
                if (ReadMapSetFromSourceHeader)
                    CheckForNonEmptyString(ParserInfo.Header.MapSetKey, "[QtlHeader]:MapSetKey");
                if (ReadStudyFromSourceHeader)
                {
                    CheckForNonEmptyString(ParserInfo.Header.StudyNameKey, "[QtlHeader]:StudyNameKey");
                    CheckForNonEmptyString(ParserInfo.Header.SourceKey, "[QtlHeader]:OriginKey");
                }
            }

            // An empty delimiter list is rejected here. The regex built from it would have an
            // empty character class.
            if (ParserInfo.Delimiters.Length == 0)
                ThrowInvalidOptionException(KEY_PARSER_DELIMITER);

            // A peak marker column needs a peak position to attach to, taken either from the Peak
            // column or from the PeakSkewness column.
            if (ParserInfo.ColumnIndices.PeakMarkerName.HasValue)
                if (!ParserInfo.ColumnIndices.Peak.HasValue && !ParserInfo.ColumnIndices.PeakSkewness.HasValue)
                   throw new Qualara.Exceptions.QualaraException($"Since you provide \"{KEY_PARSER_PEAKMARKER_INDEX}\" you must provide also \"{KEY_PARSER_PEAK_INDEX}\" or \"{KEY_PARSER_PEAKSKEW_INDEX}\"");

            // Skewness describes the peak relative to the interval, so it needs both Start and End
            // columns.
            if (ParserInfo.ColumnIndices.PeakSkewness.HasValue)
                if (!ParserInfo.ColumnIndices.Start.HasValue || !ParserInfo.ColumnIndices.End.HasValue)
                    throw new Qualara.Exceptions.QualaraException($"Since you provide \"{KEY_PARSER_PEAKSKEW_INDEX}\" you must provide also both \"{KEY_PARSER_START_INDEX}\" and \"{KEY_PARSER_END_INDEX}\"");
        }

        /// <summary>
        /// Runs after CheckRequiredOptions. Taken together, the two checks require exactly one
        /// source for the map set and exactly one for the study. For example, StudyId=5 together
        /// with StudyFromSourceHeader=true throws here.
        /// </summary>
        private void CheckMutuallyExclusiveOptions()
        {
            if (MapSetId.HasValue && MapSetPath != null
                || (ReadMapSetFromSourceHeader && (MapSetId.HasValue || MapSetPath != null)))
            {
                ThrowMutuallyExclusiveOptionsException(KEY_MAPSETID, KEY_MAPSETPATH, KEY_MAPSETFROMSOURCEHEADER);
            }

            if (StudyId.HasValue && !string.IsNullOrEmpty(StudyName)
                || (ReadStudyFromSourceHeader && (StudyId.HasValue || !string.IsNullOrEmpty(StudyName))))
            {
                ThrowMutuallyExclusiveOptionsException(KEY_STUDY_ID, KEY_STUDY_NAME, KEY_STUDY_FROMSOURCEHEADER);
            }

            // A fixed skip count and marker-based header parsing cannot be combined. When the
            // header section is absent, its substrings are null, so SkipHeaderLines is allowed.
            if (ParserInfo.SkipHeaderLines.HasValue && (!string.IsNullOrEmpty(ParserInfo.Header.StudySectionSubstr) || !string.IsNullOrEmpty(ParserInfo.Header.QtlSectionSubstr)))
                ThrowMutuallyExclusiveOptionsException(KEY_PARSER_SKIPHEADERLINES, "[QtlHeader] ini section");

            // Peak and PeakSkewness are two alternative ways to give the peak, so only one may be
            // set.
            if (ParserInfo.ColumnIndices.Peak.HasValue)
                if (ParserInfo.ColumnIndices.PeakSkewness.HasValue)
                    ThrowMutuallyExclusiveOptionsException(KEY_PARSER_PEAK_INDEX, KEY_PARSER_PEAKSKEW_INDEX);
        }

        private static void CheckForNonEmptyString(string value, string optionName)
        {
            if (string.IsNullOrEmpty(value))
                throw new Qualara.Exceptions.QualaraException(optionName + " is invalid");
        }

        private static void ThrowInvalidOptionException(string optionName)
        {
            throw new Qualara.Exceptions.QualaraException(optionName + " is invalid");
        }

        private static void ThrowOneOfRequiredOptionsException(params string[] names)
        {
            throw new Qualara.Exceptions.QualaraException("One of these options must be defined: " + string.Join(", ", names));
        }

        private static void ThrowMutuallyExclusiveOptionsException(params string[] names)
        {
            throw new Qualara.Exceptions.QualaraException("Leave only one option among these: " + string.Join(", ", names));
        }

        /// <summary>
        /// Each regex match yields one field. A quoted match returns the text inside the quotes,
        /// with its delimiters kept. Any other match returns the raw run, with the leading
        /// delimiter outside the captured group. For example, with a comma delimiter, 1,"x, y",z
        /// gives 1, x, y and z, where "x, y" stays one field, and a,,b gives a, an empty field and
        /// b.
        /// </summary>
        public string[] SplitCommaSeparatedLine(string line)
        {
            var matches = ParserInfo.RegexDelimiters.Matches(line);
            var count = matches.Count;
            var values = new string[count];
            for (int i = 0; i < count; i++)
            {
                var groups = matches[i].Groups;
                values[i] = groups[2].Success ? groups[2].Value : groups[1].Value;
            }
            return values;
        }

        /// <summary>
        /// Gathers every configured column index with a label, including one entry for each
        /// qualifier column, labeled for example TextQtlQualifierIndex.7. It reports each index at
        /// or beyond sampleColumnsLength instead of stopping at the first one, and returns false if
        /// any was out of range. Indices below zero are not checked here.
        /// </summary>
        public bool ValidateColumnIndices(int sampleColumnsLength)
        {
            var labeledIndeces = new List<Tuple<int, string>>();
            AddNamedIndextoList(labeledIndeces, ParserInfo.ColumnIndices.QtlName, KEY_PARSER_QTLNAME_INDEX);
            AddNamedIndextoList(labeledIndeces, ParserInfo.ColumnIndices.QtlAccession, KEY_PARSER_QTLACCESSION_INDEX);
            AddNamedIndextoList(labeledIndeces, ParserInfo.ColumnIndices.QtlDescription, KEY_PARSER_QTLDESCR_INDEX);
            AddNamedIndextoList(labeledIndeces, ParserInfo.ColumnIndices.TraitTermAccession, KEY_PARSER_TRAIT_INDEX);
            AddNamedIndextoList(labeledIndeces, ParserInfo.ColumnIndices.MapName, KEY_PARSER_MAPNAME_INDEX);
            AddNamedIndextoList(labeledIndeces, ParserInfo.ColumnIndices.ExtStart, KEY_PARSER_EXTSTART_INDEX);
            AddNamedIndextoList(labeledIndeces, ParserInfo.ColumnIndices.ExtEnd, KEY_PARSER_EXTEND_INDEX);
            AddNamedIndextoList(labeledIndeces, ParserInfo.ColumnIndices.Start, KEY_PARSER_START_INDEX);
            AddNamedIndextoList(labeledIndeces, ParserInfo.ColumnIndices.End, KEY_PARSER_END_INDEX);
            AddNamedIndextoList(labeledIndeces, ParserInfo.ColumnIndices.Peak, KEY_PARSER_PEAK_INDEX);
            AddNamedIndextoList(labeledIndeces, ParserInfo.ColumnIndices.PeakSkewness, KEY_PARSER_PEAKSKEW_INDEX);
            AddNamedIndextoList(labeledIndeces, ParserInfo.ColumnIndices.Lod, KEY_PARSER_LOD_INDEX);
            AddNamedIndextoList(labeledIndeces, ParserInfo.ColumnIndices.StartMarkerName, KEY_PARSER_STARTMARKER_INDEX);
            AddNamedIndextoList(labeledIndeces, ParserInfo.ColumnIndices.EndMarkerName, KEY_PARSER_ENDMARKER_INDEX);
            AddNamedIndextoList(labeledIndeces, ParserInfo.ColumnIndices.PeakMarkerName, KEY_PARSER_PEAKMARKER_INDEX);

            // The foreach cast requires every QTL and mapping qualifier to be a TextQualifierName,
            // otherwise InvalidCastException is thrown.
            foreach (TextQualifierName item in ParserInfo.QtlQualifiers)
            {
                var idx = item.ColumnIndex;
                AddNamedIndextoList(labeledIndeces, idx, KEY_PARSER_QTLQUAL_INDEX + "." + idx);
            }

            foreach (TextQualifierName item in ParserInfo.MappingQualifiers)
            {
                var idx = item.ColumnIndex;
                AddNamedIndextoList(labeledIndeces, idx, KEY_PARSER_MAPPINGQUAL_INDEX + "." + idx);
            }

            bool result = true;
            foreach (var item in labeledIndeces)
            {
                // Indices are zero-based. With 5 columns, an index of 5 is already out of range.
                if (item.Item1 >= sampleColumnsLength)
                {
                    result = false;
                    PrintValidation("     - " + item.Item2 + " is out of columns range", false);
                }
            }

            return result;
        }

        /// <summary>
        /// Skips optional indices that were not configured, so only indices that are set take part
        /// in the range check.
        /// </summary>
        private static void AddNamedIndextoList(IList<Tuple<int, string>> namedIndices, int? index, string name)
        {
            if (index.HasValue)
                namedIndices.Add(new Tuple<int, string>(index.Value, name));
        }

        /// <summary>
        /// Replaces RunDescription only when a map set id is known, using that map set's accession
        /// and the source list shortened to 200 characters. Without an id, the description set in
        /// FromFile stays as it was.
        /// </summary>
        public override void GenerateRunDescription(QualaraDb db)
        {
            if (MapSetId.HasValue)
            {
                var accession = MapDb.GetMapSetAccessionById(db, MapSetId.Value);
                RunDescription = "Added QTLs for " + accession + " from " + string.Join(",", Sources).TrimWithEllipsisInTheMiddle(200);
            }
        }

        /// <summary>
        /// Parsing settings built once by ReadIniParsingOptions and shared by the splitting and
        /// column checks. FromFile does not set SourceFileQualifiers.
        /// </summary>
        public class TextParserInfo
        {
            public int? SkipHeaderLines { get; set; }
            public string CommentPrefix { get; set; }
            public char[] Delimiters { get; set; }
            public Regex RegexDelimiters { get; set; }
            public TextHeaderInfo Header { get; set; }
            public TextColumnIndicesInfo ColumnIndices { get; set; }
            public IList<QualifierName> QtlQualifiers { get; set; }
            public IList<QualifierName> MappingQualifiers { get; set; }
            public IDictionary<string, string> QualifierLinks { get; set; }
            public IList<QualifierName> SourceFileQualifiers { get; set; }

            /// <summary>
            /// Settings for reading study and map set values from the source header. Instances
            /// created normally are valid. Only the shared INVALID instance reports IsValid as
            /// false, so IsValid tells whether the QtlHeader section existed.
            /// </summary>
            public class TextHeaderInfo
            {
                public string StudySectionSubstr { get; set; }
                public string QtlSectionSubstr { get; set; }
                public int QtlSectionSkipLines { get; set; }
                public string MapSetKey { get; set; }
                public string StudyNameKey { get; set; }
                public string StudyDescriptionKey { get; set; }
                public string GenotypeKey { get; set; }
                public string SourceKey { get; set; }
                public bool IsValid { get { return _isValid; } }
                private bool _isValid = true;
                /// <summary>
                /// The initializer can set the private _isValid because it is inside the same
                /// class.
                /// </summary>
                public static readonly TextHeaderInfo INVALID = new TextHeaderInfo
                {
                    _isValid = false
                };
            }

            /// <summary>
            /// Zero-based positions of the fields in a split data line. Nullable members are
            /// optional columns, and null means the column is absent.
            /// </summary>
            public class TextColumnIndicesInfo
            {
                public int QtlName { get; set; }
                public int? QtlAccession { get; set; }
                public int? QtlDescription { get; set; }
                public int? TraitTermAccession { get; set; }
                public int MapName { get; set; }
                public int? ExtStart { get; set; }
                public int? ExtEnd { get; set; }
                public int? Start { get; set; }
                public int? End { get; set; }
                public int? Peak { get; set; }
                public int? PeakSkewness { get; set; }
                public int? Lod { get; set; }
                public int? StartMarkerName { get; set; }
                public int? EndMarkerName { get; set; }
                public int? PeakMarkerName { get; set; }
            }
        }
    }
}
