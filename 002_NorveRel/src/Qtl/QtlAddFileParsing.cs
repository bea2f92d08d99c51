/*
 * Loads a delimited QTL source file into study, QTL, qualifier, mapping and confidence-interval
 * records, or in TestMode only validates it and prints the results. The header methods read a
 * study section of key/value lines up to a QTL-section marker line. They resolve or create the map
 * set and the study, writing the results back into the shared CommandInfo.
 * ReadQtlDataSectionHeader then picks up extra qualifier columns, and a QtlRecordsCollector reads
 * the data rows. The collector resolves map ids into ParsedLine buffers and then inserts each row
 * through abstract hooks, which DaoBasedQtlRecordsCollector implements with batched DAO writes.
 * All stream methods share one StreamReader and one line counter passed by ref, so they must run
 * in that order on the same stream.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Qualara;
using Qualara.Common;
using Qualara.Db;
using Qualara.Exceptions;
using Qualara.IO;
using NorveRel.CommonModels;
using NorveRel.Common;
using NorveRel.Qualifier;
using NorveRel.QtlModels;
using NorveRel.Study;
using JetBrains.Annotations;

namespace NorveRel.Qtl
{
    /// <summary>
    /// Handles one source file's header and the study and map-set checks for it. It mutates
    /// CommandInfo, so collections such as CollectedStudyNames and CollectedMapSetIds carry over
    /// between files processed with the same CommandInfo.
    /// </summary>
    public class QtlAddFileParsing
    {
        [NotNull]
        public QtlAddCommandInfo CommandInfo { get; private set; }

        /// <summary>
        /// Required by CheckOrCreateStudy, which throws ArgumentNullException when it is null; the
        /// header path reaches it only when ReadStudyFromSourceHeader is set.
        /// </summary>
        [CanBeNull]
        public IStudyDao StudyDao { get; set; }

        /// <summary>
        /// When null, the per-map-set track name uniqueness check is skipped and treated as passed.
        /// </summary>
        [CanBeNull]
        public TrackNameExistForMapSetDelegate TrackNameExistForMapSetCallback { get; set; }

        /// <summary>
        /// Invoked with the header's data source only outside TestMode; a null callback is skipped,
        /// and the returned string is not used.
        /// </summary>
        [CanBeNull]
        public InsertSourceDelegate InsertSourceSetCallback { get; set; }

        /// <summary>
        /// Needed only when ReadMapSetFromSourceHeader is set; ParseHeaderOptions throws if it is
        /// null then.
        /// </summary>
        [CanBeNull]
        public GetMapSetByAccessionDelegate GetMapSetByAccessionCallback { get; set; }

        /// <summary>
        /// Checked before each line read in the header and data loops, so cancellation surfaces as
        /// OperationCanceledException between lines.
        /// </summary>
        public CancellationToken CancellationToken { get; set; }

        public QtlAddFileParsing([NotNull] QtlAddCommandInfo commandInfo)
        {
            if (commandInfo == null)
            {
                throw new ArgumentNullException("commandInfo");
            }
            CommandInfo = commandInfo;
        }

        #region Study related

        /// <summary>
        /// Validates the study, then registers the study name for this run when no StudyId is set,
        /// so a later file reusing the name fails the in-run uniqueness check. It creates the study
        /// unless in TestMode and finally inserts study qualifiers. Creation must come before
        /// InsertStudyQualifiers, because the non-test qualifier path reads StudyId.Value, which
        /// CreateNewStudy assigns.
        /// </summary>
        public void CheckOrCreateStudy()
        {
            if (StudyDao == null)
            {
                throw new ArgumentNullException("StudyDao",
                    "Cannot handle study without valid StudyDao");
            }

            CheckStudyName();
            if (!CommandInfo.StudyId.HasValue)
            {
                // The name is recorded in TestMode too, so duplicate study names across files are
                // still reported during a test run.
                CommandInfo.CollectedStudyNames.Add(CommandInfo.StudyName);
                if (!CommandInfo.TestMode)
                {
                    CreateNewStudy();
                }
            }
            InsertStudyQualifiers();
        }

        /// <summary>
        /// Takes one of two branches. An existing StudyId must be found by the DAO. Without one,
        /// the study name must be non-empty and unused, both among files of this run and in the
        /// database. In TestMode each result is printed instead of thrown, so processing continues
        /// past failures.
        /// </summary>
        private void CheckStudyName()
        {
            if (CommandInfo.StudyId.HasValue)
            {
                bool valid = StudyDao.StudyExists(CommandInfo.StudyId.Value);
                if (CommandInfo.TestMode)
                {
                    CommandInfo.PrintValidation(
                        " - StudyId valid?",
                        valid);
                }
                // In TestMode an unknown id is only reported; outside it the run stops here.
                if (!valid && !CommandInfo.TestMode)
                {
                    throw new QualaraException(string.Format("No study (id:{0}) is found.", CommandInfo.StudyId.Value));
                }
            }
            else
            {
                bool hasStudyName = !string.IsNullOrEmpty(CommandInfo.StudyName);
                if (CommandInfo.TestMode)
                {
                    CommandInfo.PrintValidation(
                        "- Study name valid?",
                        hasStudyName);
                }
                else if (!hasStudyName)
                {
                    throw new QualaraException("Study name is invalid");
                }

                // Uniqueness is checked only when a name exists, so an empty name in TestMode
                // prints one failed line and no uniqueness line.
                if (hasStudyName)
                {
                    string errorMsgAlreadyUsed = null;
                    // The in-run list is checked first, and the database is queried only if the
                    // name is new to this run. For example, if two files both name study "S1", the
                    // second one fails here without a database lookup.
                    bool studyNameIsUniq = !CommandInfo.CollectedStudyNames.Contains(CommandInfo.StudyName);
                    if (!studyNameIsUniq)
                    {
                        errorMsgAlreadyUsed = "Study \"" + CommandInfo.StudyName + "\" was already used in current run (in previously parsed files)";
                    }
                    else
                    {
                        NumId id = StudyDao.GetStudyIdByName(CommandInfo.StudyName);
                        // A valid id from the lookup means a study with this name already exists,
                        // so the name is not unique.
                        studyNameIsUniq = !id.IsValid;
                        if (!studyNameIsUniq)
                        {
                            errorMsgAlreadyUsed = string.Format("Study \"{0}\" is already present, id is {1}", CommandInfo.StudyName, id);
                        }
                    }
                    if (CommandInfo.TestMode)
                    {
                        CommandInfo.PrintValidation(
                            "- Study name unique?",
                            studyNameIsUniq);
                    }
                    if (!studyNameIsUniq)
                    {
                        if (CommandInfo.TestMode)
                        {
                            CommandInfo.PrintWarning("    " + errorMsgAlreadyUsed);
                        }
                        else
                        {
                            throw new QualaraException(errorMsgAlreadyUsed);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Inserts the study and writes the new id back into CommandInfo.StudyId. MapSetId must
        /// already be set, because its Value is read; a missing RunId is passed as the default
        /// value.
        /// </summary>
        private void CreateNewStudy()
        {
            CommandInfo.StudyId = StudyDao.InsertStudy(CommandInfo.StudyName, CommandInfo.StudyDescription,
                CommandInfo.TreatmentName, CommandInfo.TreatmentDescription, CommandInfo.DataSource,
                CommandInfo.Genotype, CommandInfo.MapSetId.Value, CommandInfo.RunId.GetValueOrDefault());
            if (CommandInfo.VerboseMode)
            {
                CommandInfo.MessageLogger?.WriteLine(@"  Study (" + CommandInfo.StudyName + ") is created.");
            }
        }

        /// <summary>
        /// Does nothing when there are no qualifiers. When the schema lacks support, it warns and
        /// returns in both modes. In TestMode it only checks that every qualifier key is non-empty;
        /// otherwise it inserts them under the current StudyId.
        /// </summary>
        private void InsertStudyQualifiers()
        {
            if (CommandInfo.StudyQualifiers == null || !CommandInfo.StudyQualifiers.Any())
            {
                return;
            }
            if (!StudyDao.IsStudyQualifiersSupported())
            {
                CommandInfo.PrintWarning(
                    "Study qualifiers will be ignored, because your current schema doesn't support it");
                return;
            }
            if (CommandInfo.TestMode)
            {
                bool qualifierNameIsInvalid = CommandInfo.StudyQualifiers.Any(x => string.IsNullOrEmpty(x.Key));
                CommandInfo.PrintValidation(" - Study qualifiers valid?",
                    !qualifierNameIsInvalid);
            }
            else
            {
                if (CommandInfo.VerboseMode)
                {
                    CommandInfo.MessageLogger?.Write("Inserting study qualifiers... ");
                }
                StudyDao.InsertStudyQualifiers(CommandInfo.StudyId.Value, CommandInfo.StudyQualifiers);
                if (CommandInfo.VerboseMode)
                {
                    CommandInfo.MessageLogger?.WriteLine("Done");
                }
            }
        }

        #endregion

        #region --- Parsing
        public static string ReadStreamLine(QtlAddCommandInfo commandInfo, StreamReader sr, ref int streamLineIndex)
        {
            var line = sr.ReadLine();
            streamLineIndex++;
            // The comparison uses the shared running counter, so only the first SkipHeaderLines
            // lines of the stream are skipped, provided the caller starts the counter at zero.
            if (streamLineIndex <= commandInfo.ParserInfo.SkipHeaderLines)
            {
                // Skip header
                return null;
            }
            if (string.IsNullOrEmpty(line))
            {
                return null;
            }
            if (!string.IsNullOrEmpty(commandInfo.ParserInfo.CommentPrefix)
                && line.StartsWith(commandInfo.ParserInfo.CommentPrefix))
            {
                return null;
            }

            // Checking for '"'
            int quotationCount = line.Count(c => c == '"');
            if (quotationCount % 2 == 1)
            {
                throw new QualaraException(string.Format("Quotation isn't properly closed in line {0}", streamLineIndex));
            }

            return line;
        }

        /// <summary>
        ///     Checks map set and track name for it.
        /// </summary>
        public void CheckMapSetAndTrackNameForIt()
        {
            if (!CommandInfo.MapSetId.HasValue)
            {
                throw new QualaraException("Map set should be set at this point.");
            }

            bool mapSetIdUnique = !CommandInfo.CollectedMapSetIds.Contains(CommandInfo.MapSetId.Value);
            if (CommandInfo.TestMode)
            {
                CommandInfo.PrintValidation("- Map set unique among files?",
                    mapSetIdUnique);
            }
            if (!mapSetIdUnique && !CommandInfo.TestMode)
            {
                throw new QualaraException("Map set should be unique among files.");
            }
            // Reached outside TestMode only when the id was unique, since a duplicate threw above.
            // In TestMode the id is recorded either way.
            CommandInfo.CollectedMapSetIds.Add(CommandInfo.MapSetId.Value);

            if (CommandInfo.ValidateTrackName)
            {
                bool hasValidTrackSetName = !string.IsNullOrEmpty(CommandInfo.TrackName);
                if (CommandInfo.TestMode)
                {
                    CommandInfo.PrintValidation("- Track name is valid?",
                        hasValidTrackSetName);
                }
                else if (!hasValidTrackSetName)
                {
                    throw new QualaraException("Track name is invalid! Did you set it in 'ini' file, [Qtl]:TrackName?");
                }

                // Starts as true so that a missing callback or an empty name does not add a second
                // failure. In TestMode an empty name therefore prints the uniqueness line as
                // passed.
                bool trackNameIsOk = true;
                string errorMsgTrackName = string.Empty;
                if (hasValidTrackSetName && TrackNameExistForMapSetCallback != null)
                {
                    // The single track name is wrapped in a list, and the callback is bound to the
                    // current map set id so that the shared duplicate-name validator can be
                    // reused.
                    trackNameIsOk = CommandInfo.ValidateDuplicatedTrackNames(
                        new List<string> { CommandInfo.TrackName },
                        trackName => TrackNameExistForMapSetCallback(trackName, CommandInfo.MapSetId.Value),
                        out errorMsgTrackName);
                }
                if (CommandInfo.TestMode)
                {
                    CommandInfo.PrintValidation("- Track name unique for the given map set?",
                        trackNameIsOk);
                }
                else if (!trackNameIsOk)
                {
                    throw new QualaraException(errorMsgTrackName);
                }
            }
        }

        /// <summary>
        /// Must run before ReadQtlDataSectionHeader, because ReadSourceHeader consumes the stream
        /// up to and including the QTL-section marker line.
        /// </summary>
        public void ReadAndParseSourceHeader(StreamReader streamReader, ref int streamLineIndex)
        {
            if (CommandInfo.VerboseMode)
            {
                CommandInfo.MessageLogger?.WriteLine("    Parsing header...");
            }
            var header = ReadSourceHeader(streamReader, ref streamLineIndex);
            ParseHeaderOptions(header);
            if (CommandInfo.VerboseMode)
            {
                CommandInfo.MessageLogger?.WriteLine("    Done parsing header");
            }
        }

        /// <summary>
        /// Scans lines with a three-state machine. Lines before the study marker are ignored. After
        /// it, each line is split, and its first two cells are stored as key and value. A line
        /// containing the QTL marker ends the scan in any state, so a file with no study section
        /// yields an empty key set and all fields null. Reaching the end of the stream without the
        /// QTL marker throws.
        /// </summary>
        private SourceHeader ReadSourceHeader(StreamReader sr, ref int streamLineIndex)
        {
            var headerKeys = new Dictionary<string, string>();

            const int FoundNothingYet = 1;
            const int StudySectionFound = 2;
            const int QtlSectionFound = 3;
            int state = FoundNothingYet;

            while (!sr.EndOfStream)
            {
                CancellationToken.ThrowIfCancellationRequested();
                var line = ReadStreamLine(CommandInfo, sr, ref streamLineIndex);
                if (line == null)
                {
                    continue;
                }
                if (state == FoundNothingYet
                    && line.IndexOf(CommandInfo.ParserInfo.Header.StudySectionSubstr) >= 0)
                {
                    state = StudySectionFound;
                    continue;
                }
                // The marker line itself is consumed and not stored, so the reader is left at the
                // first line of the QTL section.
                if (line.IndexOf(CommandInfo.ParserInfo.Header.QtlSectionSubstr) >= 0)
                {
                    state = QtlSectionFound;
                    break;
                }
                if (state == StudySectionFound)
                {
                    var items = CommandInfo.SplitCommaSeparatedLine(line);
                    if (items.Length < 2)
                    {
                        throw new QualaraException(string.Format("Failed to parse header: line should have at least 2 columns (line number: {0})", streamLineIndex));
                    }
                    // The indexer is used instead of Add, so a repeated key keeps the value from
                    // its last line.
                    headerKeys[items[0]] = items[1];
                }
            }

            if (state != QtlSectionFound)
            {
                throw new QualaraException("Failed to parse file header: qtl section of data was not found");
            }

            string mapSet = null;
            string studyName = null;
            string studyDescription = null;
            string genotype = null;
            string source = null;
            // Each field stays null when its key is not configured or does not appear in the
            // header.
            if (CommandInfo.ParserInfo.Header.MapSetKey != null)
            {
                headerKeys.TryGetValue(CommandInfo.ParserInfo.Header.MapSetKey, out mapSet);
            }
            if (CommandInfo.ParserInfo.Header.StudyNameKey != null)
            {
                headerKeys.TryGetValue(CommandInfo.ParserInfo.Header.StudyNameKey, out studyName);
            }
            if (CommandInfo.ParserInfo.Header.StudyDescriptionKey != null)
            {
                headerKeys.TryGetValue(CommandInfo.ParserInfo.Header.StudyDescriptionKey, out studyDescription);
            }
            if (CommandInfo.ParserInfo.Header.GenotypeKey != null)
            {
                headerKeys.TryGetValue(CommandInfo.ParserInfo.Header.GenotypeKey, out genotype);
            }
            if (CommandInfo.ParserInfo.Header.SourceKey != null)
            {
                headerKeys.TryGetValue(CommandInfo.ParserInfo.Header.SourceKey, out source);
            }

            // Every header key not configured as one of the five known keys, and whose value is
            // non-empty, becomes a study qualifier. For example, with MapSetKey "MapSet", a line
            // Location,Field A becomes the qualifier Location = Field A, while a line Location
            // with an empty second cell is dropped.
            var studyQualifiers = new List<KeyValuePair<string, string>>();
            string[] specifiedKeys =
            {
                CommandInfo.ParserInfo.Header.MapSetKey,
                CommandInfo.ParserInfo.Header.StudyNameKey, CommandInfo.ParserInfo.Header.StudyDescriptionKey,
                CommandInfo.ParserInfo.Header.GenotypeKey, CommandInfo.ParserInfo.Header.SourceKey
            };
            foreach (var keyValuePair in headerKeys)
            {
                if (!specifiedKeys.Contains(keyValuePair.Key) && !string.IsNullOrEmpty(keyValuePair.Value))
                {
                    studyQualifiers.Add(keyValuePair);
                }
            }

            return new SourceHeader
            {
                MapSet = mapSet,
                StudyName = studyName,
                StudyDescription = studyDescription,
                StudyQualifiers = studyQualifiers,
                Genotype = genotype,
                DataSource = source
            };
        }

        /// <summary>
        /// Applies the header in two optional steps. The map set is resolved first, because
        /// creating a study in the second step reads MapSetId.Value. An invalid map set throws in
        /// both modes, after TestMode prints the failed validation and non-test mode prints a
        /// warning. Reading the study from the header resets StudyId, so each such file goes
        /// through name validation and gets its own new study.
        /// </summary>
        private void ParseHeaderOptions(SourceHeader header)
        {
            if (CommandInfo.ReadMapSetFromSourceHeader)
            {
                if (GetMapSetByAccessionCallback == null)
                {
                    throw new ArgumentNullException("GetMapSetByAccessionCallback", "Cannot get mapset by accession without valid GetMapSetByAccessionCallback");
                }
                var mapSetItem = GetMapSetByAccessionCallback(header.MapSet);
                // A null item, meaning the accession was not found, becomes INVALID_ID, so both
                // cases fail the same way.
                var mapSetId = mapSetItem?.MapSetId ?? NumId.INVALID_ID;
                if (CommandInfo.TestMode)
                {
                    CommandInfo.PrintValidation(" - Map set in file header valid?", mapSetId.IsValid);
                }
                else if (!mapSetId.IsValid)
                {
                    CommandInfo.PrintWarning(" Map set in file header is invalid");
                }
                if (!mapSetId.IsValid)
                {
                    throw new QualaraException("Cannot go on without a valid map set.");
                }
                CommandInfo.MapSetId = mapSetId;
                CommandInfo.MapSetItem = mapSetItem;
                // DistanceUnit later decides whether data-row coordinates are parsed as integers
                // (base pairs) or as floating-point numbers.
                CommandInfo.DistanceUnit = Maps.DistanceUnitFromDbString(mapSetItem.DistanceUnit);

                // Runs only after MapSetId is assigned, because the uniqueness and track checks
                // read it.
                CheckMapSetAndTrackNameForIt();
            }

            if (CommandInfo.ReadStudyFromSourceHeader)
            {
                bool sourceIsValid = !string.IsNullOrEmpty(header.DataSource);
                if (CommandInfo.TestMode)
                {
                    CommandInfo.PrintValidation(" - OriginKey in file header valid?", sourceIsValid);
                }
                else if (!sourceIsValid)
                {
                    throw new QualaraException("OriginKey in file header is invalid.");
                }

                if (!CommandInfo.TestMode)
                {
                    InsertSourceSetCallback?.Invoke(header.DataSource);
                }

                CommandInfo.DataSource = header.DataSource;
                // Clearing StudyId forces CheckOrCreateStudy down the name path instead of reusing
                // an id left over from an earlier file.
                CommandInfo.StudyId = null;
                CommandInfo.StudyName = header.StudyName;
                CommandInfo.StudyDescription = header.StudyDescription;
                CommandInfo.StudyQualifiers = header.StudyQualifiers;
                CommandInfo.Genotype = header.Genotype;

                // Get or create study
                CheckOrCreateStudy();
            }
        }

        /// <summary>
        /// Reads QtlSectionSkipLines lines and treats only the first of them as the column header.
        /// Each header cell matching Qualifier2DName becomes a text qualifier. Its ColumnIndex is
        /// the cell position, and its info is built from the matched text, which can be only part
        /// of the cell. With QtlSectionSkipLines = 0, nothing is read and no source-file qualifiers
        /// are set.
        /// </summary>
        public void ReadQtlDataSectionHeader(StreamReader streamReader, ref int streamLineIndex)
        {
            int skipLines = CommandInfo.ParserInfo.Header.QtlSectionSkipLines;
            string[] headerColumns = null;
            for (var i = 0; (!streamReader.EndOfStream) && i < skipLines; i++)
            {
                CancellationToken.ThrowIfCancellationRequested();
                // Blank or comment lines still count toward skipLines, because ReadStreamLine
                // returns null for them rather than reading further.
                var line = ReadStreamLine(CommandInfo, streamReader, ref streamLineIndex);
                if (i == 0)
                {
                    headerColumns = CommandInfo.SplitCommaSeparatedLine(line);
                }
            }

            if (headerColumns != null)
            {
                var qualifiers = new List<QualifierName>();
                for (var i = 0; i < headerColumns.Length; i++)
                {
                    var cell = headerColumns[i];
                    var match = QualifierFormattingModel.Qualifier2DName.Match(cell);
                    if (match.Success)
                    {
                        qualifiers.Add(new TextQualifierName()
                        {
                            ColumnIndex = i,
                            Info = new QualifierInfo(match.Value)
                        });
                    }
                }

                // When no cell matches, SourceFileQualifiers is left as it was.
                // QtlRecordsCollector.Reset sets it to null, so Reset must be called before this
                // method for the next file, not after it.
                if (qualifiers.Count > 0)
                {
                    QtlAddCommandInfo.VerifyUniqueQualifierNames(qualifiers);
                    CommandInfo.ParserInfo.SourceFileQualifiers = qualifiers;
                }
            }
        }
        #endregion

        #region --- Qtl inserting

        /// <summary>
        /// Matches an optional code followed by "(", then a signed decimal number, then an optional
        /// ")". For example, "A(3.5)" gives code A, value 3.5 and a closing parenthesis; "4.2"
        /// gives only the value; "A(3.5" gives the code without the parenthesis. The pattern is not
        /// anchored, so "abc 2" matches only the value 2.
        /// </summary>
        public static Regex LodCodeAndValue =
            new Regex(@"((?<code>.+)\()?(?<value>[+-]?([0-9]*[.])?[0-9]+)(?<right_par>\))?",
                RegexOptions.Compiled | RegexOptions.Singleline);

        /// <summary>
        /// Works in two phases. AddQtlString turns each data line into a ParsedLine with a resolved
        /// map id, and InsertCollectedQtlRecords then validates positions and writes each row
        /// through the abstract hooks. Subclasses supply the lookups and storage and may flush the
        /// buffer early.
        /// </summary>
        public abstract class QtlRecordsCollector
        {
            [NotNull]
            public QtlAddCommandInfo CommandInfo { get; protected set; }

            /// <summary>
            /// Counts rows that InsertQtlRecord accepted: inserted rows outside TestMode, or rows
            /// that passed validation in TestMode.
            /// </summary>
            public int RecordsLoaded { get; protected set; }

            /// <summary>
            /// These sets remove duplicates; InvalidQtlLines holds line numbers from the
            /// ReadStreamLine counter, so each bad line is listed once even if it failed several
            /// checks.
            /// </summary>
            [NotNull]
            public ISet<string> InvalidMapNames { get; protected set; }

            [NotNull]
            public ISet<string> InvalidTraitTerms { get; protected set; }

            [NotNull]
            public ISet<int> InvalidQtlLines { get; protected set; }

            /// <summary>
            /// Once set, it stops the read loop and any further AddQtlString calls. It is set by a
            /// failed column-count check in TestMode or by a failed insert outside TestMode.
            /// </summary>
            public bool FailedParsing { get; protected set; }

            /// <summary>
            /// Assigned by derived constructors such as DaoBasedQtlRecordsCollector; checked once
            /// per data line and once per inserted record.
            /// </summary>
            protected CancellationToken CancellationToken;

            /// <summary>
            /// Buffers rows between parsing and insertion; it is cleared by Reset and by the
            /// DAO-based subclass after each early flush.
            /// </summary>
            protected IList<ParsedLine> ParsedLines = new List<ParsedLine>();
            /// <summary>
            /// Limits the TestMode column-count check to the first data row after construction or
            /// Reset.
            /// </summary>
            private bool checkIndices;

            #region MapId parser

            /// <summary>
            /// Returning false marks the row's map name and line as invalid, and the row is dropped
            /// before insertion.
            /// </summary>
            protected abstract bool TryGetMapIdFromName(string mapName, out NumId mapId);


            #endregion


            #region TraitTermId parser

            /// <summary>
            /// Null means the term is unknown; the row is then reported as an invalid trait term.
            /// </summary>
            protected abstract NumId? GetTraitTermIdFromName(string termName);

            #endregion


            #region QTL inserter

            /// <summary>
            /// Returns null to reject the row; InsertQtlRecord then returns false and writes no
            /// qualifiers or mapping for it.
            /// </summary>
            protected abstract NumId? InsertQtl(ParsedLine parsedLine, NumId studyId,
                string qtlName, string accessionNo, string description, double? peakSkewness, double? avgLod,
                NumId runId, QtlModel.OpenEndType openEndedType);

            protected abstract void InsertQualifier(NumId qtlId, string qualName, string qualValue, AddMode addMode);

            /// <summary>
            /// The returned mapping id is what the mapping qualifiers and the confidence interval
            /// are attached to.
            /// </summary>
            protected abstract NumId InsertQtlMapping(ParsedLine parsedLine, NumId qtlId, string qtlName, string analysis, double startPos,
                double? endPos, double? lod, string lodCode, AddMode addMode);

            protected abstract void InsertMappingQualifier(NumId mappingId, string qualName, string qualValue, AddMode addMode);

            protected abstract void InsertQtlConfidenceInterval(NumId mappingId, double? extStart, double? extEnd, double? peakExactPos);
            #endregion

            public QtlRecordsCollector([NotNull] QtlAddCommandInfo commandInfo,
                CancellationToken cancellationToken)
            {
                this.CommandInfo = commandInfo;
                InvalidMapNames = new HashSet<string>();
                InvalidTraitTerms = new HashSet<string>();
                InvalidQtlLines = new HashSet<int>();

                this.checkIndices = true;
            }

            /// <summary>
            /// Restores per-file state so that counts, invalid-row reports and header-found
            /// qualifier columns from one file do not leak into the next.
            /// </summary>
            public virtual void Reset()
            {
                checkIndices = true;

                ParsedLines.Clear();
                RecordsLoaded = 0;
                InvalidMapNames.Clear();
                InvalidTraitTerms.Clear();
                InvalidQtlLines.Clear();
                FailedParsing = false;
                CommandInfo.ParserInfo.SourceFileQualifiers = null;
            }

            /// <summary>
            /// Parses every remaining line, then inserts the buffer only when no row was invalid,
            /// or always in TestMode. It then prints a summary and the invalid map names, trait
            /// terms and line numbers. Outside TestMode any invalid row ends with an exception
            /// after the report.
            /// </summary>
            public virtual void CollectQtlFromStream(StreamReader sr, ref int streamLineIndex)
            {
                while (!FailedParsing && !sr.EndOfStream)
                {
                    CancellationToken.ThrowIfCancellationRequested();
                    var line = ReadStreamLine(CommandInfo, sr, ref streamLineIndex);
                    if (line != null)
                    {
                        AddQtlString(line, streamLineIndex);
                    }
                }


                // Because && binds tighter than ||, this reads as (no invalid rows) or TestMode.
                // Outside TestMode, one bad map name therefore keeps every row still in the buffer
                // from being inserted.
                if (!InvalidMapNames.Any() && !InvalidTraitTerms.Any() && !InvalidQtlLines.Any() || CommandInfo.TestMode)
                {
                    // If TestMode, then no invalid records but there may be qtl names or traits.
                    // Insert records into dao.
                    InsertCollectedQtlRecords();
                }


                // Computed after insertion, because InsertQtlRecord and InsertQtl add lines to
                // InvalidQtlLines and InvalidTraitTerms.
                bool success = !InvalidMapNames.Any() && !InvalidTraitTerms.Any() && !InvalidQtlLines.Any();
                if (CommandInfo.VerboseMode || CommandInfo.TestMode)
                {
                    if (RecordsLoaded == 0)
                    {
                        CommandInfo.MessageLogger?.WriteLine(MessageType.Warning, "    No QTL records were " + (CommandInfo.TestMode ? "parsed!" : "loaded!"));
                    }
                    else
                    {
                        CommandInfo.MessageLogger?.WriteLine(string.Format("    Total {0} QTLs have been ", RecordsLoaded) + (CommandInfo.TestMode ? "parsed." : "loaded."));
                    }
                }

                if (!success)
                {
                    if (CommandInfo.TestMode)
                    {
                        CommandInfo.PrintTestError(" - Some QTL records are invalid, see log above and summary below", true);
                    }

                    if (InvalidMapNames.Any())
                    {
                        CommandInfo.MessageLogger?.WriteLine(MessageType.Warning,
                            $"    Invalid map names (column {CommandInfo.ParserInfo.ColumnIndices.MapName}):");
                        foreach (var invalidName in InvalidMapNames)
                            CommandInfo.MessageLogger?.WriteLine(MessageType.Warning, $"      {invalidName}");
                    }
                    if (InvalidTraitTerms.Any())
                    {
                        // TraitTermAccession is non-null here, because trait term names are read,
                        // and can become invalid, only when that column is configured.
                        CommandInfo.MessageLogger?.WriteLine(MessageType.Warning,
                            $"    Invalid trait terms (column {CommandInfo.ParserInfo.ColumnIndices.TraitTermAccession.Value}):");
                        foreach (var invalidName in InvalidTraitTerms)
                            CommandInfo.MessageLogger?.WriteLine(MessageType.Warning, $"      {invalidName}");
                    }
                    if (InvalidQtlLines.Any())
                    {
                        CommandInfo.MessageLogger?.WriteLine(MessageType.Warning, "    Invalid records (line indices):");
                        foreach (var invalidLine in InvalidQtlLines)
                            CommandInfo.MessageLogger?.WriteLine(MessageType.Warning, $"      {invalidLine}");
                    }
                    if (!CommandInfo.TestMode)
                    {
                        throw new QualaraException("Cannot go on because of invalid data in records");
                    }
                }
            }

            /// <summary>
            /// Splits the line and resolves its map id, then reads the optional trait term and
            /// marker columns and buffers a ParsedLine. A row whose map name is unknown is recorded
            /// as invalid and skipped. Any exception, such as a configured column index past the
            /// end of a short row, is rethrown with the line number attached.
            /// </summary>
            protected virtual void AddQtlString(string qtlString, int lineIndex)
            {
                if (FailedParsing)
                {
                    return;
                }
                try
                {
                    var parts = CommandInfo.SplitCommaSeparatedLine(qtlString);

                    // The column count is checked only in TestMode and only on the first row;
                    // outside TestMode a short row shows up as the wrapped index exception below.
                    if (CommandInfo.TestMode && checkIndices)
                    {
                        checkIndices = false;
                        if (!CommandInfo.ValidateColumnIndices(parts.Length))
                        {
                            // Setting FailedParsing also ends the while loop in
                            // CollectQtlFromStream after this line.
                            FailedParsing = true;
                            return;
                        }
                    }

                    // Map name
                    string mapName = parts[CommandInfo.ParserInfo.ColumnIndices.MapName];
                    NumId mapId;
                    if (!TryGetMapIdFromName(mapName, out mapId))
                    {
                        InvalidMapNames.Add(mapName);
                        InvalidQtlLines.Add(lineIndex);
                        if (CommandInfo.TestMode || CommandInfo.VerboseMode)
                        {
                            CommandInfo.MessageLogger?.WriteLine(
                                MessageType.Warning, $"      invalid map name at line {lineIndex}");
                        }
                        return;
                    }

                    // traitname
                    string accessionTermName = null;
                    if (CommandInfo.ParserInfo.ColumnIndices.TraitTermAccession != null)
                        accessionTermName = parts[CommandInfo.ParserInfo.ColumnIndices.TraitTermAccession.Value];

                    // Empty marker cells come back as null, so later code only needs null checks
                    // to skip absent markers.
                    string leftMarkerName = ReadMarkerNameFromColumn(parts, CommandInfo.ParserInfo.ColumnIndices.StartMarkerName);
                    string rightMarkerName = ReadMarkerNameFromColumn(parts, CommandInfo.ParserInfo.ColumnIndices.EndMarkerName);
                    string peakMarkerName = ReadMarkerNameFromColumn(parts, CommandInfo.ParserInfo.ColumnIndices.PeakMarkerName);

                    AddNewParsedLine(new ParsedLine
                    {
                        LineIndex = lineIndex,
                        Columns = parts,
                        MapId = mapId,
                        TraitTermName = accessionTermName,
                        LeftMarkerName = leftMarkerName,
                        RightMarkerName = rightMarkerName,
                        PeakMarkerName = peakMarkerName
                    });
                }
                catch (Exception ex)
                {
                    throw new QualaraException(string.Format("Failed parsing line {0}", lineIndex), ex);
                }
            }

            /// <summary>
            /// A hook that subclasses override to add bookkeeping, such as size-based flushing,
            /// before buffering the row.
            /// </summary>
            protected virtual void AddNewParsedLine(ParsedLine parsedLine)
            {
                ParsedLines.Add(parsedLine);
            }

            /// <summary>
            /// Returns null when the column is not configured or the cell is empty; otherwise the
            /// raw cell text.
            /// </summary>
            protected string ReadMarkerNameFromColumn(string[] columns, int? column)
            {
                if (column != null)
                {
                    var strValue = columns[column.Value];
                    if (string.IsNullOrEmpty(strValue))
                    {
                        return null;
                    }
                    return strValue;
                }
                return null;
            }

            /// <summary>
            /// Outside TestMode, the first rejected row sets FailedParsing and stops the loop,
            /// leaving later rows unwritten. In TestMode every row is checked so that all problems
            /// are reported. Only accepted rows increase RecordsLoaded.
            /// </summary>
            protected virtual void InsertCollectedQtlRecords()
            {
                foreach (var parsedLine in ParsedLines)
                {
                    CancellationToken.ThrowIfCancellationRequested();
                    if (!InsertQtlRecord(parsedLine))
                    {
                        if (!CommandInfo.TestMode)
                        {
                            FailedParsing = true;
                            return;
                        }

                        continue;
                    }

                    ++RecordsLoaded;
                }
            }


            /// <summary>
            /// Leaves both outputs null, without a message, when the column is unset or the cell is
            /// empty. Otherwise the number must parse with CommandInfo.NumberFormat. The code is
            /// kept only if the closing parenthesis matched, and an unparsable LOD only logs a
            /// warning without rejecting the row.
            /// </summary>
            private void ParseLodFromLineColumn(ref ParsedLine parsedLine, int? column, out double? lod, out string lodCode)
            {
                lod = null;
                lodCode = null;
                if (column == null)
                {
                    return;
                }
                var lodStr = parsedLine.Columns[column.Value];
                if (string.IsNullOrEmpty(lodStr))
                {
                    return;
                }
                var match = LodCodeAndValue.Match(lodStr);
                if (match.Success && match.Groups["value"].Success
                    && double.TryParse(match.Groups["value"].Value, NumberStyles.Number, CommandInfo.NumberFormat,
                        out var dval))
                {
                    lod = dval;

                    if (match.Groups["code"].Success)
                    {
                        if (match.Groups["right_par"].Success)
                        {
                            lodCode = match.Groups["code"].Value;
                        }
                        else
                        {
                            CommandInfo.MessageLogger?.WriteLine(
                                MessageType.Warning,
                                $"        (can't parse LOD-code from '{lodStr}' (column #{column}), line #{parsedLine.LineIndex})");
                        }
                    }
                }
                if (lod == null)
                {
                    CommandInfo.MessageLogger?.WriteLine(MessageType.Warning,
                        $"        (can't parse LOD from '{lodStr}' (column #{column}), line #{parsedLine.LineIndex})");
                }
            }

            /// <summary>
            /// There is no empty-cell check, so an empty cell fails TryParse, logs a warning and
            /// yields null; a parse failure never rejects the row.
            /// </summary>
            private double? ParseDoubleFromLineColumn(ref ParsedLine parsedLine, int? column)
            {
                if (column == null)
                {
                    return null;
                }
                var lodStr = parsedLine.Columns[column.Value];
                if (double.TryParse(lodStr, NumberStyles.Number, CommandInfo.NumberFormat, out var dval))
                {
                    return dval;
                }
                CommandInfo.MessageLogger?.WriteLine(MessageType.Warning,
                    $"        (can't parse float from '{lodStr}' (column #{column}), line #{parsedLine.LineIndex})");
                return null;
            }

            /// <summary>
            /// Returns false only when a non-empty cell fails to parse; an unset column or an empty
            /// cell gives a null position and true. With base-pair units, int.TryParse uses its
            /// default integer style, so "1500" passes but "1500.5" fails and is logged as an
            /// error.
            /// </summary>
            private bool ParseCoordinateFromLineColumn(ref ParsedLine parsedLine, int? column, out double? pos)
            {
                pos = null;
                if (column == null)
                {
                    return true;
                }
                var str = parsedLine.Columns[column.Value];
                if (string.IsNullOrEmpty(str))
                {
                    return true;
                }
                var isPhysicalPos = CommandInfo.DistanceUnit == Maps.DistanceUnitTypes.BP_DU;
                if (isPhysicalPos)
                {
                    if (int.TryParse(str, out var ival))
                    {
                        pos = ival;
                        return true;
                    }
                }
                else
                {
                    if (double.TryParse(str, NumberStyles.Number, CommandInfo.NumberFormat, out var dval))
                    {
                        pos = dval;
                        return true;
                    }
                }
                CommandInfo.MessageLogger?.WriteLine(MessageType.Error,
                    "Cannot parse " + (isPhysicalPos ? "int" : "float") + " coordinate." +
                    (isPhysicalPos ? " (mapset has physical coordinates)" : "") +
                    $" Value is '{str}', column #{column}, line #{parsedLine.LineIndex}");
                return false;
            }

            /// <summary>
            /// Parses LOD, skewness and the five coordinates. It rejects the row when a coordinate
            /// does not parse, when start, peak and end are all missing, or when the peak lies
            /// outside [start, end]. Outside TestMode it returns at the first such failure. In
            /// TestMode it keeps going to collect every failure and a trait-term check, and it
            /// returns before any write.
            /// </summary>
            protected virtual bool InsertQtlRecord(ParsedLine parsedLine)
            {
                bool success = true;
                bool posSuccess = true;

                var iColumns = CommandInfo.ParserInfo.ColumnIndices;

                // Pos
                ParseLodFromLineColumn(
                    ref parsedLine, iColumns.Lod, out double? lod, out string lodCode);
                double? peakSkewness = ParseDoubleFromLineColumn(
                    ref parsedLine, iColumns.PeakSkewness);

                QtlModel.OpenEndType openEndType = QtlModel.OpenEndType.None;
                // The non-short-circuit & makes every coordinate column parse, so each bad cell
                // logs its own error instead of only the first.
                posSuccess = posSuccess & ParseCoordinateFromLineColumn(
                                 ref parsedLine, iColumns.Start, out double? startPos);
                posSuccess = posSuccess & ParseCoordinateFromLineColumn(
                                 ref parsedLine, iColumns.Peak, out double? peakPos);
                posSuccess = posSuccess & ParseCoordinateFromLineColumn(
                                 ref parsedLine, iColumns.End, out double? endPos);
                posSuccess = posSuccess & ParseCoordinateFromLineColumn(
                                 ref parsedLine, iColumns.ExtStart, out double? extStart);
                posSuccess = posSuccess & ParseCoordinateFromLineColumn(
                                 ref parsedLine, iColumns.ExtEnd, out double? extEnd);
                if (!posSuccess)
                {
                    success = false;
                    InvalidQtlLines.Add(parsedLine.LineIndex);
                    if (!CommandInfo.TestMode)
                    {
                        return success;
                    }
                }
                // The open-end type follows from which bounds are missing. For example, start
                // null, peak 10 and end 20 gives OpenStart, while only a peak gives OpenBoth.
                if (startPos == null && peakPos == null && endPos == null)
                {
                    CommandInfo.MessageLogger?.WriteLine(MessageType.Warning,
                        $"      Can't define qtl position, must provide at least one (start/peak/end), line #{parsedLine.LineIndex}");
                    success = false;
                    InvalidQtlLines.Add(parsedLine.LineIndex);
                    if (!CommandInfo.TestMode)
                    {
                        return success;
                    }
                }
                else if (startPos == null && endPos == null)
                {
                    openEndType = QtlModel.OpenEndType.OpenBoth;
                }
                else if (startPos == null)
                {
                    openEndType = QtlModel.OpenEndType.OpenStart;
                }
                else if (endPos == null)
                {
                    openEndType = QtlModel.OpenEndType.OpenEnd;
                }
                // When all three positions exist, the computed skewness replaces any value from
                // the skewness column. For example, start 10, peak 12 and end 20 give (12 - 10) /
                // (20 - 10) = 0.2, and a zero-width span gives 0.
                if (startPos != null && peakPos != null && endPos != null)
                {
                    if (!QualaraUtil.DoublesEqual(startPos.Value, endPos.Value))
                        peakSkewness = (peakPos - startPos) / (endPos - startPos);
                    else
                        peakSkewness = 0;
                }
                // Comparisons with a null value are false, so only a known skewness is checked,
                // and the bounds 0 and 1 are allowed. Peak 25 with start 10 and end 20 gives 1.5
                // and rejects the row.
                if (peakSkewness != null && ((peakSkewness < 0 || peakSkewness > 1)))
                {
                    CommandInfo.MessageLogger?.WriteLine(MessageType.Warning,
                        $"      Peak is not between start and end, line #{parsedLine.LineIndex}");
                    success = false;
                    InvalidQtlLines.Add(parsedLine.LineIndex);
                    if (!CommandInfo.TestMode)
                    {
                        return success;
                    }
                }
                // Outside TestMode, resolving the trait term is left to the InsertQtl
                // implementation.
                if (CommandInfo.TestMode)
                {
                    // No Qtl row in test mode, but the trait term is still resolved so that
                    // unknown terms are reported.
                    if (!string.IsNullOrEmpty(parsedLine.TraitTermName)
                        && GetTraitTermIdFromName(parsedLine.TraitTermName) == null)
                    {
                        InvalidTraitTerms.Add(parsedLine.TraitTermName);
                        InvalidQtlLines.Add(parsedLine.LineIndex);
                        CommandInfo.MessageLogger?.WriteLine(
                            MessageType.Warning, $"      invalid trait term at line {parsedLine.LineIndex}");
                        success = false;
                    }
                    return success;
                }

                // The QTL name column has no null check, so its index must always be configured.
                string qtlName = parsedLine.Columns[iColumns.QtlName];
                string qtlAccession = iColumns.QtlAccession != null
                    ? parsedLine.Columns[iColumns.QtlAccession.Value]
                    : null;
                string qtlDescription = iColumns.QtlDescription != null
                    ? parsedLine.Columns[iColumns.QtlDescription.Value]
                    : null;
                var qtlId = InsertQtl(parsedLine,
                    CommandInfo.StudyId.Value, qtlName, qtlAccession, qtlDescription, peakSkewness, lod,
                    CommandInfo.RunId.GetValueOrDefault(), openEndType);
                if (qtlId == null)
                {
                    return false;
                }

                InsertQualifiers(parsedLine, qtlId.Value);

                // A missing start is filled from peak, then from end. The earlier return outside
                // TestMode guarantees at least one of the three exists, so startPos.Value is set.
                // For example, only end 30 gives start 30 and end 30, while start 5 alone leaves
                // end null.
                if (startPos == null)
                {
                    var firstValid = peakPos ?? endPos;
                    startPos = firstValid;
                }
                if (endPos == null)
                {
                    if (peakPos != null)
                    {
                        endPos = peakPos;
                    }
                }

                var mappingId = InsertQtlMapping(parsedLine,
                    qtlId.Value, qtlName, null, startPos.Value, endPos, lod,
                    lodCode, CommandInfo.MappingAddMode);
                InsertMappingQualifiers(parsedLine, mappingId);
                // The exact peak is passed even when it was also used above to fill a missing end.
                InsertQtlConfidenceInterval(mappingId, extStart, extEnd, peakPos);
                return success;
            }


            /// <summary>
            /// Writes configured QTL qualifiers plus any qualifier columns found in the file
            /// header, reading each from its ColumnIndex and skipping empty cells. Each entry is
            /// cast to TextQualifierName, so any other QualifierName kind here throws
            /// InvalidCastException.
            /// </summary>
            protected void InsertQualifiers(ParsedLine parsedLine, NumId qtlId)
            {
                IEnumerable<QualifierName> pars = CommandInfo.ParserInfo.QtlQualifiers;
                if (CommandInfo.ParserInfo.SourceFileQualifiers != null)
                {
                    pars = pars.Concat(CommandInfo.ParserInfo.SourceFileQualifiers);
                }

                foreach (var qual in pars)
                {
                    var qname = (TextQualifierName) qual;
                    var cellValue = parsedLine.Columns[qname.ColumnIndex];
                    if (!string.IsNullOrEmpty(cellValue))
                    {
                        InsertQualifier(qtlId, qual.Info.Name, cellValue, CommandInfo.QtlQualifierAddMode);
                    }
                }
            }

            /// <summary>
            /// Like InsertQualifiers, but uses only the configured mapping qualifiers; header-found
            /// columns are attached to the QTL, not to the mapping.
            /// </summary>
            protected void InsertMappingQualifiers(ParsedLine parsedLine, NumId mappingId)
            {
                foreach (var qual in CommandInfo.ParserInfo.MappingQualifiers)
                {
                    var qname = (TextQualifierName)qual;
                    var cellValue = parsedLine.Columns[qname.ColumnIndex];
                    if (!string.IsNullOrEmpty(cellValue))
                    {
                        InsertMappingQualifier(mappingId, qual.Info.Name, cellValue,
                            CommandInfo.MappingQualifierAddMode);
                    }
                }
            }
        }

        /// <summary>
        /// AddMarkerName receives each non-empty marker name during parsing; InsertOrSelectMarker
        /// is called at insert time to get the marker id for the row's map.
        /// </summary>
        public interface IMarkerLookup
        {
            void AddMarkerName([NotNull] string markerName, NumId mapId);

            NumId InsertOrSelectMarker([NotNull] string markerName, NumId mapId);
        }

        public interface ITracksHelper
        {
            NumId GetTrackIdForMap(NumId mapId);
        }

        /// <summary>
        /// Writes records through DAO bulk commands. Buffered rows are inserted early once their
        /// cell text would pass a size limit, and pending bulk commands are executed when a DAO
        /// reports the need. An optional callback commits after every CommitFrequency accepted
        /// rows.
        /// </summary>
        public abstract class DaoBasedQtlRecordsCollector : QtlRecordsCollector
        {
            public delegate void CommitChangesDelegate();

            /// <summary>
            /// 4 * 1024 * 1024 = 4,194,304 characters of cell text per batch.
            /// </summary>
            private const int COLLECT_TEXT_MAX_LENGTH = 4*1024*1024;

            private readonly ITracksHelper tracksHelper;
            private readonly IMarkerLookup markerLookupHelper;
            private readonly IQtlWriterDao qtlWriterDao;
            private readonly Mappings.IMappingsWriterDao mappingsDao;
            private readonly CommitChangesDelegate commitChangesDelegate;
            /// <summary>
            /// The schema's open-end support is checked at most once per instance; Reset does not
            /// clear this flag.
            /// </summary>
            private bool isOpenEndSupportChecked;
            /// <summary>
            /// Sums the cell lengths of buffered rows; delimiters and quotes removed by splitting
            /// are not counted.
            /// </summary>
            private int charsCollected;

            public DaoBasedQtlRecordsCollector([NotNull] QtlAddCommandInfo commandInfo,
                [NotNull] IQtlWriterDao qtlWriterDao,
                [NotNull] Mappings.IMappingsWriterDao mappingsDao,
                [NotNull] ITracksHelper tracksHelper,
                [NotNull] IMarkerLookup markerLookupHelper,
                CancellationToken cancellationToken,
                CommitChangesDelegate commitChangesDelegate = null) : base(commandInfo, cancellationToken)
            {
                this.tracksHelper = tracksHelper;
                this.markerLookupHelper = markerLookupHelper;
                this.qtlWriterDao = qtlWriterDao;
                this.mappingsDao = mappingsDao;
                this.CancellationToken = cancellationToken;
                this.commitChangesDelegate = commitChangesDelegate;
            }

            /// <summary>
            /// The base state is cleared first, then pending bulk commands are executed so that the
            /// previous file's records are committed before the next file starts.
            /// </summary>
            public override void Reset()
            {
                base.Reset();
                ExecuteBulkCommands();
                charsCollected = 0;
            }


            /// <summary>
            /// Commits in the order QTLs, QTL qualifiers, mapping records, confidence intervals,
            /// which is the order in which InsertQtlRecord creates them.
            /// </summary>
            private void ExecuteBulkCommands()
            {
                qtlWriterDao.CommitInsertedQtls();
                qtlWriterDao.CommitInsertedQualifiers();
                mappingsDao.CommitInsertedRecords();
                qtlWriterDao.CommitInsertedConfidenceIntervals();
            }

            protected override void AddNewParsedLine(ParsedLine parsedLine)
            {
                // The limit check runs before the new row's length is added, so a row that would
                // pass the limit starts the next batch. For example, with 4,194,000 characters
                // buffered and a 500-character row, the buffer is inserted and the counter
                // restarts at 500.
                int textLengthOfNewLine = parsedLine.Columns.Sum(c => c.Length);
                InsertCollectedRecordsIfNeeded(textLengthOfNewLine);
                charsCollected += textLengthOfNewLine;
                // Markers are registered with the lookup while parsing, ahead of
                // InsertOrSelectMarker calls at insert time.
                foreach (var markerName in new[] { parsedLine.LeftMarkerName, parsedLine.PeakMarkerName, parsedLine.RightMarkerName })
                {
                    if (!string.IsNullOrEmpty(markerName))
                    {
                        // Inserting markers
                        markerLookupHelper.AddMarkerName(markerName, parsedLine.MapId);
                    }
                }
                base.AddNewParsedLine(parsedLine);
            }

            protected void InsertCollectedRecordsIfNeeded(int newDataLength)
            {
                if (charsCollected + newDataLength > COLLECT_TEXT_MAX_LENGTH)
                {
                    // insert
                    InsertCollectedQtlRecords();
                    ParsedLines.Clear();
                    charsCollected = 0;
                }
            }

            /// <summary>
            /// RecordsLoaded is incremented only after this returns, so RecordsLoaded + 1 is the
            /// count including this row. With CommitFrequency 1000, the callback runs after the
            /// 1000th, 2000th and later accepted rows; it never runs in TestMode or for rejected
            /// rows.
            /// </summary>
            protected override bool InsertQtlRecord(ParsedLine parsedLine)
            {
                bool res = base.InsertQtlRecord(parsedLine);
                if (res && !CommandInfo.TestMode && commitChangesDelegate != null)
                {
                    if (CommandInfo.CommitFrequency != null &&
                        ((RecordsLoaded + 1) % CommandInfo.CommitFrequency == 0))
                    {
                        commitChangesDelegate();
                        if (CommandInfo.VerboseMode)
                        {
                            CommandInfo.MessageLogger?.WriteLine(string.Format("      Loaded {0} QTLs.", RecordsLoaded + 1));
                        }
                    }
                }

                return res;
            }

            /// <summary>
            /// Checks open-end support once, resolves the three marker ids and the trait term, and
            /// executes pending bulk commands if needed before inserting the QTL. An unknown trait
            /// term records the row as invalid and, outside TestMode, returns null so the row is
            /// rejected.
            /// </summary>
            protected override NumId? InsertQtl(ParsedLine parsedLine,
                NumId studyId, string qtlName, string accessionNo, string description, double? peakSkewness, double? avgLod,
                NumId runId, QtlModel.OpenEndType openEndedType)
            {
                if (openEndedType != QtlModel.OpenEndType.None && !isOpenEndSupportChecked)
                {
                    isOpenEndSupportChecked = true;
                    if (!qtlWriterDao.OpenEndedSupported)
                    {
                        var err = string.Format("Your current schema doesn't support OpenEnded type (column '{0}') (and it is required by some records, like at #{1})",
                            "open_ended", parsedLine.LineIndex);
                        // In TestMode a missing open-end column is reported once and insertion
                        // continues; outside it the whole run stops.
                        if (CommandInfo.TestMode)
                        {
                            CommandInfo.PrintTestError(err, true);
                        }
                        else
                        {
                            throw new QualaraException(err);
                        }
                    }
                }

                NumId? startMarkerId = null;
                NumId? peakMarkerId = null;
                NumId? endMarkerId = null;
                // Marker names are already null for empty cells, so only null needs to be tested
                // here.
                if (parsedLine.LeftMarkerName != null)
                {
                    startMarkerId = markerLookupHelper
                        .InsertOrSelectMarker(parsedLine.LeftMarkerName, parsedLine.MapId);
                }
                if (parsedLine.RightMarkerName != null)
                {
                    endMarkerId = markerLookupHelper
                        .InsertOrSelectMarker(parsedLine.RightMarkerName, parsedLine.MapId);
                }
                if (parsedLine.PeakMarkerName != null)
                {
                    peakMarkerId = markerLookupHelper
                        .InsertOrSelectMarker(parsedLine.PeakMarkerName, parsedLine.MapId);
                }

                NumId? traitTermId = null;
                if (!string.IsNullOrEmpty(parsedLine.TraitTermName))
                {
                    traitTermId = GetTraitTermIdFromName(parsedLine.TraitTermName);
                    if (traitTermId == null)
                    {
                        InvalidTraitTerms.Add(parsedLine.TraitTermName);
                        InvalidQtlLines.Add(parsedLine.LineIndex);
                        if (CommandInfo.TestMode || CommandInfo.VerboseMode)
                        {
                            CommandInfo.MessageLogger?.WriteLine(
                                MessageType.Warning, $"      invalid trait term at line {parsedLine.LineIndex}");
                        }
                        if (!CommandInfo.TestMode)
                            return null;
                    }
                }

                // Bulk commands are executed before the insert so that the DAO's pending batch is
                // written first.
                if (qtlWriterDao.IsBulkCommandNeedToBeExecuted())
                {
                    ExecuteBulkCommands();
                }
                return qtlWriterDao.InsertQtl(studyId, qtlName, accessionNo, description, startMarkerId, endMarkerId, peakMarkerId,
                    peakSkewness, avgLod, runId,
                    traitTermId, openEndedType);
            }

            protected override void InsertQualifier(NumId qtlId, string qualName, string qualValue, AddMode addMode)
            {
                qtlWriterDao.InsertQtlQualifier(qtlId, qualName, qualValue, addMode);
            }

            protected override NumId InsertQtlMapping(ParsedLine parsedLine, NumId qtlId, string qtlName, string analysis, double startPos, double? endPos,
                double? lod, string lodCode, AddMode addMode)
            {
                if (mappingsDao.IsBulkCommandNeedToBeExecuted())
                {
                    ExecuteBulkCommands();
                }

                // The track is looked up per row from the row's map id, so rows on different maps
                // can go to different tracks.
                var trackId = tracksHelper.GetTrackIdForMap(parsedLine.MapId);
                return mappingsDao.InsertQtlMapping(trackId, qtlId, qtlName,
                    null, startPos, endPos, lod, lodCode, addMode);
            }

            protected override void InsertMappingQualifier(NumId mappingId, string qualName, string qualValue, AddMode addMode)
            {
                mappingsDao.InsertMappingQualifier(mappingId, qualName, qualValue, addMode);
            }

            protected override void InsertQtlConfidenceInterval(NumId mappingId, double? extStart, double? extEnd, double? peakExactPos)
            {
                // An interval is written only when at least one extended bound exists; a peak
                // position alone does not create one.
                if (extStart != null || extEnd != null)
                {
                    // Both DAOs are checked, because the interval goes through the QTL writer but
                    // refers to a mapping id from the mappings DAO.
                    if (mappingsDao.IsBulkCommandNeedToBeExecuted() || qtlWriterDao.IsBulkCommandNeedToBeExecuted())
                    {
                        ExecuteBulkCommands();
                    }
                    qtlWriterDao.InsertOrUpdateQtlConfidenceInterval(mappingId, extStart, extEnd, peakExactPos);
                }
            }
        }
        #endregion


        #region -- Private stuff
        /// <summary>
        /// Values from the study section; each is null when its key is not configured or absent.
        /// </summary>
        private struct SourceHeader
        {
            public string MapSet { get; set; }

            public string StudyName { get; set; }

            public string StudyDescription { get; set; }

            public IList<KeyValuePair<string, string>> StudyQualifiers { get; set; }

            public string DataSource { get; set; }

            public string Genotype { get; set; }
        }


        public delegate bool TrackNameExistForMapSetDelegate(
            string trackName, NumId mapSetId);


        public delegate string InsertSourceDelegate(
            string source);


        public delegate NorveRel.CommonModels.MapSetItem GetMapSetByAccessionDelegate(
            string mapSetAccession);

        /// <summary>
        /// One buffered data row. LineIndex is the stream line number used in every message.
        /// Columns holds all split cells, and the marker names are null when absent or empty.
        /// </summary>
        public struct ParsedLine
        {
            public int LineIndex;
            public string[] Columns;
            public NumId MapId;
            public string TraitTermName;
            public string LeftMarkerName;
            public string RightMarkerName;
            public string PeakMarkerName;
        }
        #endregion
    }
}
