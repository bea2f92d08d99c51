/*
 * Lists the BLAST databases in the configured folder and runs BLAST searches.
 * GetBlastDbFileInfoList scans .nsq and .psq files and recovers each map set id from the file
 * name, plus the method for protein databases. GetBlastDbMapSetList joins those entries with map
 * set records fetched in one call to WwwCrsDbMapDao. GetBlastDbList and
 * GetBlastDbListWithChromosomes can then attach per-map lists, and the latter can replace excess
 * non-chromosome maps with one summary node. RunBlast and RunBlastSequenceVsSequence pass
 * configured paths and limits to WwwBlastExecuter; both WwwCrsDbMapDao and BlastConfigLoader are
 * dereferenced without null checks.
 */
#pragma warning disable CA1303
using Qualara;
using Qualara.Db;
using NorveRel.Blast;
using NorveRel.Config;
using JetBrains.Annotations;
using ServiceStack.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Linq;
using WwwShared.Blast;
using Qualara.Common;
using WwwShared.Map;

namespace WwwShared.Dao
{
    /// <summary>
    /// One BLAST database joined with its map set; for a protein database DnaLength holds the .psq
    /// file size rather than a sequence length, and the map and chromosome counts stay 0.
    /// </summary>
    public class BlastDbItem
    {
        public WwwMapSetItem WebMapSetItem { get; set; }
        /// <summary>
        /// Starts as an empty list and is filled only by the listing methods when the map set is
        /// small enough.
        /// </summary>
        public IList<BlastMapItem> MapItems { get; set; }
        public DateTime CreationTime { get; set; }
        public int MapsCount { get; set; }
        public long DnaLength { get; set; }
        public int ChromosomeMapsCount { get; set; }
        public long ChromosomeDnaLength { get; set; }
        public string Method { get; set; }

        /// <summary>
        /// Method is set only for protein file entries and nucleotide entries keep it null, so it
        /// doubles as the database type flag.
        /// </summary>
        public bool IsProteinItem => Method != null;

    }

    /// <summary>
    /// Map entry for the BLAST database tree; besides copies of real maps it can be the synthetic
    /// node that stands for all non-chromosome maps of a map set.
    /// </summary>
    public class BlastMapItem : WwwMapItem
    {
        public bool IsNonChromosomeCollective { get; set; }
        public long CollectiveLength { get; set; }

        public BlastMapItem()
        {

        }

        /// <summary>
        /// Copies the members of a map loaded from the database through
        /// ReflectionUtils.MemberwiseCopy, so query results can be wrapped with Select.
        /// </summary>
        public BlastMapItem(WwwMapItem baseItem)
        {
            ReflectionUtils.MemberwiseCopy(this, baseItem);
        }
    }

    /// <summary>
    /// A struct, so a copy read from a collection must be written back after a change, as the
    /// nucleotide size merge does.
    /// </summary>
    public struct BlastDbFileInfo
    {
        public string MapSetId { get; set; }
        public DateTime CreationTime { get; set; }
        public long FileLength { get; set; }
        public string Method { get; set; }
    }

    /// <summary>
    /// When the BLAST config is not loaded, both run methods return this with ExitCode -1 and an
    /// explanation in ConsoleOutput.
    /// </summary>
    public class BlastRunResult
    {
        /// <summary>
        /// Blast output text from BLASTX or TBLASTN
        /// </summary>
        [CanBeNull]
        public string BlastTextResult { get; set; }
        /// <summary>
        /// Optional Blast output file path
        /// </summary>
        [CanBeNull]
        public string BlastOutputFilePath { get; set; }
        /// <summary>
        /// Optional Blest console output
        /// </summary>
        public string ConsoleOutput { get; set; }
        /// <summary>
        /// Optional Blest exit code
        /// </summary>
        public int ExitCode { get; set; }

    }

    
    
    public class WwwBlastDao : IWwwBlastDao
    {
        /// <summary>
        /// Default cap on maps per map set in GetBlastDbList; larger nucleotide map sets get no map
        /// list.
        /// </summary>
        public const int MAX_MAPS_ITEMS_IN_LIST = 100;

