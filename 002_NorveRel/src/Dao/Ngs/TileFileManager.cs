/*
 * Manages an on-disk cache of tiles cut from a VCF file: a directory named from the VCF path under
 * a cache root, with snp, sampled and coverage subfolders laid out by chromosome order number,
 * sample number and tile number. While tiling, per-sample writers are opened and swapped as
 * processing moves to a new tile. Binary index files record samples, chromosomes, tile numbers,
 * SNP counts and coverage sum/max values so that later reads can use them. SetDirsName, or
 * PrepareDirectoryForTiles which also creates the folders, must run before any path helper,
 * because every path is built from DirName. Coverage blocks are stored as length-prefixed
 * compressed lists of positions and coverage values, and whole files or byte blocks can be
 * LZ4-compressed. To delete a folder, it is moved into a _Delete trash folder and then removed on
 * a background task.
 */
using Qualara.IO.Compression.LZ4;
using Qualara;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Common.ByteString;
using NorveRel.Common;
using NorveRel.VCF;
using Humanizer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;


namespace Dao.Ngs
{
    public class TileFileManager
    {
        /// <summary>
        /// Name of the trash folder under the root. Folders are moved here before being deleted in
        /// the background, and whatever is left in it is emptied when a manager is created.
        /// </summary>
        public const string DELETE_FOLDER = "_Delete";       
        private const string SNP_FOLDER = "snp";
        private const string SAMPLED_FOLDER = "sampled";
        private const string COVERAGE_FOLDER = "coverage";
        private const string HEAD_FOLDER = "head";
        /// <summary>
        /// Cache root with a trailing separator added by PrepareRoot, so DirName can be built by
        /// plain concatenation. It stays unset when the constructor receives a null or empty root.
        /// </summary>
        private string Root;
        /// <summary>
        /// Per-VCF directory: Root plus a short name derived from the VCF path. Every tile, index
        /// and success path is built from it, so SetDirsName must run first.
        /// </summary>
        public string DirName;
        public string DeleteDirPath { get; private set; }
        private string DirNameSnp;
        private string DirNameSampled;
        private string DirNameCoverage;
        /// <summary>
        /// Set by PrepareDirectoryForTiles and cleared by ReadIndex and ReadCoverageIndex. Only
        /// WriteIndex and WriteCoverageIndex check it, and they do nothing when it is false.
        /// </summary>
        public bool IsWritable;
        /// <summary>
        /// Affects file names only: when true, SNP tile and head file paths get a .lz4 suffix.
        /// Coverage tile paths never get it.
        /// </summary>
        public bool UseCompression;
        /// <summary>
        /// Supplies chromosome order numbers and the sample index map used to open the per-sample
        /// writers.
        /// </summary>
        VcfTiler tiler;
               
       /// <summary>
       /// File name of success file
       /// </summary>
        public string GetSuccessFileName()
        {
            return GetSuccessFileName(DirName);
        }

        /// <summary>
        /// The marker is a file named success inside the given directory, e.g. "/cache/abc" gives
        /// "/cache/abc/success".
        /// </summary>
        public string GetSuccessFileName(string fname)
        {
            return fname + "/success";
        }
        
        /// <summary>
        /// Index keeps an index for all chroms, samples in the table. and also keeps an index to tile no of each chroms
        /// </summary>      
        
        private string GetIndexFileName()
        {
            return DirName + "/index";
        }

        /// <summary>
        /// The coverage tile index lives in the coverage subfolder, separate from the main index in
        /// DirName.
        /// </summary>
        private string GetCoverageIndexFileName()
        {
            return DirNameCoverage + "/index";
        }

        private string GetTempIndexFileName()
        {
            return DirName + "/indexTemp";
        }

        private static string GetCountIndexFileName(string fname)
        {
            return fname + "/indexCount";
        }

        private static string GetSumMaxCoverageIndexFileName(string fname)
        {
            return fname + "/indexSumMax";
        }

        /// <summary>
        /// A null or empty root returns early and leaves Root and the tiler unset. Otherwise the
        /// root is trimmed and prepared, and a drive root such as C:\ is refused with an
        /// ArgumentException.
        /// </summary>
        public TileFileManager(string root, VcfTiler tiler)
        {
            if (String.IsNullOrEmpty(root))
                return;
            Root = root.Trim();
            this.tiler = tiler;
            if (!PrepareRoot(Root))
                throw new ArgumentException("Cannot use drive's root directory as the cache's root");
        }

