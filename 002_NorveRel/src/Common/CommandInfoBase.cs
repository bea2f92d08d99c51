/*
 * Base for commands configured from INI files. It reads the ProcessRun, MapSet, MapMapping,
 * AnnotationSearches, DbSequences and TranslationCode sections into properties, checks those
 * values against a QualaraDb, and reports every check through an optional IMessageLogger. Test
 * mode is stateful and order-dependent. StartTest creates the pass/fail counter and sets the
 * indent. PrintValidation and PrintTestError then add to the counter and to the list of failed
 * names. PrintTestResults or AbortTest restore the saved indent. For map mapping,
 * ReadMapMappingSection must fill MapMapping, LoadListedMapsOnly and MapsIdentifiedBy before
 * ReadMapMapping can build MapDetails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using EvvoLia.Sequence;
using Qualara.Cache;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.DataStore;
using Qualara.Db;
using Qualara.Db.Factory;
using Qualara.Exceptions;
using Qualara.IO;

using NorveRel.Tracks;
using JetBrains.Annotations;
using static NorveRel.CommonModels.Maps;

using NorveRel.Sequence;
using NorveRel.Storage;
using NorveRel.Tree;
using NorveRel.Version;
using Humanizer;

namespace NorveRel.Common
{
    /// <summary>
    /// Holds per-command settings and the test-mode counters. Subclasses call the protected
    /// Read*Section helpers to fill them, then call the validation helpers.
    /// </summary>
    public abstract class CommandInfoBase
    {
        /// <summary>
        /// Every occurrence in a source path is replaced by DataDir in ExtendFilePathWithVars. A
        /// path that uses it while DataDir is empty throws.
        /// </summary>
        public const string DATA_DIR_PLACEHOLDER = "$DATA";
        public const string TEMP_BLAST_SUBFOLDER = "_blast";
        /// <summary>
        /// Logger indent applied by StartTest for the lines that follow. The previous indent is
        /// saved in loggerOriginalIndent so it can be restored.
        /// </summary>
        public const int FIRST_LEVEL_INDENT = 2;
        public const int NMAX_TESTS_FAILED = 0;
        protected const int TRACK_DESCRIPTION_MAX_LENGTH = 4000;
        
        /// <summary>
        /// Filled by ReadRunSection from the optional ProcessRun section. It stays null when that
        /// section or key is absent.
        /// </summary>
        public NumId? RunId { get; set; } // The command can be part of a Run

        /// <summary>
        /// Also filled by ReadRunSection. It is null when the ProcessRun section is absent.
        /// </summary>
        public string RunDescription { get; set; }
        /// <summary>
        /// Static, so one value is shared by every command instance. Any path containing $DATA
        /// depends on it being set before sources are read.
        /// </summary>
        public static string DataDir = "";

        public const string KEY_MAPSETID = "MapSetId";
        /// <summary>
        /// When this holds a valid id, ValidateExistingMapSet uses it and ignores MapSetPath.
        /// </summary>
        public NumId? MapSetId { get; set; }

        public const string KEY_MAPSETPATH = "MapSetPath";
        /// <summary>
        /// Used only when MapSetId is absent. A successful lookup in ValidateExistingMapSet writes
        /// the resolved id back into MapSetId.
        /// </summary>
        public string MapSetPath { get; set; }

        /// <summary>
        /// File map name to database map key, taken from the MapMapping section with its two
        /// reserved keys removed. GetMapMappingFromIniSection guarantees its values are unique,
        /// which ReadMapMapping relies on when it inverts the dictionary.
        /// </summary>
        public IDictionary<string, string> MapMapping { get; protected set; }

        const string KEY_LOAD_LISTED_MAPS_ONLY = "LoadListedMapsOnly";

        /// <summary>
        /// When true, maps without an explicit MapMapping entry get no file name in ReadMapMapping.
        /// They are also reported as skipped, not as errors, by ValidateMapNames.
        /// </summary>
        public bool LoadListedMapsOnly { get; protected set; }

        /// <summary>
        /// Chooses which database field a file map name is compared with. None means any of name,
        /// accession, id or genome DNA id may match, depending on the method.
        /// </summary>
        public enum MapIdType
        {
            None,
            MapName,
            AccessionNo,
            MapId,
            GenomeDnaId
        }

        public const string KEY_MAPS_IDENTIFIED_BY = "MapsIdentifiedBy";

        /// <summary>
        /// Set from the MapsIdentifiedBy key by ReadMapMappingSection. It defaults to None when
        /// that key is absent.
        /// </summary>
        public MapIdType MapsIdentifiedBy { get; set; }

        protected static string[] KEYS_REBUILD_INDEX = { "RebuildSearchIndex", "Searchable", "RebuildIndex", "IsSearchable" };

        public NumberFormatInfo NumberFormat { get; set; }

        public QualaraDbSequenceMap DbSequenceMap { get; set; }

        public IMessageLogger MessageLogger { get; protected set; }

        /// <summary>
        /// Counts of validations by outcome: true for passed, false for failed. It is null until
        /// StartTest runs, so nothing is counted before that.
        /// </summary>
        protected IDictionary<bool, int> Result;
        /// <summary>
        /// Messages of failed validations and registered test errors, listed by name in
        /// PrintTestResults.
        /// </summary>
        protected List<string> TestsFailed = new QualaraList<string>();
        protected bool TestAborted;
        protected readonly CancellationToken CancellationToken;

        /// <summary>
        /// Indexes Result, so StartTest must have run first or this throws a
        /// NullReferenceException.
        /// </summary>
        public bool IsTestFailed => TestAborted || Result[false] > 0;
        /// <summary>
        /// Incremented only by PrintWarning. It only decides whether the success summary ends with
        /// " with warnings".
        /// </summary>
        protected int nWarnings; // a sugestion or warning
        public bool MuteMassiveOutput { get; set; }
        /// <summary>
        /// Built by ReadMapMapping; it is null until that runs.
        /// </summary>
        public MappingDetails MapDetails { get; protected set; }

        /// <summary>
        /// Map name to translation code. A "*" key is excluded from the check that every name
        /// exists in the file.
        /// </summary>
        public IDictionary<string, int> MapTranslationCodeDict { get; set; }

        /// <summary>
        /// Lookup of database map details keyed by the name a data file uses for the map. One
        /// database map may be stored under several keys.
        /// </summary>
        public class MappingDetails
        {
            public Dictionary<string, MapDetails> MapDict { get; private set; }


            public MappingDetails()
            {
                MapDict =  new Dictionary<string, MapDetails>();
               
            }

            /// <summary>
            /// With None, scans entries in enumeration order and returns the first whose key, name,
            /// accession, id or genome DNA id equals key. Any other type does only an exact key
            /// lookup and ignores the identifier fields. A miss returns default.
            /// </summary>
            public MapDetails GetMapDetails(MapIdType mapIdType, string key)
            {
                if (mapIdType == MapIdType.None)
                {
                    foreach (var pair in MapDict)
                    {
                        if (key == pair.Key || key == pair.Value.Name || key == pair.Value.Accession || key == pair.Value.Id.ToString()
                            || key == pair.Value.GenomeDnaId.ToString())
                        {
                            return pair.Value;
                        }
                    }

                    return default;
                }

                return MapDict.TryGetValue(key, out var map) ? map : default;
            }

            public void AddOrUpdate(string fileMapName, MapDetails map)
            {
                // A null file name gets a synthetic key built from the current count. For example,
                // the fourth entry added with no name is stored as not_specified_prefix_3. An
                // existing key is overwritten, so the last map added under a name wins.
                MapDict[fileMapName ?? $"not_specified_prefix_{MapDict.Count}"] = map;
            }

            /// <summary>
            /// Unlike GetMapDetails, this searches only the stored values' fields, never the
            /// dictionary keys. None and any unlisted type fall back to testing all four fields.
            /// </summary>
            public bool Contains(MapIdType keyType, string searchedKey)
            {
                switch (keyType)
                {
                    case MapIdType.MapName:  return MapDict.Any(m => m.Value.Name == searchedKey); 
                    case MapIdType.AccessionNo:  return MapDict.Any(m => m.Value.Accession == searchedKey);
                    case MapIdType.MapId: return MapDict.Any(m => m.Value.Id.ToString() == searchedKey);
                    case MapIdType.GenomeDnaId: return MapDict.Any(m => m.Value.GenomeDnaId.ToString() == searchedKey);
                    default:
                        return MapDict.Any(m => m.Value.Name == searchedKey) || MapDict.Any(m => m.Value.Accession == searchedKey) ||
                               MapDict.Any(m => m.Value.Id.ToString() == searchedKey) || MapDict.Any(m => m.Value.GenomeDnaId.ToString() == searchedKey);
                }
                
            }
        }


        /// <summary>
        /// Delimiter enum to separator character. Unknown falls back to tab, the same character as
        /// Tab.
        /// </summary>
        protected static IDictionary<NorveRel.CommonModels.Delimiters, char> DelimiterMap = new Dictionary<NorveRel.CommonModels.Delimiters, char>
        {
            { NorveRel.CommonModels.Delimiters.Unknown, '\t' },
            { NorveRel.CommonModels.Delimiters.Colon, ':' },
            { NorveRel.CommonModels.Delimiters.SemiColon, ';' },
            { NorveRel.CommonModels.Delimiters.Comma, ',' },
            { NorveRel.CommonModels.Delimiters.Period, '.' },
            { NorveRel.CommonModels.Delimiters.Hyphen, '-' },
            { NorveRel.CommonModels.Delimiters.Slash, '/' },
            { NorveRel.CommonModels.Delimiters.BackSlash, '\\' },
            { NorveRel.CommonModels.Delimiters.Tab, '\t' },
            { NorveRel.CommonModels.Delimiters.Space, ' ' },
            { NorveRel.CommonModels.Delimiters.VerticalBar, '|' }
        };


        /// <summary>
        /// The logger may be null. Every Print* method uses null-conditional calls, so output is
        /// then dropped, although StartTest still writes to standard error.
        /// </summary>
        protected CommandInfoBase(IMessageLogger messageLogger, CancellationToken cancellationToken = default)
        {
            MessageLogger = messageLogger;
            NumberFormat = CultureInfo.InvariantCulture.NumberFormat;
            DbSequenceMap = new QualaraDbSequenceMap();
            CancellationToken = cancellationToken;
        }

        /// <summary>
        /// Chains to the main constructor with no logger and the default, never-cancelled token.
        /// </summary>
        protected CommandInfoBase() : this(null)
        {
            
        }

        /// <summary>
        /// The base implementation only resets the test counters through StartTest.
        /// </summary>
        public virtual void Test(IQualaraDbFactory dbFactory)
        {
            StartTest();
        }

        /// <summary>
        /// Must run before any counting. It replaces Result with zeroed counts and clears
        /// TestAborted, but leaves TestsFailed and nWarnings as they are.
        /// </summary>
        public void StartTest()
        {
            Result = new Dictionary<bool, int> {{true, 0}, {false, 0}};
            TestAborted = false;
            MessageLogger?.WriteLine("");
            Console.Error.WriteLine("Testing ...");
            
            // Saved before changing the indent so AbortTest and PrintTestResults can put the
            // logger back. With no logger it saves 0.
            loggerOriginalIndent = MessageLogger?.GetIndent() ?? 0;
            MessageLogger?.SetIndent(FIRST_LEVEL_INDENT);
        }

        /// <summary>
        /// Marks the run as aborted and restores the indent without printing a summary.
        /// PrintTestResults would later report "Aborted" rather than the counts.
        /// </summary>
        public void AbortTest()
        {
            TestAborted = true;
            MessageLogger?.SetIndent(loggerOriginalIndent);
        }

        /// <summary>
        /// With an empty DbSequenceMap it returns true without touching db. Otherwise it appends
        /// the map to db.SequenceMap before checking, so the entries are added even when the check
        /// fails.
        /// </summary>
        protected bool AddAndValidateDbSequences(QualaraDb db, bool test)
        {
            if (DbSequenceMap.Count > 0)
            {
                db.SequenceMap.AddRange(DbSequenceMap);
                bool success = QualaraDbHelper.AllSequenceMapExist(db, DbSequenceMap, MessageLogger, false);
                // In test mode the outcome is only recorded as a validation and returned. Outside
                // test mode a failure is fatal.
                if (test)
                {
                    PrintValidation("- Validating DB sequences", success);
                    return success;
                }

                if (!success)
                {
                    throw new QualaraException("Not all db sequences were found");
                }
            }

            return true;
        }

        /// <summary>
        /// Splits on commas. If the first element parses as a bool it becomes the flag and the rest
        /// form the colour; otherwise the flag is false and all elements form the colour. For
        /// example, "true,10,20,30" gives true and "10,20,30", while "10,20,30" gives false and the
        /// same colour string.
        /// </summary>
        protected static Tuple<bool, ColorRGB> ParseMethodValue(string methodValue)
        {
            if (string.IsNullOrEmpty(methodValue)) throw new QualaraException("Method value in [Method] section is empty");
            try
            {
                var mv = methodValue.Split(new[] { ',' });
                string[] values;
                // TryParse leaves methodFlag false on failure, which gives the default flag when
                // no bool is written.
                values = bool.TryParse(mv[0], out var methodFlag) ? mv.Skip(1).ToArray() : mv;

                var colorRGB = ColorRGB.FromString(string.Join(",", values)); //RGB may not be provided
                return new Tuple<bool, ColorRGB>(methodFlag, colorRGB);
            }
            catch (Exception e)
            {
                // Any parse error, including one from ColorRGB.FromString, is rethrown with the
                // raw value for context.
                throw new QualaraException("Method value is wrongly formatted: " + methodValue, e);
            }
        }

        /// <summary>
        /// Requires StartTest to have run, since it reads Result. The branches are checked in
        /// order: all passed and not aborted, then aborted, then partial failure.
        /// </summary>
        public void PrintTestResults()
        {
            MessageLogger?.WriteLine("");

            // Total is the sum of both counters. For example, 5 passes and 2 failures report
            // "passed: 5/7".
            var totalTestsExecuted = Result.Values.Sum();
            var nTestsFailed = Result[false]; // 'false' is the key when a test does not succeed
            MessageLogger?.WriteLine("Result:");
            if (nTestsFailed == 0 && !TestAborted)
            {
                MessageLogger?.Write(MessageType.Success, $"- all {totalTestsExecuted} test(s) passed");
                MessageLogger?.WriteLine(MessageType.Suggestion, (nWarnings > 0) ? " with warnings" : "");
            }
            else if (TestAborted)
            {
                MessageLogger?.WriteLine(MessageType.Error, " Aborted");
            }
            else
            {
                // passed none / total
                MessageLogger?.WriteLine($"- passed: {Result[true]}/{totalTestsExecuted} test(s)");

                // failed
                if (nTestsFailed > 0) MessageLogger?.WriteLine(MessageType.Error, $" {nTestsFailed} test(s) failed");                
                foreach (var name in TestsFailed)
                {
                    // The list of failed names can be long, so cancellation is checked for each
                    // line printed.
                    CancellationToken.ThrowIfCancellationRequested();
                    MessageLogger?.WriteLine(MessageType.Error, name + ": failed");
                }                
            }

            // Restores the indent saved by StartTest whichever branch ran.
            MessageLogger?.SetIndent(loggerOriginalIndent);
        }

        /// <summary>
        /// Indent level saved by StartTest and restored by AbortTest and PrintTestResults.
        /// </summary>
        int loggerOriginalIndent;
        
        /// <summary>
        /// Writes a plain line; it does not touch the counters.
        /// </summary>
        public void PrintProgress(string message = "")
        {
            MessageLogger?.WriteLine(message);
        }
        
        public void PrintSuggestion(string message)
        {
            MessageLogger?.WriteLine(MessageType.Suggestion, message);
        }

        /// <summary>
        /// Counts the outcome only after StartTest. A failed message is still added to TestsFailed
        /// even outside test mode.
        /// </summary>
        public void PrintValidation(string message, bool success)
        {
            // the information here is for testing mode
            if (Result != null) Result[success]++;

            if (success)
            {
                MessageLogger?.Write(message + ":");
                MessageLogger?.WriteLine(MessageType.Success, " passed");
                return;
            }

            MessageLogger?.WriteLine(MessageType.Error, message + ": failed");
            TestsFailed.Add(message);
        }

        /// <summary>
        /// The only method that increments nWarnings; the message is shown in suggestion style.
        /// </summary>
        public void PrintWarning(string message)
        {
            nWarnings++;
            MessageLogger?.WriteLine(MessageType.Suggestion, message);
        }

        /// <summary>
        /// Same output style as PrintWarning, but it does not count as a warning.
        /// </summary>
        public void PrintNote(string message)
        {
            MessageLogger?.WriteLine(MessageType.Suggestion, message);
        }

        /// <summary>
        /// Counts as a failure and records the name only when StartTest has run and registerError
        /// is true. Otherwise it just prints in error style.
        /// </summary>
        public void PrintTestError(string message, bool registerError = true)
        {
            if (Result != null & registerError)
            {
                Result[false]++;
                // note that TestsFailed may only contain failed validations (PrintValidation(...,false) because this variable is here for reporting the name, nWarnings is for reporting otherwise)
                TestsFailed.Add(message); 
            }

            MessageLogger?.WriteLine(MessageType.Error, message);
        }

        public void PrintSuccess(string message)
        {
            MessageLogger?.WriteLine(MessageType.Success, message);
        }

        /// <summary>
        /// Joins items with the delimiter and stops early once the next item would not fit in
        /// columnLength with room for the ellipsis. The running sum counts a delimiter even for the
        /// first item. For example, ["ab","cd","ef"] with width 10, ", " and "..." first gives sum
        /// 4 (4+3&lt;10, kept). The second item gives sum 8 (8+3≥10), so the result is "ab, ...". A
        /// width of 0 or less disables truncation.
        /// </summary>
        protected static string ToShortListString<T>(IList<T> items, int columnLength, string delimiter, string ellipsis = "...")
        {
            var total = items.Count;
            if (total == 0)
            {
                return string.Empty;
            }

            if (total == 1)
            {
                // A single item is returned whole, even if it is wider than columnLength.
                return items[0].ToString();
            }

            var delLength = delimiter?.Length ?? 0;
            var ellipsisLength = ellipsis?.Length ?? 0;

            StringBuilder sb = new StringBuilder();
            var sum = 0;
            bool hasEllipsis = false;
            for (int i = 0; i < total; i++)
            {
                string item = items[i].ToString();

                sum += item.Length + delLength;

                if (columnLength <= 0 || sum + ellipsisLength < columnLength)
                {
                    if (i == 0 || string.IsNullOrEmpty(delimiter))
                    {
                        sb.Append(item);
                    }
                    else
                    {
                        sb.Append(delimiter + item);
                    }
                }
                else
                {
                    // The first item alone already exceeds the width, so only the ellipsis is
                    // returned.
                    if (i == 0)
                    {
                        // the first one already extrapolates the columnLength
                        return ellipsis;
                    }

                    hasEllipsis = true;
                    break;
                }
            }

            // With a null or empty ellipsis the truncated list ends without any marker.
            if (hasEllipsis && !string.IsNullOrEmpty(ellipsis))
            {
                sb.Append(delimiter + ellipsis);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Resolves the map set from MapSetId first, then from MapSetPath. With tolerateAbsence
        /// every missing or unresolvable case returns false instead of throwing. Successful checks
        /// are recorded as passed validations.
        /// </summary>
        public bool ValidateExistingMapSet(QualaraDb db, bool tolerateAbsence = false)
        {
            // MapSetId always wins over MapSetPath
            if (!MapSetId.HasValue && string.IsNullOrEmpty(MapSetPath))
            {
                if (tolerateAbsence) return false;
                throw new QualaraException("Cannot proceed without a valid map set. MapSetId or MapSetPath should be provided");
            }

            if (MapSetId.HasValue && MapSetId.Value.IsValid)
            {
                if (MapDb.MapSetExists(db, MapSetId.Value))
                {
                    PrintValidation("- Validating MapSetId", true);
                    return true;
                }

                if (tolerateAbsence) return false;

                throw new QualaraException($"Cannot find map set with MapSetId {MapSetId}");
            }

            if (!string.IsNullOrEmpty(MapSetPath))
            {
                MapSetId = MapSetTreeDb.GetMapSetIdFromPath(db, MapSetPath, out var errMesg);
                // In tolerant mode the resolved id is kept but no validation line is printed.
                if (tolerateAbsence) return MapSetId != null;

                if (MapSetId == null)
                {
                    // The lookup's own message is counted as a test error before the exception
                    // ends the command.
                    PrintTestError(errMesg);
                    throw new QualaraException($"MapSetPath {MapSetPath} is invalid - cannot find a map set at this location");
                }

                PrintValidation("- Validating MapSetPath", true);
                return true;
            }

            // Reached only when MapSetId holds a value that is not IsValid and MapSetPath is
            // empty. It then reports whether MapSetId is set at all.
            return MapSetId != null;
        }


        /// <summary>
        /// Matches the map names used by a data file against the maps of mapSetId and returns the
        /// matched details. It prints one validation that passes when at least one map matched, and
        /// lists missing ones. In the non-None branches the returned keys are the selected values
        /// themselves. These are the mapping's database-side values when checkOnlyListedInMapping
        /// is true.
        /// </summary>
        protected Dictionary<string, MapDetails> ValidateMapNames(QualaraDb db, NumId mapSetId, ICollection<string> fileMapNames,
            IDictionary<string, string> mappingFileMapToDbMap, bool checkOnlyListedInMapping, MapIdType identifiedBy)
        {
            HashSet<string> missingMaps = new HashSet<string>();
            var allDbMaps = MapDb.GetMapDetails(db, mapSetId);
            // The typed branches check either only the database keys named in the mapping or every
            // name found in the file. The None branch uses fileMapNames and the mapping directly
            // instead.
            var selectedMaps = checkOnlyListedInMapping ? mappingFileMapToDbMap.Values.ToList() : fileMapNames.ToList();
            int nFound = 0;
            
            Dictionary<string, MapDetails> fileMapNameToDbMapDetails = new Dictionary<string, MapDetails>();
            switch (identifiedBy)
            {
                case MapIdType.None:
                    // Before matching, every database key named in the mapping must match some map
                    // by name, accession or id (genome DNA id is not considered here), or the
                    // whole call throws.
                    HashSet<string> notListedInDb = new HashSet<string>();
                    foreach (var dbMapName in mappingFileMapToDbMap.Values)
                    {
                        if (!allDbMaps.Any(x => dbMapName.Equals(x.Name) || (x.Accession != null && dbMapName.Equals(x.Accession)) ||
                                                dbMapName.Equals(x.Id.ToString())))
                        {
                            notListedInDb.Add(dbMapName);
                        }
                    }

                    if (notListedInDb.Any())
                    {
                        throw new Exception($"Map mapping contains invalid db name/accession/id: {string.Join(", ", notListedInDb)}");
                    }

                    var nFileMaps = 0;
                    foreach (var fileMapName in fileMapNames)
                    {
                        // The carriage return overwrites the same console line with a running
                        // count instead of printing one line per map.
                        Console.Write($"{++nFileMaps}\r"); // even if they use --testVerbose option, we want to reduce the print ouput - only on dbCreate command
                        // {DbNameOrAccession, false} then map file name is in the 'DbNameOrAccession' (data pre-filtered)
                        // otherwise get real DB value  
                        if (!mappingFileMapToDbMap.TryGetValue(fileMapName, out var dbMapName))
                        {
                            if (checkOnlyListedInMapping)
                            {
                                missingMaps.Add(fileMapName);
                                continue;
                            }

                            dbMapName = fileMapName;
                        }

                        // Several maps can match one key, for example a name equal to another
                        // map's accession. Only the first match is kept.
                        var dbMaps = allDbMaps.Where(x => dbMapName.Equals(x.Name) || (x.Accession != null && dbMapName.Equals(x.Accession)) || dbMapName.Equals(x.Id.ToString()));
                        if (!dbMaps.Any())
                        {
                            missingMaps.Add(fileMapName);
                        }
                        else
                        {
                            fileMapNameToDbMapDetails.Add(fileMapName, dbMaps.First());
                            ++nFound;
                        }
                    }
                            
                    // Runs after matching and throws with the database check's message if it
                    // fails.
                    if (!MapDb.CheckNameAccessionIntersection(db, mapSetId, out var errMesg))
                    {
                        throw new Exception(errMesg);
                    }
                    break;
                case MapIdType.MapName:
                    var allMapNamesInDb = allDbMaps.Select(m => m.Name).ToList();
                    // Except and Intersect work on sets, so a value repeated in selectedMaps
                    // counts once as missing or found.
                    var missingMapNames = selectedMaps.Except(allMapNamesInDb).ToList();
                    if (missingMapNames.Any()) missingMaps.AddRange(missingMapNames);

                    nFound = selectedMaps.Intersect(allMapNamesInDb).Count();

                    foreach (var mapName in selectedMaps)
                    {
                        var maps = allDbMaps.Where(m => m.Name == mapName).ToList();
                        if (maps.Any()) fileMapNameToDbMapDetails.Add(mapName, maps.First());
                    }

                    break;
                case MapIdType.AccessionNo:
                    var allAccessions = allDbMaps.Select(m => m.Accession).ToList();
                    var missingMapAccessions = selectedMaps.Except(allAccessions).ToList();
                    if (missingMapAccessions.Any())  missingMaps.AddRange(missingMapAccessions);

                    nFound = selectedMaps.Intersect(allAccessions).Count();

                    foreach (var mapName in selectedMaps)
                    {
                        var maps = allDbMaps.Where(m => m.Accession == mapName).ToList();
                        if (maps.Any()) fileMapNameToDbMapDetails.Add(mapName, maps.First());
                    }

                    break;
                case MapIdType.MapId:
                    var allIds = allDbMaps.Select(m => m.Id.ToString()).ToList();
                    var missingIds = selectedMaps.Except(allIds).ToList();
                    if (missingIds.Any())  missingMaps.AddRange(missingIds);

                    nFound = selectedMaps.Intersect(allIds).Count();

                    foreach (var mapName in selectedMaps)
                    {
                        var maps = allDbMaps.Where(m => m.Id.ToString() == mapName).ToList();
                        if (maps.Any()) fileMapNameToDbMapDetails.Add(mapName, maps.First());
                    }

                    break;
                case MapIdType.GenomeDnaId:
                    var allGenomeDnaIds = allDbMaps.Select(m => m.GenomeDnaId.ToString()).ToList();
                    var missingGenomeDnaIds = selectedMaps.Except(allGenomeDnaIds).ToList();
                    if (missingGenomeDnaIds.Any()) missingMaps.AddRange(missingGenomeDnaIds);

                    nFound = selectedMaps.Intersect(allGenomeDnaIds).Count();

                    foreach (var mapName in selectedMaps)
                    {
                        var maps = allDbMaps.Where(m => m.GenomeDnaId.ToString() == mapName).ToList();
                        if (maps.Any()) fileMapNameToDbMapDetails.Add(mapName, maps.First());
                    }

                    break;
                default: throw new ArgumentOutOfRangeException();
            }
            

            // One found map is enough to pass. A file where only some maps match still passes here
            // and reports the rest below.
            PrintValidation("- File contains valid maps", nFound > 0);
            if (nFound > 0)
            {
                PrintProgress("- Found " + "map".ToQuantity(nFound, "N0") + (checkOnlyListedInMapping ? " - listed in [MapMapping]" : ""));
            }

            if (missingMaps.Any())
            {
                int N = 20;
                // With only listed maps loaded, unmatched maps are expected and reported as
                // skipped, not as failures.
                if (checkOnlyListedInMapping)
                {
                    PrintProgress($"- LoadListedMapsOnly=true. Only maps listed in the [MapMapping] section will be loaded. Others ({"map".ToQuantity(missingMaps.Count, "N0")}) will be skipped");
                }
                else
                {
                    var maps = missingMaps.Count == 1 ? "map was" : "maps were";
                    // Counted as a test error; at most 10 missing names are then listed as
                    // examples.
                    PrintTestError($"{missingMaps.Count} {maps} not found in the database: e.g.:");
                    foreach (var map in missingMaps.Take(10))
                    {
                        CancellationToken.ThrowIfCancellationRequested();
                        PrintNote("- " + map);
                        if (--N <= 0) break;
                    }
                }
            }

            return fileMapNameToDbMapDetails;
        }

        /// <summary>
        /// The map set's track names are loaded once. Without a MapSetId the callback always
        /// returns false, so only duplicates inside the INI are found.
        /// </summary>
        public bool ValidateDuplicatedTrackNames(QualaraDb db, IEnumerable<string> iniTracks, out string errMessage)
        {
            IList<string> mapSetTracks = MapSetId != null ? TracksDb.GetTrackNamesForMapset(db, MapSetId.Value) : null;

            return ValidateDuplicatedTrackNames(iniTracks, 
                trackName => mapSetTracks != null && mapSetTracks.Contains(trackName), out errMessage);
        }
        
        /// <summary>
        /// Returns false with a message at the first track name that appears twice in iniTracks or
        /// that the callback says already exists. The INI duplicate check comes first for each
        /// name. iniTracks is enumerated again for every name.
        /// </summary>
        public bool ValidateDuplicatedTrackNames(IEnumerable<string> iniTracks, Func<string, bool> trackNameExistsCallback,  out string errMessage)
        {
             
            foreach (var trackName in iniTracks)
            {
                var dups = iniTracks.Count(t => t == trackName);
                if (dups > 1)
                {
                    errMessage = "Track name " + trackName + " is used in another track listed in INI file";
                    return false;
                }

                if (trackNameExistsCallback != null && trackNameExistsCallback(trackName))
                {
                    errMessage = "Track name ♦" + trackName + "♦ already exists in the given map set";
                    return false;
                }
            }

            errMessage = null;
            return true;
        }

        /// <summary>
        /// Local paths are normalised with Path.GetFullPath, so two spellings of the same file
        /// compare equal. Other sources are compared as exact strings. The whole group is printed
        /// before throwing.
        /// </summary>
        private void ValidateDuplicatedFilePath(IList<string> fileArray)
        {
            IList<string> sourcePath = new List<string>();
            IList<string> sourceURI = new List<string>();
            foreach (string s in fileArray)
            {
                if (IsLocalFile(s))
                {
                    sourcePath.Add(Path.GetFullPath(s));
                }
                else
                {
                    sourceURI.Add(s);
                }
            }

            if (sourcePath.Distinct().Count() < sourcePath.Count)
            {
                MessageLogger?.WriteLine("Local files:");
                foreach (string s in sourcePath)
                {
                    MessageLogger?.WriteLine("\t" + s);
                }

                throw new QualaraException("Source has duplicate values");
            }

            if (sourceURI.Distinct().Count() < sourceURI.Count)
            {
                MessageLogger?.WriteLine("Remote files:");
                foreach (string s in sourceURI)
                {
                    MessageLogger?.WriteLine("\t" + s);
                }

                throw new QualaraException("Source has duplicate values");
            }

            return;
        }
        
        /// <summary>
        /// Returns the existing group's id, or inserts the group and returns the new id. It throws
        /// with the database's message if both fail.
        /// </summary>
        public static NumId InsertOrSelectParentGroup(QualaraDb db, string parentGroupName)
        {
            NumId parentGroupId = TracksDb.GetParentGroupNodeId(db, parentGroupName);

            if (parentGroupId.IsValid)
            {
                return parentGroupId;
            }

            parentGroupId = TracksDb.InsertParentGroup(db, parentGroupName, out string errMesg);
            if (parentGroupId.IsValid)
            {
                return parentGroupId;
            }

            // something went wrong, try to help
            throw new QualaraException("Could not insert parent track node " + parentGroupName + ": " + errMesg);
        }

        /// <summary>
        /// An empty name passes, since the group is optional, and so does an existing group. A new
        /// name must fit the track_tree display_name column. If the column length is unknown
        /// (null), the lifted comparison is false and the name is accepted.
        /// </summary>
        public bool ValidateParentGroup(QualaraDb db, string parentGroupName)
        {
            if (string.IsNullOrEmpty(parentGroupName))
            {
                // fine, parent group is an optional parameter
                return true;
            }

            if (TracksDb.ParentGroupExists(db, parentGroupName))
            {
                PrintValidation("- Parent group ♦" + parentGroupName + "♦ exists", true);
                return true;
            }

            int? displayLength = QualaraDbHelper.GetColumnLength(db, "track_tree", "display_name");
            if (parentGroupName.Length > displayLength)
            {
                PrintTestError($"Parent group name ♦{parentGroupName}♦ is longer than the column size ({parentGroupName.Length}>{displayLength})");
                return false;
            }

            PrintValidation($"- Name for parent group is shorter than {displayLength}", true);

            PrintNote("- A new parent group ♦" + parentGroupName + "♦ will be created");
            return true;
        }

        /// <summary>
        /// Requires MapTranslationCodeDict to be set. It runs two checks: codes that Dna does not
        /// support, then mapped names that the file does not contain.
        /// </summary>
        public void ValidateTranslationCodeMapping(IList<string> mapNamesFromFile, bool testMode)
        {
            HashSet<int> unsupported = new HashSet<int>();
            foreach (KeyValuePair<string, int> pair in MapTranslationCodeDict)
            {
                if (!Dna.IsTranslationCodeSupported(pair.Value))
                {
                    unsupported.Add(pair.Value);
                }
            }

            if (unsupported.Any())
            {
                string txt1 = "- These values from 'TranslationCode' ini section do not supported (for example)";
                // Width is the logger line length minus the prefix and the ": " separator. Without
                // a logger this is negative, so ToShortListString lists every value.
                var msg = ToShortListString(unsupported.Select(v => v.ToString()).ToList(), (MessageLogger?.MaxLineLength ?? 0) - txt1.Length - 2, ", ", "...");
                string txt = $"{txt1}: {msg}";
                
                if (testMode)
                {
                    // In test mode the failure is a counted validation. Otherwise it goes through
                    // PrintTestError, which counts only after StartTest.
                    PrintValidation(txt, false);
                }
                else
                {
                    PrintTestError(txt);
                }
            }
            

            // check if all TranslationCode entries are present in the mapping file (if a full catalog)
            var notPresentInTheFile = new List<string>();
            // "*" is excluded because it is not a file map name. A missing name is only a warning.
            foreach (KeyValuePair<string, int> pair in MapTranslationCodeDict)
            {
                if (pair.Key != "*" && !mapNamesFromFile.Contains(pair.Key))
                {
                    notPresentInTheFile.Add(pair.Key);
                }
            }

            if (testMode)
            {
                PrintValidation("- Checking 'TranslationCode' ini section", !notPresentInTheFile.Any());
            }

            if (notPresentInTheFile.Any())
            {
                string txt1 = "- These values from 'TranslationCode' ini section do not exist in file (for example)";
                string txt = $"{txt1}: {ToShortListString(notPresentInTheFile, (MessageLogger?.MaxLineLength ?? 0) - txt1.Length - 2, ", ", "...")}";
                
                PrintWarning(txt);
            }
        }

        /// <summary>
        /// Rebuilds MapDetails from the database maps. Each map gets the file name mapped to its
        /// identifier of the MapsIdentifiedBy type. When no mapping exists and LoadListedMapsOnly
        /// is false, the identifier itself is used. For example, with AccessionNo, accession "A1"
        /// and mapping {"1": "A1"}, the map is stored under "1"; without that entry it is stored
        /// under "A1".
        /// </summary>
        public void ReadMapMapping(IList<MapDetails> mapsForMapset, IDictionary<string, string> fileMapNameMapping)
        {
            MapDetails = new MappingDetails();
            // Inverted to database key to file name. The uniqueness of values checked in
            // GetMapMappingFromIniSection keeps ToDictionary from throwing here.
            var dbMapMapping = fileMapNameMapping.ToDictionary(x => x.Value, x => x.Key);
            
            foreach (var map in mapsForMapset)
            {
                string mapName = map.Name;
                string accession = map.Accession;
                var mapId = map.Id;
                var genomeDnaId = map.GenomeDnaId;

                string fileMapName = null;
                switch (MapsIdentifiedBy)
                {
                    case MapIdType.AccessionNo:
                        if (!string.IsNullOrEmpty(accession))
                        {
                            var hasAccessionMapping = dbMapMapping.TryGetValue(accession, out fileMapName);
                            if (!hasAccessionMapping && !LoadListedMapsOnly)
                            {
                                fileMapName = accession;
                            }
                        }
                        
                        break;

                    case MapIdType.MapId:
                        var hasMapIdMapping = dbMapMapping.TryGetValue(mapId.ToString(), out fileMapName);
                        if (!hasMapIdMapping && !LoadListedMapsOnly)
                        {
                            fileMapName = mapId.ToString();
                        }
                        break;

                    case MapIdType.GenomeDnaId:
                        if (genomeDnaId.HasValue)
                        {
                            var hasGenomeDnaIdMapping = dbMapMapping.TryGetValue(genomeDnaId.ToString(), out fileMapName);
                            if (!hasGenomeDnaIdMapping && !LoadListedMapsOnly)
                            {
                                fileMapName = genomeDnaId.ToString();
                            }
                        }
                        
                        break;

                    case MapIdType.MapName:
                    // None shares this branch, so it matches the mapping by map name only.
                    default:
                        var hasMapping = dbMapMapping.TryGetValue(mapName, out fileMapName);
                        if (!hasMapping && !LoadListedMapsOnly)
                        {
                            fileMapName = mapName;
                        }
                        break;
                }

                // in some cases now we can add the same map more than once (if "MapsIdentifiedBy" is None)
                var fileMapNames = new List<string>();
                // fileMapName stays null when the chosen identifier is missing (no accession or no
                // genome DNA id) or when an unlisted map is skipped. In the first case, without
                // LoadListedMapsOnly, the map is registered under every identifier it has.
                if (fileMapName != null)
                {
                    fileMapNames.Add(fileMapName);
                }
                else if (!LoadListedMapsOnly)
                {
                    fileMapNames.Add(mapName);

                    if(!string.IsNullOrEmpty(accession) && !mapName.Equals(accession))
                        fileMapNames.Add(accession);
                    
                    fileMapNames.Add(mapId.ToString());
                    
                    if (genomeDnaId.HasValue) 
                        fileMapNames.Add(genomeDnaId.ToString());
                }

                // AddOrUpdate overwrites, so when two maps produce the same key the later one in
                // mapsForMapset wins.
                foreach (var name in fileMapNames)
                {
                    MapDetails.AddOrUpdate(name, map);
                }
            }
        }

        /// <summary>
        /// MapMapping must already be filled by ReadMapMappingSection, since the other overload
        /// inverts it.
        /// </summary>
        public void ReadMapMapping(QualaraDb db, NumId mapSetId)
        {
            var mapsForMapset = MapDb.GetMapDetails(db, mapSetId);
            ReadMapMapping(mapsForMapset, MapMapping);
        }

        /// <summary>
        /// A missing Source key gives an empty array. Empty entries are dropped, placeholders are
        /// expanded, and then duplicates make the call throw.
        /// </summary>
        protected string[] GetSourcesFromIniSection(IniSection iniSection)
        {
            var fileArray = iniSection.GetArrayFromPluralKeys<string>("Source");

            string[] source = fileArray?.Where(x => x.Length > 0).Select(ExtendFilePathWithVars).ToArray() ?? new string[] { };
            ValidateDuplicatedFilePath(source);
            return source;
        }


        /// <summary>
        /// Replaces $DATA with DataDir and every "~" with the home directory. Strings that are not
        /// absolute URIs, such as relative paths, are returned after substitution only. Non-file
        /// URIs are returned unchanged. File URIs become local paths with doubled separators
        /// collapsed, except UNC paths, which keep LocalPath as is.
        /// </summary>
        [CanBeNull]
        public static string ExtendFilePathWithVars(string filePath)
        {
            if (filePath == null) return null;
            
            if (filePath.Contains(DATA_DIR_PLACEHOLDER) && string.IsNullOrEmpty(DataDir))
            {
                throw new QualaraException($"Path {filePath} uses {DATA_DIR_PLACEHOLDER}, but psh configuration does not have DataDir defined");
            }

            string substitutedPath = filePath.Replace(DATA_DIR_PLACEHOLDER, DataDir ?? "").Replace("~", QualaraUtil.GetHomeDir());

            var success = Uri.TryCreate(substitutedPath, UriKind.Absolute, out Uri uri);
            if (!success)
            {
                // invalid path
                return substitutedPath;
            }

            if (!uri.IsFile)
            {
                // not a file path (like an URL http:) - all good
                return substitutedPath;
            }

            // ends with a file prefix (file:///pathA/pathB) - remove the file prefix
            return uri.IsUnc ? uri.LocalPath : uri.LocalPath.Replace("//", "/").Replace(@"\\", @"\");
        }
        
        /// <summary>
        /// Relative paths fail the absolute URI parse, so ValidateDuplicatedFilePath treats them as
        /// remote sources compared as plain strings.
        /// </summary>
        private static bool IsLocalFile(string filePath)
        {
            var success = Uri.TryCreate(filePath, UriKind.Absolute, out Uri uri);
            return success && uri.IsFile;
        }
        

        /// <summary>
        /// Copies the section into a dictionary, strips the two reserved keys, and returns them
        /// through the out parameters instead. An absent or empty MapsIdentifiedBy gives None.
        /// </summary>
        protected IDictionary<string, string> GetMapMappingFromIniSection(IniSection iniSection, out bool loadListedMapsOnly, out MapIdType mapIdType)
        {
            Dictionary<string, string> dict = iniSection.Cast<DictionaryEntry>().ToDictionary(x => (string)x.Key, x => (string)x.Value);

            // remove reserved section names
            dict.Remove(KEY_LOAD_LISTED_MAPS_ONLY);
            dict.Remove(KEY_MAPS_IDENTIFIED_BY);

            iniSection.TryGetValue<bool?>(KEY_LOAD_LISTED_MAPS_ONLY, out var loadListedValue);
            loadListedMapsOnly = loadListedValue.GetValueOrDefault();
            
            iniSection.TryGetValue<string>(KEY_MAPS_IDENTIFIED_BY, out var mapsIdentifiedBy);
            // Lower-cased so the value matches the lower-case Term constants whatever its case in
            // the INI.
            mapsIdentifiedBy = mapsIdentifiedBy?.ToLower();

            mapIdType = MapIdType.None;
            if (!string.IsNullOrEmpty(mapsIdentifiedBy))
            {
                switch (mapsIdentifiedBy)
                {
                    case TermMapName:
                        mapIdType = MapIdType.MapName;
                        break;
                    case TermMapId:
                        mapIdType = MapIdType.MapId;
                        break;
                    case TermAccessionNo:
                        mapIdType = MapIdType.AccessionNo;
                        break;
                    case TermGenomeDnaId:
                        mapIdType = MapIdType.GenomeDnaId;
                        break;
                    default: 
                        throw new QualaraException("Cannot parse map identifier type: " + mapsIdentifiedBy);
                    
                }
            }
            
            // Two file names mapping to the same database map are rejected. ReadMapMapping's
            // inverted dictionary needs unique values.
            var duplicated = dict.Values.GroupBy(x => x).Where(group => group.Count() > 1).Select(group => group.Key);
            if (duplicated.Any())
            {
                throw new Exception( $"These values are duplicated in '{iniSection.Name}' ini section: " + string.Join(", ", duplicated));
            }

            // Loading only listed maps with nothing listed would load no maps, so it is rejected.
            if (loadListedMapsOnly && dict.Count == 0)
            {
                throw new Exception($"[{iniSection.Name} section] Need at least one map to be listed when LoadListedMapsOnly=true.");
            }
            
            return dict;
        }

        /// <summary>
        /// Accepted MapsIdentifiedBy values, compared after lower-casing.
        /// </summary>
        const string TermMapName = "mapname";
        const string TermMapId = "mapid";
        const string TermAccessionNo = "accessionno";
        const string TermGenomeDnaId = "genomednaid";
        
        /// <summary>
        /// Static form of the instance method, so callers can fill a given command object.
        /// </summary>
        protected static IniSection ReadRunSection([NotNull] Ini ini, [NotNull] CommandInfoBase commandInfo)
        {
            return commandInfo.ReadRunSection(ini);
        }
        
        /// <summary>
        /// The section is optional. Without it both RunId and RunDescription are set to null and
        /// null is returned.
        /// </summary>
        protected IniSection ReadRunSection([NotNull] Ini ini)
        {
            var section = ini.GetSectionOrNull("ProcessRun");
            RunId = section?.GetNullableNumId("RunId");
            RunDescription = section?.GetValue<string>("RunDescription");
            return section;
        }

        protected static IniSection ReadMapSetSection([NotNull] Ini ini, [NotNull] CommandInfoBase commandInfo)
        {
            return commandInfo.ReadMapSetSection(ini);
        }

        protected IniSection ReadMapSetSection([NotNull] Ini ini)
        {
            // Unlike the optional sections, this uses the indexer, not GetSectionOrNull.
            var section = ini["MapSet"];
            try
            {
                MapSetId = section.GetNullableNumId(KEY_MAPSETID);
            }
            catch (Exception e)
            {
                // An unparsable MapSetId is rethrown with the key name for context.
                throw new QualaraException("Reading MapSetId:", e);
            }

            MapSetPath = section.GetValue<string>(KEY_MAPSETPATH);

            return section;
        }
        
        protected static void ReadAnnotationSearchesSection([NotNull] Ini ini, [NotNull] CommandInfoBase commandInfo, IDictionary<string, IList<string>> annotationSearches)
        {
            commandInfo.ReadAnnotationSearchesSection(ini, annotationSearches);
        }
        
        /// <summary>
        /// Appends the values of each search key to the list stored under its category name.
        /// Singular and plural keys feed the same category. annotationSearches must already hold a
        /// list for every category name, or the indexer throws. Any other key throws and lists the
        /// supported categories.
        /// </summary>
        protected void ReadAnnotationSearchesSection([NotNull] Ini ini, IDictionary<string, IList<string>> annotationSearches)
        {
            var section = ini.GetSectionOrNull("AnnotationSearches");

            if (section == null) return;
            section.ValidateDuplicatedKeyEntries("GeneName", "GeneNames");
            section.ValidateDuplicatedKeyEntries("GeneFunction", "GeneFunctions");
            
            foreach (string key in section.Keys)
            {
                AnnotSearchCategory category;
                switch (key)
                {
                    case "GeneName":
                    case "GeneNames":
                        category = AnnotSearchCategory.GeneName;
                        break;
                    case "GeneFunction":
                    case "GeneFunctions":
                        category = AnnotSearchCategory.GeneFunction;
                        break;
                    default:
                        throw new QualaraException($"Unexpected 'Search_Term' from AnnotationSearches section: {key} (Supported keys: " +
                                               $"{string.Join(", ", Enum.GetValues(typeof(AnnotSearchCategory)).Cast<AnnotSearchCategory>())})");
                }

                var values = section.GetArray<string>(key);
                annotationSearches[category.ToString()].AddRange(values);
            }
        }

        protected static void ReadMapMappingSection([NotNull] Ini ini, [NotNull] CommandInfoBase commandInfo)
        {
            commandInfo.ReadMapMappingSection(ini);
        }
        
        /// <summary>
        /// Sets MapMapping, LoadListedMapsOnly and MapsIdentifiedBy together, which ReadMapMapping
        /// and ValidateMapNames need.
        /// </summary>
        protected void ReadMapMappingSection(Ini ini)
        {
            MapMapping = GetMapMappingFromIniSection(ini["MapMapping"], out var loadListedMapsOnly, out var mapIdType);

            LoadListedMapsOnly = loadListedMapsOnly;
            MapsIdentifiedBy = mapIdType;
        }

        /// <summary>
        /// Tries to open the file for appending, so existing content is not changed. If the caller
        /// says it did not exist before, any file the attempt created is deleted in finally.
        /// Failure only adds a warning and returns false.
        /// </summary>
        protected bool CheckIfFileWritable(string fname, bool exists)
        {
            try
            {
                using (_ = new StreamWriter(fname, true))
                {
                }
            }
            catch (Exception)
            {
                PrintWarning($"- Cannot write to file '{fname}'");
                return false;
            }
            finally
            {
                if (!exists && File.Exists(fname)) File.Delete(fname);
            }
            return true;
        }

        protected static void ReadDbSequencesSection([NotNull] Ini ini, [NotNull] CommandInfoBase commandInfo)
        {
            commandInfo.ReadDbSequencesSection(ini);
        }

        /// <summary>
        /// Each key has the form type.column and is added to DbSequenceMap with its value. Only the
        /// first two dot-separated parts are used. A key without a dot makes keyArray[1] throw
        /// IndexOutOfRangeException, which is not caught here.
        /// </summary>
        protected void ReadDbSequencesSection([NotNull] Ini ini)
        {
            try
            {
                // there is value by default defined in QualaraDbSequenceMap class
                var dbSeqSection = ini.GetSectionOrNull("DbSequences");
                if (dbSeqSection != null)
                {
                    foreach (string dbKey in dbSeqSection.Keys)
                    {
                        var keyArray = dbKey.Split('.');
                        var type = keyArray[0];
                        var column = keyArray[1];
                        var value = dbSeqSection.GetValue<string>(dbKey);
                        DbSequenceMap.Add(type, column, value);
                    }
                }
            }
            catch (KeyNotFoundException)
            {   
                // apparently ini.GetSectionOrNull is not working ...
                // It means no db sequences were inserted into the map
            }
        }

        /// <summary>
        /// Returns an empty dictionary when the section is absent. Every value must parse as an int
        /// or the call throws, naming the key.
        /// </summary>
        protected IDictionary<string, int> ReadTranslationCodeSection([NotNull] Ini ini)
        {
            var section = ini.GetSectionOrNull("TranslationCode");
            if (section == null)
            {
                return new Dictionary<string, int>();
            }
            
            Dictionary<string, string> dict = section.Cast<DictionaryEntry>().ToDictionary(x => (string)x.Key, x => (string)x.Value);
            
            var duplicated = dict.Keys.GroupBy(x => x).Where(group => group.Count() > 1).Select(group => group.Key);
            if (duplicated.Any())
            {
                throw new Exception( $"These values are duplicated in '{section.Name}' ini section: " + string.Join(", ", duplicated));
            }

            var finalDict = new Dictionary<string, int>();
            foreach (var pair in dict)
            {
                if (int.TryParse(pair.Value, out var tc))
                {
                    // no validation of the values (ie. only the known translation codes)
                    finalDict[pair.Key] = tc;
                }
                else
                {
                    throw new Exception($"Cannot parse value for {pair.Key} in '{section.Name}' ini section");
                }
            }
            
            return finalDict;
        }
        
        /// <summary>
        /// Only writes the row without committing, so the caller owns the transaction. The row
        /// count is reported only in verbose mode.
        /// </summary>
        public void UpdateDataVersion(QualaraDb db, bool verboseMode, DataVersion dv)
        {
            var nLines = QualaraDbVersionDao.UpdateDataVersionNoCommit(db, new[] { dv });
            if(verboseMode)
            {
                if (nLines > 0)
                {
                    PrintSuccess("DATA_VERSION updated");
                }
                else
                {
                    PrintWarning("DATA_VERSION was not updated. Is the table present?");
                }
            }
        }

       /// <summary>
       /// No-op by default; subclasses may override it to fill RunDescription.
       /// </summary>
       public virtual void GenerateRunDescription(QualaraDb db)
       {
           
       }

        /// <summary>
        /// Builds a SequenceStore in which one cache-backed data store and its indexed wrapper are
        /// shared by the tree store and the sequence store. One match strategy is shared by the map
        /// DAO and the tree store. Database storage uses the given factory, and filesystem storage
        /// uses each storage info's StorageConfig.
        /// </summary>
        protected static SequenceStore CreateSequenceStore(IQualaraDbFactory factory)
        {
            var cacheDataStore = new CacheDataStore(new GenericCache());
            
            var indexedDataStore = new DelegatingIndexedDataStore(cacheDataStore, 100);

            var strategy = new ExternalMapMatchStrategy();

            var mapDao = new QualaraDbMapDao
            {
                QualaraDbFactory = factory,
                Strategy = strategy
            };

            var treeStore = new TreeStore
            {
                MapDao = mapDao,
                Strategy = strategy,
                DataStore = cacheDataStore,
                IndexedDataStore = indexedDataStore
            };

            var sequenceDaoFactory = new SequenceDaoFactory();
            sequenceDaoFactory.RegisterStorage(StorageType.Database,
                (si) => new CrsDbSequenceDao { QualaraDbFactory = factory }
            );
            sequenceDaoFactory.RegisterStorage(StorageType.Filesystem,
                (si) => new FileSequenceDao(si.StorageConfig, null)
            );

            return new SequenceStore
            {
                SequenceDaoFactory = sequenceDaoFactory,
                TreeStore = treeStore,
                DataStore = cacheDataStore,
                IndexedDataStore = indexedDataStore
            };
        }

        /// <summary>
        /// Test-only check. Unlike AddAndValidateDbSequences, it does not add the map to
        /// db.SequenceMap and never throws; an empty map records nothing.
        /// </summary>
        protected void TestSequenceMap(QualaraDb db)
        {
            if (DbSequenceMap.Count > 0)
            {
                bool success = QualaraDbHelper.AllSequenceMapExist(db, DbSequenceMap, MessageLogger, false);
                PrintValidation("- DbSequences valid?", success);
            }
        }
    }
}