        private object locker = new object();

        private static readonly ILog LOG = LogManager.GetLogger(typeof(WwwBlastDao));

        /// <summary>
        /// Source of map set and map records; it is only reached when BLAST is available, because
        /// the listing otherwise comes back empty.
        /// </summary>
        public IWwwQualaraDbMapDao WwwCrsDbMapDao { get; set; }
        public BlastConfigLoader BlastConfigLoader { get; set; }


        public string BlastDbDirectory => BlastConfigLoader.Config?.BlastDbFolder;
        public string BlastBinDirectory => BlastConfigLoader.Config?.ProgramDirectory;
        private string TempDirectory => BlastConfigLoader.Config?.TempDirectory;
        public bool IsBlastEnabled => IsAvailable;
        /// <summary>
        /// Needs both the database folder and the program folder; when either is missing the
        /// listing methods return an empty list.
        /// </summary>
        public bool IsAvailable => !string.IsNullOrEmpty(BlastDbDirectory) && !string.IsNullOrEmpty(BlastBinDirectory);
        /// <summary>
        /// {0:N0} adds group separators, so 1480 maps gives "Remaining (1,480 maps)" under en-US
        /// formatting.
        /// </summary>
        private const string OTHER_MAPS_NODE_NAME = "Remaining ({0:N0} maps)";
        private const string OTHER_MAPS_NODE_DESCRIPTION = "Pack of {0} other maps";

        /// <summary>
        /// Replaces every character that is invalid in a file name with "0x" and the hex of its low
        /// byte, so "a/b" becomes "a0x2fb"; null, empty or whitespace input comes back unchanged.
        /// </summary>
        public static string EscapeFileName(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return fileName;
            }
            foreach (var invalidFileNameChar in Path.GetInvalidFileNameChars())
            {
                if (fileName.IndexOf(invalidFileNameChar) >= 0)
                {
                    var replace = "0x" + ((byte)invalidFileNameChar).ToString("x");
                    fileName = fileName.Replace(invalidFileNameChar.ToString(), replace);
                }
            }

            return fileName;
        }
        /// <summary>
        /// Builds "&lt;id&gt;_&lt;method&gt;_P" or "&lt;id&gt;_N" with the method escaped, so
        /// ("123", true, "m/x") gives "123_m0x2fx_P"; the scanner below splits names on "_" to
        /// recover these parts.
        /// </summary>
        public static string GetBlastDbName(string mapSetId, bool isProtein, string method = null)
        {
            return mapSetId + "_" + (string.IsNullOrEmpty(method) ? "" : EscapeFileName(method) + "_") + (isProtein ? "P" : "N");
        }

        public static string GetBlastDbName(NumId mapSetId, bool isProtein, string method = null)
        {
            return $"{mapSetId}_" + (string.IsNullOrEmpty(method) ? "" : EscapeFileName(method) + "_") + (isProtein ? "P" : "N");
        }


        /// <summary>
        /// Nothing is held open here, so this always reports success.
        /// </summary>
        public bool Reconnect()
        {
            return true;
        }