        /// <summary>
        /// Returns false for a directory with no parent, i.e. a drive or file-system root.
        /// Otherwise it appends a separator to Root in the style the path already uses, so
        /// "/data/cache" becomes "/data/cache/" and "D:\cache" becomes "D:\cache\". It then creates
        /// the folder and starts emptying the trash folder.
        /// </summary>
        private bool PrepareRoot(string root)
        {
                var r = new DirectoryInfo(root);
                if (r.Parent == null)
                    return false;

                if (!Root.EndsWith("/") && !Root.EndsWith("\\"))
                {
                    if (Root.Contains("/"))
                        Root += "/";
                    else
                        Root += "\\";
                }
                Directory.CreateDirectory(Root);
                DeleteDirPath = Path.Combine(Root, DELETE_FOLDER);
                CleanDeleteDirectory();
                return true;            
        }

        /// <summary>
        /// Sets the paths, marks the manager writable, and creates the VCF folder with its snp,
        /// sampled and coverage subfolders. With clearBefore, the old folder is first moved into
        /// the trash folder. When that move succeeds it completes before CreateDirectory runs, so
        /// the new tree starts empty while the old one is deleted in the background.
        /// </summary>
        internal void PrepareDirectoryForTiles(string vcfPath, bool clearBefore = false)
        {
            SetDirsName(vcfPath);
            IsWritable = true;
            if(clearBefore)
                DeleteFolderAsync(DirName, DeleteDirPath);
            Directory.CreateDirectory(DirName);
            Directory.CreateDirectory(DirNameSnp);
            Directory.CreateDirectory(DirNameSampled);
            Directory.CreateDirectory(DirNameCoverage);
        }
        
        /// <summary>
        /// Subfolders are joined with '/', which Windows also accepts, so these paths may mix
        /// separators with the ones in Root.
        /// </summary>
        public void SetDirsName(string vcfPath)
        {
             DirName = Root + QualaraUtil.ShortUniqueFileName(vcfPath);
             DirNameSnp = DirName + "/" + SNP_FOLDER;
             DirNameSampled = DirName + "/" + SAMPLED_FOLDER;
             DirNameCoverage = DirName + "/" + COVERAGE_FOLDER;
        }

        /// <summary>
        /// Head files sit beside a chromosome's sample folders: chromosome 2, tile 7 gives
        /// {DirName}/snp/2/head/7, plus .lz4 when compressing. The folder is created on every call.
        /// </summary>
        public string GetHeadFileName(int chromOrderNo, uint tileNo)
        {
            var dirPath = $"{DirNameSnp}/{chromOrderNo}/{HEAD_FOLDER}";
            Directory.CreateDirectory(dirPath);
            return AddExtension($"{dirPath}/{(tileNo)}");
        }

        private string GetHeadFileName(ByteString chromName, uint tileNo)
        {
            return GetHeadFileName(tiler.GetChromOrderNo(chromName), tileNo);
        }

        /// <summary>
        /// Folder for one chromosome and sample inside the chosen block-type folder, e.g. Coverage,
        /// chromosome 1, sample 4 gives {DirName}/coverage/1/4. Unknown types fall back to the snp
        /// folder. Unlike the file-name helpers, it creates nothing.
        /// </summary>
        public string GetDirectoryPath(int chromOrderNo, int smplNo, TileBlockType tileBlockType = TileBlockType.Snp)
        {
            string tileTypeDir;
            switch (tileBlockType)
            {
                case TileBlockType.Coverage:
                    tileTypeDir = DirNameCoverage;
                    break;
                case TileBlockType.Sampled:
                    tileTypeDir = DirNameSampled;
                    break;
                case TileBlockType.Snp:
                default:
                    tileTypeDir = DirNameSnp;
                    break;
            }
            return $"{tileTypeDir}/{chromOrderNo}/{smplNo}";
        }

        /// <summary>
        /// Creates the folder as a side effect, even for read-only callers such as
        /// ReadCoverageTileIfExist. Coverage tiles never take the .lz4 suffix; the other types do
        /// when UseCompression is set.
        /// </summary>
        public string GetTileFileName(int chromOrderNo, int smplNo, uint tileNo, TileBlockType tileBlockType = TileBlockType.Snp)
        {

            var dirPath = GetDirectoryPath(chromOrderNo, smplNo, tileBlockType);
            Directory.CreateDirectory(dirPath);
            var filePath = $"{dirPath}/{tileNo}";
            if (tileBlockType == TileBlockType.Coverage)
                return filePath;
            return AddExtension(filePath);
        }