        /// <summary>
        /// Returns one entry per protein .psq file, but one entry per map set id for nucleotide
        /// .nsq files, with their sizes summed and the first file's creation time kept; names
        /// without "_" are skipped.
        /// </summary>
        public static IList<BlastDbFileInfo> GetBlastDbFileInfoList(bool proteinBlastDb, string blastDbDirectory)
        {
            var filePaths = Directory.GetFiles(blastDbDirectory, proteinBlastDb ? "*.psq" : "*.nsq");

            var fileInfoList = new List<BlastDbFileInfo>();
            var mapSetItemDict = new Dictionary<string, BlastDbFileInfo>();


            foreach (var filePath in filePaths)
            {
                var fileInfo = new FileInfo(filePath);

                var fileNameParts = Path.GetFileName(filePath)?.Split('_');
                if (fileNameParts == null || fileNameParts.Length <= 1)
                {
                    continue;
                }

                // A protein name needs an id, a method and a trailing part.
                if (proteinBlastDb && fileNameParts.Length <= 2)
                {
                    continue;
                }
                var mapSetId = fileNameParts[0];

                if (string.IsNullOrWhiteSpace(mapSetId))
                {
                    continue;
                }

                string method = null;

                if (proteinBlastDb)
                {
                    // Methods can contain one or more than one "_"
                    // so we need to concatinate it accordingly
                    method = fileNameParts[1];
                    // Joins every part between the id and the last one, so "123_my_method_P.psq"
                    // yields "my_method" and the last part is dropped.
                    for (var i = 2; i < fileNameParts.Length - 1; i++)
                    {
                        method += "_" + fileNameParts[i];
                    }
                    if (string.IsNullOrWhiteSpace(method))
                    {
                        continue;
                    }

                }
                else
                {
                    // Sum of DNA lengths
                    if (mapSetItemDict.TryGetValue(mapSetId, out var existingFileInfo))
                    {
                        // TryGetValue hands back a copy of the struct, so the summed value is
                        // written back to both the dictionary and the list.
                        existingFileInfo.FileLength += fileInfo.Length;
                        mapSetItemDict[mapSetId] = existingFileInfo;
                        // Nucleotide entries are added once per id, so FindIndex lands on that
                        // single entry.
                        fileInfoList[fileInfoList.FindIndex(f => f.MapSetId == mapSetId)] = existingFileInfo;
                        continue;
                    }

                }

                var fileItem = new BlastDbFileInfo
                {
                    CreationTime = fileInfo.CreationTime,
                    MapSetId = mapSetId,
                    FileLength = fileInfo.Length,
                    Method = method
                };

                fileInfoList.Add(fileItem);
                mapSetItemDict[mapSetId] = fileItem;
            }

            return fileInfoList;
        }

        public IList<BlastDbFileInfo> GetBlastDbFileInfoList(bool proteinBlastDb)
        {
            return GetBlastDbFileInfoList(proteinBlastDb, BlastDbDirectory);
        }

        /// <summary>
        /// 0 skips loading map lists, a negative value loads them for every nucleotide map set, and
        /// a positive limit loads them only where MapsCount is at most the limit; under the default
        /// 100, a set of 80 maps is loaded but a set of 150 is not.
        /// </summary>
        public IList<BlastDbItem> GetBlastDbList(int maxDNAMapsItemsInList = MAX_MAPS_ITEMS_IN_LIST)
        {
            var res = GetBlastDbMapSetList();

            if (maxDNAMapsItemsInList != 0)
            {
                foreach (var dbItem in res)
                {
                    // Load map lists if ds tracks only
                    if (!dbItem.IsProteinItem && dbItem.MapsCount > 0)
                    {
                        if (dbItem.MapsCount <= maxDNAMapsItemsInList || maxDNAMapsItemsInList < 0)
                        {
                            // One database call per qualifying map set.
                            var mapSet = WwwCrsDbMapDao.GetMapItemListForMapSetId(dbItem.WebMapSetItem.MapSetId);
                            dbItem.MapItems = mapSet.Select(x => new BlastMapItem(x)).ToList();
                        }
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// A limit of 0 or less returns the databases without map lists. Otherwise protein entries,
        /// empty map sets and map sets with more chromosomes than the limit are skipped. The rest
        /// get all their maps, or only their chromosomes plus one summary node when they have too
        /// many maps.
        /// </summary>
        public IList<BlastDbItem> GetBlastDbListWithChromosomes(int maxMapsItems = 0)
        {
            var result = GetBlastDbMapSetList();
            if (maxMapsItems <= 0)
            {
                return result;
            }

            foreach (var dbItem in result)
            { // Load map lists if ds tracks only

                if (dbItem.IsProteinItem || dbItem.MapsCount <= 0 || dbItem.ChromosomeMapsCount > maxMapsItems)
                {
                    continue;
                }

                var mapSetId = dbItem.WebMapSetItem.MapSetId;
                // All maps items
                if (dbItem.MapsCount <= maxMapsItems)
                {
                    var mapSet = WwwCrsDbMapDao.GetMapItemListForMapSetId(mapSetId);
                    dbItem.MapItems = mapSet.Select(x => new BlastMapItem(x)).ToList();
                }
                else
                {
                    // Only chromosomal 
                    if (dbItem.ChromosomeMapsCount == 0 || dbItem.ChromosomeMapsCount > maxMapsItems)
                    {
                        continue;
                    }

                    // With 500 maps of total length 3,100,000 and 20 chromosomes totalling
                    // 3,000,000, a limit of 100 yields 20 chromosome items and a node "Remaining
                    // (480 maps)" spanning 1 to 100,000.
                    var collectiveLen = dbItem.DnaLength - dbItem.ChromosomeDnaLength;
                    var otherMapsCount = dbItem.MapsCount - dbItem.ChromosomeMapsCount;
                    var mapSet = WwwCrsDbMapDao.GetChromosomeMapItemListForMapSetId(mapSetId).Select(x => new BlastMapItem(x)).ToList();
                    // Invalid ids mark the node as not a real map, and IsNonChromosomeCollective
                    // lets consumers tell it apart.
                    var remainingMap = new BlastMapItem()
                    {
                        MapId = NumId.INVALID_ID,
                        GenomeDnaId = NumId.INVALID_ID,
                        MapSetId = mapSetId,
                        CollectiveLength = collectiveLen,
                        DistanceUnit = dbItem.WebMapSetItem.DistanceUnit,
                        Start = 1,
                        End = collectiveLen,
                        IsChromosome = false,

                        MapName = string.Format(OTHER_MAPS_NODE_NAME, otherMapsCount),
                        Description = string.Format(OTHER_MAPS_NODE_DESCRIPTION, otherMapsCount),
                        IsNonChromosomeCollective = true
                    };
                    mapSet.Add(remainingMap);
                    dbItem.MapItems = mapSet;
                }
            }

            return result;
        }


        /// <summary>
        /// Returns an empty list when BLAST is not configured. Entries whose id does not parse as a
        /// valid NumId, or has no map set record, are dropped. A map set can appear once as
        /// nucleotide and once per protein method.
        /// </summary>
        private IList<BlastDbItem> GetBlastDbMapSetList()
        {
            if (!IsBlastEnabled)
            {
                return new List<BlastDbItem>();
            }

            var dnaBlastDbFileqInfoList = GetBlastDbFileInfoList(false, BlastDbDirectory);
            var proteinDbFileqInfoList = GetBlastDbFileInfoList(true, BlastDbDirectory);
            var dbList = dnaBlastDbFileqInfoList.ToList();
            dbList.AddRange(proteinDbFileqInfoList);
            var dbIds = new HashSet<NumId>(dbList.Select(ms => new NumId(ms.MapSetId)).Where(id => id.IsValid));

            var mapSets = WwwCrsDbMapDao.GetMapSetItem(dbIds, true).ToDictionary(ms => ms.MapSetId);

            var blastDbList = new List<BlastDbItem>();
            foreach (var fileInfo in dbList)
            {
                var id = new NumId(fileInfo.MapSetId);
                if (!id.IsValid || !mapSets.ContainsKey(id))
                {
                    continue;
                }

                var mapSet = mapSets[id];

                var item = new BlastDbItem()
                {
                    CreationTime = fileInfo.CreationTime,
                    MapItems = new List<BlastMapItem>(),
                    WebMapSetItem = mapSet,
                    Method = fileInfo.Method
                };
                if (item.IsProteinItem)
                {
                    // Protein items carry the .psq file size in DnaLength and no map counts.
                    item.DnaLength = fileInfo.FileLength;
                }
                else
                {
                    // Missing optional counts become 0, so such items get no map lists later.
                    item.MapsCount = mapSet.MapsCount.GetValueOrDefault();
                    item.DnaLength = mapSet.MapsLength.GetValueOrDefault();
                    item.ChromosomeMapsCount = mapSet.ChromosomeMapsCount.GetValueOrDefault();
                    item.ChromosomeDnaLength = mapSet.ChromosomeMapsLength.GetValueOrDefault();
                }
                blastDbList.Add(item);
            }

            return blastDbList;
        }

        /// <summary>
        /// Without a loaded config this returns exit code -1 and a message and runs nothing.
        /// Otherwise the temp folder is the system temp path when none is configured, or the
        /// configured folder expanded with the "{TEMP}" token. The configured size, timeout and
        /// thread limits are passed on to WwwBlastExecuter.
        /// </summary>
        public BlastRunResult RunBlast(string sequence, IList<BlastRequestItem> blastRequestItems, bool sequenceIsProtein, bool subjectIsProtein, string additionalParams = null, bool streamOutput = false)
        {
            if (BlastConfigLoader.Config == null)
            {
                return new BlastRunResult()
                {
                    ExitCode = -1,
                    ConsoleOutput = "BLAST config is invalid. Check .config/.json file"
                };
            }

            return WwwBlastExecuter.ExecBlast(string.IsNullOrEmpty(TempDirectory) ? Path.GetTempPath() : QualaraUtil.ExpandTempFileName(TempDirectory, "{TEMP}"), BlastDbDirectory, BlastBinDirectory, sequence, blastRequestItems,
                additionalParams, sequenceIsProtein, subjectIsProtein, streamOutput, BlastConfigLoader.Config.MaxFileSizeBytes, BlastConfigLoader.Config.TimeoutMillis, BlastConfigLoader.Config.NumThreads, LOG);
        }

        /// <summary>
        /// Uses the same config guard and temp folder choice as RunBlast, but compares two
        /// sequences directly without the database folder.
        /// </summary>
        public BlastRunResult RunBlastSequenceVsSequence(string querySequence, string subjectSequence, string additionalParams = null, bool streamOutput = false, string outFormat = null)
        {
            if (BlastConfigLoader.Config == null)
            {
                return new BlastRunResult()
                {
                    ExitCode = -1,
                    ConsoleOutput = "BLAST config is invalid. Check .config/.json file"
                };
            }

            return WwwBlastExecuter.ExecBlastSequenceVsSequence(string.IsNullOrEmpty(TempDirectory) ? Path.GetTempPath() : QualaraUtil.ExpandTempFileName(TempDirectory, "{TEMP}"), BlastBinDirectory,
                querySequence, subjectSequence, additionalParams, streamOutput, BlastConfigLoader.Config.MaxFileSizeBytes, BlastConfigLoader.Config.TimeoutMillis, BlastConfigLoader.Config.NumThreads, LOG, null);
        }

        /// <summary>
        /// Lazily yields the text after each "lcl|" that is made of digits, lowercase a to f, "/"
        /// and "|"; for example "lcl|12ab rest" yields "12ab".
        /// </summary>
        public static IEnumerable<string> GetNumIdsFromNsdFileData(string ndsFileData)
        {
            var matches = Regex.Matches(ndsFileData, @"lcl\|([\d|a|b|c|d|e|f\/]+)");
            foreach (var match in matches)
            {
                var group = ((Match)match).Groups[1];
                if (!group.Success)
                {
                    continue;
                }

                yield return group.Value;
            }
        }

        /// <summary>
        /// Not an iterator, so the whole file is read at call time while matching waits for
        /// enumeration; a missing file gives an empty list.
        /// </summary>
        public static IEnumerable<string> GetNumIdsFromNsdFile(string nsdFileName)
        {
            if (File.Exists(nsdFileName))
            {
                return GetNumIdsFromNsdFileData(File.ReadAllText(nsdFileName));
            }

            return new List<string>();
        }
    }
}
#pragma warning restore CA1303