        /// <summary>
        /// Name-based overload used by the writers; the order number comes from the tiler.
        /// </summary>
        private string GetTileFileName(ByteString chromName, int smplNo, uint tileNo, TileBlockType tileBlockType = TileBlockType.Snp)
        {
            return GetTileFileName(tiler.GetChromOrderNo(chromName), smplNo, tileNo, tileBlockType);
        }

        private string AddExtension(string filename)
        {
            return filename + (UseCompression ? ".lz4" : "");
        }

        private BinaryWriter OpenHeadFile(ByteString chromName, uint tileNo)
        {
            return new BinaryWriter(File.OpenWrite(GetHeadFileName(chromName, tileNo)), Encoding.Default);
        }

        /// <summary>
        /// Opens one writer per sample and stores it at that sample's index, so files must already
        /// be large enough for the largest index. Slots whose index is not among the sample indexes
        /// are left untouched.
        /// </summary>
        private void OpenTileFiles(ByteString chromName, uint newTileNo, IList<BinaryWriter> files, TileBlockType tileBlockType = TileBlockType.Snp)
        {
            foreach (var smpl in tiler.SampleIndexes.Values)
            {
                files[smpl] = new BinaryWriter(File.OpenWrite(GetTileFileName(chromName, smpl, newTileNo, tileBlockType)));
            }
        }

        /// <summary>
        /// Closes the current coverage writers before opening the new tile's, reusing the same list
        /// slots.
        /// </summary>
        public void SwitchCoverageTiles(ByteString chromName, uint newTileNo, IList<BinaryWriter> filesCoverage)
        {
            CloseTiles(filesCoverage);
            OpenTileFiles(chromName, newTileNo, filesCoverage, TileBlockType.Coverage);
        }

        /// <summary>
        /// Appends one block per sample: the tile's start position (tile number times
        /// TILE_COVERAGE_SIZE) followed by that sample's coverage rows. covDataList holds one array
        /// per position, indexed by sample, so each sample's rows are picked out column by column.
        /// A null or empty list writes nothing, not even the start position.
        /// </summary>
        public void WriteCoverageTiles(IList<BinaryWriter> filesCoverage, IList<CoverageRow[]> covDataList, uint tileCoverageNo)
        {
            if (covDataList == null || !covDataList.Any())
            {
                return;
            }

            foreach (var smpl in tiler.SampleIndexes.Values)
            {
                filesCoverage[smpl].Write(((int)tileCoverageNo) * VcfTiler.TILE_COVERAGE_SIZE);
                // Rows with a CovLog of zero are dropped, so only covered positions are stored. A
                // sample with no covered positions still gets a block with empty lists.
                var covRowsList = covDataList.Select(covRows => covRows[smpl]).Where(cov => cov.CovLog > 0);
                EncodeCoverage(filesCoverage[smpl], covRowsList);
            }
        }

        /// <summary>
        /// Returns the whole raw coverage tile, or null when that tile file does not exist.
        /// </summary>
        public byte[] ReadCoverageTileIfExist(int chromN, int sampleN, int tileN)
        {
            var fileName = GetTileFileName(chromN, sampleN, (uint)tileN, TileBlockType.Coverage);
            if(!File.Exists(fileName))
            {
                return null;
            }
            return File.ReadAllBytes(fileName);
        }

        /// <summary>
        /// Writes a block as: total length, position-list length, position bytes, coverage-list
        /// length, coverage bytes. The total counts both payloads plus the two 4-byte length
        /// fields, so 20 position bytes and 6 coverage bytes give 34. Positions and log-coverage
        /// values go to separate compressors, so each list is packed on its own.
        /// </summary>
        private static void EncodeCoverage(BinaryWriter binaryWriter, IEnumerable<CoverageRow> covRowsList)
        {
            // No additional compression format is applied on top of the list encoding for either
            // list.
            var posCompressor = new ListCompressorWriter<int>() { UniqueFormatData = false, AdditionCompressionFormat = Qualara.IO.Block.CompressionFormat.None };
            var covCompressor = new ListCompressorWriter<byte>() { AdditionCompressionFormat = Qualara.IO.Block.CompressionFormat.None};

            foreach (var covRow in covRowsList)
            {
                posCompressor.Add(covRow.Pos);
                covCompressor.Add(covRow.CovLog);
            }
            var posBytes = posCompressor.GetBinaryData();
            var covBytes = covCompressor.GetBinaryData();
            var posLength = posBytes.Length;
            var covLen = covBytes.Length;
            binaryWriter.Write(posLength + covLen + 8);
            binaryWriter.Write(posLength);
            binaryWriter.Write(posBytes);
            binaryWriter.Write(covLen);
            binaryWriter.Write(covBytes);
        }

        /// <summary>
        /// Reads one block starting at its position-list length, so the leading start position and
        /// total length written by WriteCoverageTiles and EncodeCoverage must already be skipped.
        /// Rows are yielded lazily while the reader stays open. The i-th position is paired with
        /// the i-th coverage value, since both lists were filled together.
        /// </summary>
        public static IEnumerable<CoverageRow> DecodeCoverage(byte[] rawBytes)
        {
            using (BinaryReader r = new BinaryReader(new MemoryStream(rawBytes), Encoding.Default))
            {
                int posLength = r.ReadInt32();
                byte[] posBytes = r.ReadBytes(posLength);
                int covLen = r.ReadInt32();
                byte[] covBytes = r.ReadBytes(covLen);
                var posArray = ListCompressor.Decompress<int>(posBytes).ToArray();
                var covArray = ListCompressor.Decompress<byte>(covBytes).ToArray();
                for (int i = 0; i < posArray.Count(); i++)
                {
                    yield return new CoverageRow(posArray[i], covArray[i]);
                }
            }
        }

        /// <summary>
        /// Closes all sample writers and the head writer, then opens the new tile's files. The
        /// returned head writer must replace the caller's, because the headFile passed in is
        /// disposed here.
        /// </summary>
        public BinaryWriter SwitchTiles(ByteString chromName, BinaryWriter[] files, BinaryWriter headFile, uint newTileNo)
        {
            CloseTiles(files, headFile);

            OpenTileFiles(chromName, newTileNo, files);
            return OpenHeadFile(chromName, newTileNo);
        }

        /// <summary>
        /// Null slots are skipped, so this can be called before any files have been opened.
        /// </summary>
        public static void CloseTiles(IEnumerable<BinaryWriter> files, IDisposable headFile = null)
        {
            foreach (var file in files)
            {
                if(file != null)
                    file.Dispose();
            }
            if (headFile != null)
                headFile.Dispose();
        }

        /// <summary>
        /// Layout: sample count, each sample name as a length-prefixed string, chromosome count,
        /// then for each chromosome its name, a one-byte tile count and each one-byte tile number.
        /// tileNos is keyed by each chromosome's position in chromNames, and sample numbers follow
        /// from their order. Does nothing unless IsWritable.
        /// </summary>
        public void WriteIndex(IList<ByteString> chromNames, IList<ByteString> sampleNames,
            SafeDictionary<int, HashSet<byte>> tileNos)
        {
            if (IsWritable)
                using (var fileStream = File.Create(GetIndexFileName()))
                {
                    using (var writer = new BinaryWriter(fileStream, Encoding.Default))
                    {
                        writer.Write(sampleNames.Count);
                        foreach (ByteString sample in sampleNames)
                        {
                            writer.Write(sample.ToString());
                        }

                        writer.Write(chromNames.Count);
                        int chromNo = 0;
                        foreach (ByteString chrom in chromNames)
                        {
                            writer.Write(chrom.ToString());
                            // Tile numbers are single bytes, so each one lies between 0 and 255.
                            writer.Write((byte)tileNos[chromNo].Count);
                            foreach (byte tileNo in tileNos[chromNo])
                            {
                                writer.Write(tileNo);
                            }
                            chromNo++;
                        }
                    }
                }
        }

        /// <summary>
        /// Rebuilds the name-to-number maps from the file written by WriteIndex, numbering samples
        /// and chromosomes by their order in the file. The outputs are cleared and IsWritable is
        /// turned off before the file check. A missing index therefore still leaves empty maps, a
        /// read-only manager and a false result.
        /// </summary>
        public bool ReadIndex(IDictionary<ByteString, int> chromNos, IDictionary<ByteString, int> sampleNames, SafeDictionary<int, HashSet<byte>> tileNos)
        {
            chromNos.Clear();
            sampleNames.Clear();
            tileNos.Clear();
            IsWritable = false;

            var indexFile = GetIndexFileName();
            if (!File.Exists(indexFile))
                return false;
            using (var fileStream = File.OpenRead(indexFile))
            {
                using (var reader = new BinaryReader(fileStream, Encoding.Default))
                {
                    var sampleCount = reader.ReadInt32();
                    for (int sampleNo = 0; sampleNo < sampleCount; sampleNo++)
                    {
                        sampleNames[new ByteString(reader.ReadString())] = sampleNo;
                    }

                    var chromCount = reader.ReadInt32();
                    for (int chromCounter = 0; chromCounter < chromCount; chromCounter++)
                    {
                        ByteString chrom = new ByteString(reader.ReadString());
                        chromNos[chrom] = chromCounter;
                        var tilesCount = reader.ReadByte();
                        for (int j = 0; j < tilesCount; j++)
                        {
                            tileNos[chromCounter].Add(reader.ReadByte());
                        }
                    }
                }
            }
            return true;
        }
             
        /// <summary>
        /// Stores sample numbers, then chromosome numbers, as count-prefixed Int32 lists;
        /// ReadTempIndex reads them back in that order.
        /// </summary>
        public void WriteTempIndex(IList<int> chromNumbers, IList<int> sampleNumbers)
        {
            using (var fileStream = File.Create(GetTempIndexFileName()))
            {
                using (var writer = new BinaryWriter(fileStream, Encoding.Default))
                {
                    writer.Write(sampleNumbers.Count);
                    foreach (var number in sampleNumbers)
                    {
                        writer.Write(number);
                    }

                    writer.Write(chromNumbers.Count);
                    foreach (var chromno in chromNumbers)
                    {
                        writer.Write(chromno);
                    }
                }
            }
        }

        /// <summary>
        /// Appends to the given lists without clearing them. File.OpenRead throws if the temp index
        /// was never written.
        /// </summary>
        public void ReadTempIndex(List<int> chromNos, List<int> sampleNos)
        {
            var indexFileName = GetTempIndexFileName();
            using (var fileStream = File.OpenRead(indexFileName))
            {
                using (var reader = new BinaryReader(fileStream, Encoding.Default))
                {
                    var sampleCount = reader.ReadInt32();
                    for (int smplCounter = 0; smplCounter < sampleCount; smplCounter++)
                    {
                        sampleNos.Add(reader.ReadInt32());
                    }

                    var chromCount = reader.ReadInt32();
                    for (int chromCounter = 0; chromCounter < chromCount; chromCounter++)
                    {
                        chromNos.Add(reader.ReadInt32());
                    }
                }
            }
        }
        
        /// <summary>
        /// Writes the per-sample totals at the VCF folder level and one per-tile file in each
        /// chromosome/sample SNP folder; both files are named indexCount.
        /// </summary>
        public void WriteCountIndexes(Dictionary<int, int> snpsInSample, Dictionary<int, Dictionary<int, Dictionary<uint, int>>> snpsInTileBySample)
        {
            WriteSnpCountPerSampleIndex(snpsInSample);
            WriteSnpCountPerTileIndex(snpsInTileBySample);
        }

        /// <summary>
        /// Layout: pair count, then sample number and SNP count as Int32 pairs.
        /// </summary>
        private void WriteSnpCountPerSampleIndex(Dictionary<int, int> snpsInSample)
        {
            var indexFileName = GetCountIndexFileName(DirName);
            using (var fileStream = File.Create(indexFileName))
            {
                using (var writer = new BinaryWriter(fileStream, Encoding.Default))
                {
                    writer.Write(snpsInSample.Count);
                    foreach (var pair in snpsInSample)
                    {
                        writer.Write(pair.Key);
                        writer.Write(pair.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Scans the pairs in order. For a non-matching sample the count is read and discarded to
        /// keep the reader aligned. An unknown sample gives 0, while a missing index file throws.
        /// </summary>
        public int GetSnpCountPerSample(int sampleNo)
        {
            var indexFileName = GetCountIndexFileName(DirName);
            using (var fileStream = File.OpenRead(indexFileName))
            {
                using (var reader = new BinaryReader(fileStream, Encoding.Default))
                {
                    var count = reader.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        var sampleCurrentNo = reader.ReadInt32();
                        if (sampleNo == sampleCurrentNo)
                            return reader.ReadInt32();
                        reader.ReadInt32();
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Chromosome/sample entries with no tiles get no file, so GetSnpCountPerTile throws when
        /// opening one for them. Each record is a UInt32 tile number followed by an Int32 count.
        /// </summary>
        private void WriteSnpCountPerTileIndex(Dictionary<int, Dictionary<int, Dictionary<uint, int>>> snpsInTileBySample)
        {
            foreach (var chropPair in snpsInTileBySample)
            {
                var chromNo = chropPair.Key;
                foreach (var samplePair in chropPair.Value)
                {
                    var smplNo = samplePair.Key;
                    if (!samplePair.Value.Any())
                    {
                        continue;
                    }
                    var indexFilePath = GetCountIndexFileName(GetDirectoryPath(chromNo, smplNo, TileBlockType.Snp));
                    using (var fileStream = File.Create(indexFilePath))
                    {
                        using (var writer = new BinaryWriter(fileStream, Encoding.Default))
                        {
                            writer.Write(snpsInTileBySample[chromNo][smplNo].Count);
                            foreach (var pair in snpsInTileBySample[chromNo][smplNo])
                            {
                                writer.Write(pair.Key);
                                writer.Write(pair.Value);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A negative tileNo sums every tile; otherwise the matching tile's count is returned, or 0
        /// if it is absent. With entries tile 0 → 5 and tile 1 → 7, tileNo -1 gives 12, tileNo 1
        /// gives 7 and tileNo 3 gives 0.
        /// </summary>
        public int GetSnpCountPerTile(int chromNo, int sampleNo, int tileNo = -1)
        {
            int snpCount = 0;
            var filePath = GetCountIndexFileName(GetDirectoryPath(chromNo, sampleNo, TileBlockType.Snp));
            using (var fileStream = File.OpenRead(filePath))
            {
                using (var reader = new BinaryReader(fileStream, Encoding.Default))
                {
                    var count = reader.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        var tileCurrentNo = reader.ReadUInt32();
                        if (tileNo < 0)
                        {
                            snpCount += reader.ReadInt32();
                            continue;
                        }
                        if (tileNo == tileCurrentNo)
                            return reader.ReadInt32();
                        reader.ReadInt32();
                    }
                }
            }
            return snpCount;
        }

        /// <summary>
        /// Adds up the SNP counts of all samples from the folder-level indexCount file. The sample
        /// numbers are read only to keep the reader aligned.
        /// </summary>
        public int GetTotalSnpCount()
        {
            int snpCount = 0;
            var indexFileName = GetCountIndexFileName(DirName);
            using (var fileStream = File.OpenRead(indexFileName))
            {
                using (var reader = new BinaryReader(fileStream, Encoding.Default))
                {
                    var count = reader.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        var smpl = reader.ReadInt32();
                        snpCount += reader.ReadInt32();
                    }
                }
            }
            return snpCount;
        }

        /// <summary>
        /// Writes an indexSumMax file into each chromosome/sample coverage folder: record count,
        /// then per tile a UInt16 tile number and an Int32 sum and max, 10 bytes per record. Pairs
        /// with no tiles get no file, which the readers report as null.
        /// </summary>
        public void WriteCoverageSumMaxIndexes(Dictionary<int, Dictionary<int, Dictionary<ushort, Tuple<int, int>>>> sumMaxCoveragesInTile)
        {
            foreach (var chropPair in sumMaxCoveragesInTile)
            {
                var chromNo = chropPair.Key;
                foreach (var samplePair in chropPair.Value)
                {
                    var smplNo = samplePair.Key;
                    if (!sumMaxCoveragesInTile[chromNo][smplNo].Any())
                    {
                        continue;
                    }
                    var indexFilePath = GetSumMaxCoverageIndexFileName(GetDirectoryPath(chromNo, smplNo, TileBlockType.Coverage));
                    using (var fileStream = File.Create(indexFilePath))
                    {
                        using (var writer = new BinaryWriter(fileStream, Encoding.Default))
                        {
                            writer.Write(sumMaxCoveragesInTile[chromNo][smplNo].Count);
                            var dic = sumMaxCoveragesInTile[chromNo][smplNo];
                            foreach (var p in dic)
                            {
                                writer.Write(p.Key);
                                writer.Write(p.Value.Item1);
                                writer.Write(p.Value.Item2);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the chromosome/sample has no sum/max file. Each record is read in full
        /// before the tile test, so the stream stays aligned even when records are skipped.
        /// </summary>
        public Tuple<int, int> GetCoverageSumMaxPerTile(int chromNo, int sampleNo, int tileNo = -1)
        {
            var sum = 0;
            var max = 0;
            var filePath = GetSumMaxCoverageIndexFileName(GetDirectoryPath(chromNo, sampleNo, TileBlockType.Coverage));
            if (!File.Exists(filePath))
            {
                return null;
            }
            using (var fileStream = File.OpenRead(filePath))
            {
                using (var reader = new BinaryReader(fileStream, Encoding.Default))
                {
                    var count = reader.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        var tileCurrentNo = reader.ReadUInt16();
                        var tileSum = reader.ReadInt32();
                        var tileMax = reader.ReadInt32();
                        // A tileNo of -1 gives the largest sum and the largest max of all
                        // tiles. A tile number that is not present yields (0, 0).
                        if (tileNo != -1)
                        {
                            if (tileNo != tileCurrentNo)
                                continue;
                            return Tuple.Create(tileSum, tileMax);
                        }
                        sum = Math.Max(sum, tileSum);
                        max = Math.Max(max, tileMax);
                    }
                    return Tuple.Create(sum, max);
                }
            }
        }

        /// <summary>
        /// Lists every tile as (start position, sum, max) in file order, where the start is the
        /// tile number times TILE_COVERAGE_SIZE, e.g. tile 3 gives 3 × TILE_COVERAGE_SIZE. Returns
        /// null when no file exists.
        /// </summary>
        public List<Tuple<int, int, int>> GetCoverageSumMaxPerSample(int chromNo, int sampleNo)
        {
            var lstRes = new List<Tuple<int, int, int>>();
            var filePath = GetSumMaxCoverageIndexFileName(GetDirectoryPath(chromNo, sampleNo, TileBlockType.Coverage));
            if (!File.Exists(filePath))
            {
                return null;
            }
            using (var fileStream = File.OpenRead(filePath))
            {
                using (var reader = new BinaryReader(fileStream, Encoding.Default))
                {
                    var count = reader.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        var tileCurrentNo = reader.ReadUInt16();
                        var tileSum = reader.ReadInt32();
                        var tileMax = reader.ReadInt32();
                        lstRes.Add(Tuple.Create(tileCurrentNo * VcfTiler.TILE_COVERAGE_SIZE, tileSum, tileMax));
                        
                    }                  
                }
            }
            return lstRes;
        }

        /// <summary>
        /// Unlike WriteIndex, this stores no chromosome count. For each chromosome position in
        /// chromNames it writes a UInt16 tile count and the UInt16 tile numbers, so the reader must
        /// be given the same chromosome count. Does nothing unless IsWritable.
        /// </summary>
        public void WriteCoverageIndex(IList<ByteString> chromNames, SafeDictionary<int, HashSet<ushort>> tileNos)
        {
            if (IsWritable)
                using (var fileStream = File.Create(GetCoverageIndexFileName()))
                {
                    using (var writer = new BinaryWriter(fileStream, Encoding.Default))
                    {
                        for (int chromCounter = 0; chromCounter < chromNames.Count; chromCounter++)
                        {
                            writer.Write((ushort)tileNos[chromCounter].Count);
                            foreach (ushort tileNo in tileNos[chromCounter])
                            {
                                writer.Write(tileNo);
                            }
                        }
                    }
                }
        }

        /// <summary>
        /// Reads exactly chromsCount sections in order, creating a fresh set for each chromosome.
        /// chromsCount must match the count used when writing, otherwise sets are misassigned or
        /// the read runs past the end of the stream. A missing file leaves the dictionary empty and
        /// the manager read-only.
        /// </summary>
        public void ReadCoverageIndex(int chromsCount, SafeDictionary<int, HashSet<ushort>> tileCoverageNos)
        {
            IsWritable = false;
            tileCoverageNos.Clear();
            var indexFile = GetCoverageIndexFileName();
            if (!File.Exists(indexFile))
                return;
            using (var fileStream = File.OpenRead(indexFile))
            {
                using (var reader = new BinaryReader(fileStream, Encoding.Default))
                {
                    for (int chromCounter = 0; chromCounter < chromsCount; chromCounter++)
                    {
                        var tilesCount = reader.ReadUInt16();
                        tileCoverageNos[chromCounter] = new HashSet<ushort>();
                        for (int j = 0; j < tilesCount; j++)
                        {
                            tileCoverageNos[chromCounter].Add(reader.ReadUInt16());
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Writes fname.lz4 next to the file and, by default, deletes the original. An empty file
        /// produces no .lz4 file but is still deleted when deleteOrigin is set. A null or missing
        /// name does nothing.
        /// </summary>
        public static void CompressFile(string fname, bool deleteOrigin = true)
        {
            if (fname == null || !File.Exists(fname))
                return;
            using (var r = File.OpenRead(fname))
            {
                var b = new byte[r.Length];
                if (r.Read(b, 0, b.Length) > 0)
                {
                    File.WriteAllBytes(fname + ".lz4", CompressBytes(b));
                }
            }
            if (deleteOrigin)
            {
                File.Delete(fname);
            }
        }

        /// <summary>
        /// Compresses an in-memory block straight to fname.lz4; if either argument is null, nothing
        /// is written.
        /// </summary>
        public static void CompressBlockToFile(string fname, byte[] rawBytes)
        {
            if (fname == null || rawBytes == null)
                return;
            File.WriteAllBytes(fname + ".lz4", CompressBytes(rawBytes));
        }

        private static byte[] CompressBytes(byte[] rawBytes)
        {
            return LZ4Utils.CompressLZ4(rawBytes);
        }

        /// <summary>
        /// Null or empty input gives null rather than an empty array.
        /// </summary>
        public static byte[] DecompressBytes(byte[] rawBytes)
        {
            if (rawBytes == null || rawBytes.Length == 0)
                return null;
            return LZ4Utils.DecompressLZ4(rawBytes);
        }

        /// <summary>
        /// Without an argument, removes the success marker of the current DirName; a missing file
        /// is ignored.
        /// </summary>
        public void DeleteSuccessFile(string successFname = null)
        {
            var delFile = successFname ?? GetSuccessFileName();
            if (File.Exists(delFile))
                File.Delete(delFile);
        }

        private static void DeleteDirectoryIfExist(string folderPath)
        {
            if (Directory.Exists(folderPath))
                Directory.Delete(folderPath, true);
        }

        /// <summary>
        /// Empties the trash folder on a background task and returns at once. Each file and
        /// subfolder is deleted separately with errors swallowed, so one locked entry does not stop
        /// the rest. Leftovers are tried again the next time a manager prepares this root.
        /// </summary>
        private void CleanDeleteDirectory()
        {
            if (Directory.Exists(DeleteDirPath))
            {
                try
                {
                    Task.Run(() =>
                    {
                        var dir = new DirectoryInfo(DeleteDirPath);
                        foreach (var file in dir.EnumerateFiles())
                        {
                            try
                            {
                                file.Delete();
                            }
                            catch
                            {
                            }
                        }
                        foreach (var folder in dir.EnumerateDirectories())
                        {
                            try
                            {
                                DeleteDirectoryIfExist(folder.FullName);
                            }
                            catch
                            {
                            }
                        };
                    });
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Static counterpart to SetDirsName for a given cache root. It builds the same per-VCF
        /// folder with Path.Combine and uses that root's _Delete folder as trash.
        /// </summary>
        public static void DeleteVcfDirectoryAsync(string vcfRoot, string vcfPath)
        {
            DeleteFolderAsync(Path.Combine(vcfRoot, QualaraUtil.ShortUniqueFileName(vcfPath)),Path.Combine(vcfRoot, DELETE_FOLDER));
        }

        /// <summary>
        /// Moves the folder into a new GUID-named subfolder of the trash folder, which frees the
        /// original path at once, then deletes the moved copy on a background task. A failed move
        /// is swallowed and the folder stays where it was.
        /// </summary>
        public static void DeleteFolderAsync(string folderPath, string trashFolderPath)
        {
            if (!Directory.Exists(folderPath))
                return;

            try
            {
                Directory.CreateDirectory(trashFolderPath);
            }
            catch
            {
                // If the trash folder cannot be created, the folder is deleted synchronously here
                // instead.
                DeleteDirectoryIfExist(folderPath);
            }

            string deleteFolder = Path.Combine(trashFolderPath, Guid.NewGuid().ToString());
            // Draws new GUIDs until the name is unused, so the move does not target an existing
            // folder.
            while (Directory.Exists(deleteFolder))
            {
                deleteFolder = Path.Combine(trashFolderPath, Guid.NewGuid().ToString());
            }
            try
            {
                Directory.Move(folderPath, deleteFolder);
                Task.Run(() =>
                {
                    DeleteDirectoryIfExist(deleteFolder);
                });
            }
            catch
            {
            }
        }
    }
}
