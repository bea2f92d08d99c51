/*
 * Stores and reads one chunk of a DNA sequence cache as a file of records. Each record is a
 * 16-byte header (start address, position count, payload byte count, compression type) followed by
 * its payload. WriteData appends records for the parts of the chunk range that are not yet stored.
 * Once no gaps remain and more than one record exists, it reads the whole range back and rewrites
 * the file as a single record. GetChunkIntervals scans the headers once into a cached list,
 * GetMissingIntervals subtracts that list from the chunk's full range, and ReadData builds a
 * requested range from overlapping records. WriteFile and ReadAllData handle a whole byte array
 * stored as one record at address 0.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Qualara.Common;
using Qualara.Exceptions;
using Qualara.IO.Compression;

namespace EvtaTo.DnaSequenceCache
{
    public class CacheChunkFile
    {
        private TreeFilesCacheConfig _config;

        private string _fullFileName;
        private string _filePath;
        private string _cachePath;

        private uint _chunkID;
        /// <summary>
        /// Cached ranges of the records in the file. Null means the headers have not been scanned
        /// yet; SetChunkID resets it so the next query rereads the file.
        /// </summary>
        private List<Interval> _intervals;
        /// <summary>
        /// Full range the current chunk ID covers, taken from the config. A write that exactly
        /// matches it replaces the file with one record and marks the chunk full.
        /// </summary>
        private Interval _maxInterval;

        /// <summary>
        /// Set to true only by a write matching the full chunk range or by WriteFile; while true,
        /// GetMissingIntervals does not touch the file.
        /// </summary>
        public bool IsFull { get; protected set; }
        /// <summary>
        /// Byte length of the chunk file as last seen by a read, or the stream position after the
        /// last write.
        /// </summary>
        public int FileSize { get; protected set; }

        /// <summary>
        /// The cache directory is resolved once from cacheID; later SetChunkID calls only change
        /// the chunk part of the path inside it.
        /// </summary>
        public CacheChunkFile(TreeFilesCacheConfig config, int cacheID, uint chunkID = 0)
        {
            _config = config;
            _chunkID = chunkID;
            _intervals = null;
            IsFull = false;
            FileSize = 0;

            _cachePath = config.DirectoryManager.GetPathForCacheByCacheID(cacheID);
            SetChunkID(_chunkID);
        }

        /// <summary>
        /// Re-derives the chunk's range and file location for a new ID and drops the cached list
        /// and full flag, so one object can be reused for other chunks of the same cache.
        /// </summary>
        public void SetChunkID(uint ID, bool fileNameFromChunkID = false)
        {
            _chunkID = ID;
            _maxInterval = _config.GetIntervalForChunkID(_chunkID);
            _filePath = Path.Combine(_cachePath, _config.DirectoryManager.GetPathForChunkIDInCache(_chunkID));
            _fullFileName = Path.Combine(_filePath, _config.DirectoryManager.GetFileNameForChunkID(_chunkID, fileNameFromChunkID));

            _intervals = null;
            IsFull = false;
        }

        /// <summary>
        /// On-disk record header: four Int32 fields, 16 bytes, read and written in the same order.
        /// BytesCount lets a reader skip a payload without decoding it.
        /// </summary>
        struct chunkHead
        {
            public int Address;
            public int Count;
            public int BytesCount;
            public DnaCompressionType DataType;

            public void Read(BinaryReader br)
            {
                Address = br.ReadInt32();
                Count = br.ReadInt32();
                BytesCount = br.ReadInt32();
                DataType = (DnaCompressionType)br.ReadInt32();
            }

            public void Write(BinaryWriter bw)
            {
                bw.Write(Address);
                bw.Write(Count);
                bw.Write(BytesCount);
                bw.Write((int)DataType);
            }
        }

        private void addNewInterval(Interval interval)
        {
            if (_intervals == null)
            {
                _intervals = new List<Interval>();
            }
            _intervals.Add(interval);
        }

       /// <summary>
       /// Each header gives the range Address..Address+Count-1, and the payload is then skipped by
       /// seeking BytesCount bytes. For example, Address 200 with Count 50 adds 200..249. The
       /// cached list itself is returned, so callers share it.
       /// </summary>
       public List<Interval> GetChunkIntervals()
        {
            if (_chunkID < 0)
            {
                return null;
            }

            if (_intervals != null)
            {
                return _intervals;
            }

            _intervals = new List<Interval>();

            chunkHead header = new chunkHead();
            try
            {
                using (FileStream fileStream = new FileStream(_fullFileName, FileMode.Open, FileAccess.Read))
                {
                    FileSize = (int)fileStream.Length;
                    using (BinaryReader br = new BinaryReader(fileStream))
                    {
                        while (fileStream.Position < fileStream.Length)
                        {
                            header.Read(br);

                            Interval NewIntrval = new Interval();
                            NewIntrval.Set(header.Address, header.Address + header.Count - 1);
                            _intervals.Add(NewIntrval);
                            fileStream.Seek(header.BytesCount, SeekOrigin.Current);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _config.Logger.LogError("Error read chunk file " + _fullFileName, e);
                
                // A missing or unreadable file leaves an empty list, which stays cached, so the
                // whole chunk range then reports as missing.
                _intervals.Clear();
            }

            return _intervals;
        }

        /// <summary>
        /// Subtracts the stored ranges from the full chunk range. The subtraction sorts the cached
        /// list by Start in place.
        /// </summary>
        public List<Interval> GetMissingIntervals()
        {
            if (IsFull == true)
            {
                return new List<Interval>();
            }

            return IntervalsListTools.IntervalsListsMinusIntervalsLists(new List<Interval> { _maxInterval }, GetChunkIntervals());
        }

        /// <summary>
        /// Walks every record header and copies the overlap of each record with the request into a
        /// buffer indexed from interval.Start. Records that do not overlap are skipped by seeking
        /// past their payload.
        /// </summary>
        public byte[] ReadData(Interval interval)
        {
            byte[] resData = new byte[interval.Length];
            int bytesSum = 0;
            try
            {

                chunkHead header = new chunkHead();
                using (FileStream fileStream = new FileStream(_fullFileName, FileMode.Open, FileAccess.Read))
                {
                    FileSize = (int)fileStream.Length;
                    using (BinaryReader br = new BinaryReader(fileStream))
                    {
                        while (fileStream.Position < fileStream.Length)
                        {
                            header.Read(br);

                            // отрезок полностью совпадает с содержимым куска
                            if (header.Address == interval.Start && header.Count == interval.Length)
                            {
                                // The decoded record is returned as is, so the result length is
                                // the length of the decompressed payload.
                                resData = br.ReadBytes(header.BytesCount);
                                if (header.DataType != DnaCompressionType.SingleByte)
                                {
                                    resData = DnaCompression.Decompress(resData, header.DataType);
                                }
                                bytesSum += interval.Length;
                                break;
                            }

                            // целый кусок в части файла
                            if (header.Address <= interval.Start && (header.Count + header.Address) > interval.End)
                            {
                                // The whole request lies inside this record. It is decoded and
                                // copied from offset Start-Address; for example, a record at 100
                                // and a request 120..139 copy 20 bytes starting at offset 20.
                                byte[] tmpData = br.ReadBytes(header.BytesCount);
                                if (header.DataType != DnaCompressionType.SingleByte)
                                {
                                    tmpData = DnaCompression.Decompress(tmpData, header.DataType);
                                }
                                Array.Copy(tmpData, (interval.Start - header.Address), resData, 0, interval.Length);
                                bytesSum += interval.Length;

                                break;
                            }

                            // отрезок не полностью в чанке или совсем не в чанке
                            Interval TmpIntrval = new Interval();
                            TmpIntrval.Set(header.Address, header.Address + header.Count - 1);
                            // Example: request 100..149 with records 80..129 and 130..169 gives
                            // overlaps 100..129 and 130..149. These fill buffer offsets 0 and 30
                            // with 30 and 20 bytes, for a total of 50.
                            Interval collectiveIntrval = IntervalsListTools.GetCollectiveArea(interval, TmpIntrval);
                            if (collectiveIntrval.Start > collectiveIntrval.End)
                            {
                                // этот кусок нам не надо
                                fileStream.Seek(header.BytesCount, SeekOrigin.Current);
                            } else
                            {
                                // читаем и пишем
                                byte[] tmpData = br.ReadBytes(header.BytesCount);
                                if (header.DataType != DnaCompressionType.SingleByte)
                                {
                                    tmpData = DnaCompression.Decompress(tmpData, header.DataType);
                                }
                                // The source offset is relative to the record start and the target
                                // offset is relative to the request start.
                                Array.Copy(tmpData, (collectiveIntrval.Start - header.Address), resData, (collectiveIntrval.Start - interval.Start), collectiveIntrval.Length);
                                bytesSum += collectiveIntrval.Length;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _config.Logger.LogError("Error read chunk file " + _fullFileName, e);

                bytesSum = 0;
            }
            // Only a fully covered range is returned. Partial coverage, or any error (which resets
            // the sum), yields an empty array instead of a partly filled buffer.
            if (bytesSum != interval.Length)
            {
                resData = new byte[0];
            }

            return resData;
        }

        // запись интервала в файл
        private void writeIntervalToFile(BinaryWriter bw, Interval interval, byte[] data, int startIndex, DnaCompressionType compressionType)
        {
            try
            {
                // The header stores the interval's start and length. BytesCount is known only
                // after encoding, so the header is written just before the payload in each branch.
                chunkHead header = new chunkHead();
                header.Address = interval.Start;
                header.Count = interval.Length;
                header.DataType = compressionType;

                // Gzip6Compression is the default in WriteData and WriteFile, so callers that pass
                // nothing get the configured save compression.
                if (header.DataType == DnaCompressionType.Gzip6Compression) header.DataType = _config.SaveDataCompressionType;
                if (header.DataType == DnaCompressionType.SingleByte)
                {
                    // A SingleByte payload is stored raw, so its byte count equals its position
                    // count.
                    header.BytesCount = header.Count;
                    header.Write(bw);

                    bw.Write(data, startIndex, interval.Length);
                }
                else
                {
                    // уменьшить размер записываемого массива до целевого
                    byte[] tmpData = new byte[interval.Length];
                    if (startIndex > data.Length){
                        Console.WriteLine("ERROR "+ startIndex + "  " + data.Length);
                    }
                    // Only the slice starting at startIndex is copied out and compressed;
                    // BytesCount becomes the compressed size.
                    Array.Copy(data, startIndex, tmpData, 0, interval.Length);

                    byte[] resData = DnaCompression.Compress(tmpData, header.DataType);
                    header.BytesCount = resData.Length;
                    header.Write(bw);
                    bw.Write(resData);
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged here and not passed on to the caller.
                _config.Logger.LogError("Compression error " + _fullFileName + " interval (" + interval.Start + "x" + interval.End + ")", e);
            }
        }

        /// <summary>
        /// data[dataOffset] holds position interval.Start. A new file, or a request equal to the
        /// full range, is created with one record. An existing file with gaps gets one appended
        /// record per overlap of a gap with the request. When there are no gaps, nothing is written
        /// and true is returned.
        /// </summary>
        public bool WriteData(Interval interval, byte[] data, int dataOffset = 0, DnaCompressionType compressionType = DnaCompressionType.Gzip6Compression)
        {
            bool isOk = true;
            // Starts as true when the request is exactly the chunk range, so an existing file is
            // truncated and replaced instead of appended to.
            bool chunkFileWasNotExists = interval.Start == _maxInterval.Start && interval.End == _maxInterval.End;
            bool pathWasExists = true;

            try
            {
                List<Interval> TryWriteIntervals = null;
                // A missing directory or file means there is nothing to query. pathWasExists
                // becomes false, so GetMissingIntervals is not called on a file that does not
                // exist.
                if (!Directory.Exists(_filePath))
                {
                    Directory.CreateDirectory(_filePath);
                    chunkFileWasNotExists = true;
                    pathWasExists = false;
                }
                if (pathWasExists && !File.Exists(_fullFileName))
                {
                    chunkFileWasNotExists = true;
                    pathWasExists = false;
                }
                if (pathWasExists && !chunkFileWasNotExists)
                {
                    TryWriteIntervals = GetMissingIntervals();
                }

                // Null means the file is new. An empty gap list means the chunk is already
                // complete, so the file is not opened.
                if (TryWriteIntervals == null || TryWriteIntervals.Count > 0)
                {
                    using (FileStream fileStream = new FileStream(_fullFileName, chunkFileWasNotExists ? FileMode.Create : FileMode.Open, chunkFileWasNotExists ? FileAccess.Write : FileAccess.ReadWrite))
                    {
                        if (!chunkFileWasNotExists)
                        {
                            fileStream.Seek(0, SeekOrigin.End);
                            using (BinaryWriter bw = new BinaryWriter(fileStream))
                            {
                                foreach (Interval tryWriteInterval in TryWriteIntervals)
                                {
                                    // Example: gaps 0..9 and 20..39 with a request 5..29 and
                                    // offset 0 write 5..9 from data index 0 and 20..29 from data
                                    // index 15.
                                    Interval fillInterval = IntervalsListTools.GetCollectiveArea(tryWriteInterval, interval);
                                    if (fillInterval.Start <= fillInterval.End)
                                    {
                                        writeIntervalToFile(bw, fillInterval, data, dataOffset + fillInterval.Start - interval.Start, compressionType);
                                        addNewInterval(fillInterval);
                                        FileSize = (int)fileStream.Position;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Only a write of the whole chunk range marks the chunk full; a
                            // partial first write leaves it false.
                            IsFull = interval.Start == _maxInterval.Start && interval.End == _maxInterval.End;

                            if (pathWasExists)
                            {
                                fileStream.Seek(0, SeekOrigin.End);
                            }
                            using (BinaryWriter bw = new BinaryWriter(fileStream))
                            {
                                // The file was just created or truncated, so the only record left
                                // is the one written next.
                                if (_intervals != null)
                                {
                                    _intervals.Clear();
                                }
                                writeIntervalToFile(bw, interval, data, dataOffset, compressionType);
                                addNewInterval(interval);
                                FileSize = (int)fileStream.Position;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _config.Logger.LogError("Error write chunk file " + _fullFileName + " interval (" + interval.Start + "x" + interval.End + ")", e);

                isOk = false;
            }

            if (!chunkFileWasNotExists && isOk)
            {
                // проверим, не закончили ли мы накопление куска
                if (GetMissingIntervals().Count == 0 && _intervals.Count > 1)
                {
                    // склеиваем файл в один кусок
                    byte[] fullData = ReadData(_maxInterval);
                    if (fullData.Length > 0)
                    {
                        isOk = WriteData(_maxInterval, fullData);
                    }
                }
            }

            return isOk;
        }

        /// <summary>
        /// Reads only the first record, which must start at address 0 as WriteFile stores it. Any
        /// other start, or any read error, is logged and null is returned.
        /// </summary>
        public byte[] ReadAllData()
        {
            byte[] resData = null;
            try
            {
                chunkHead header = new chunkHead();
                using (FileStream fileStream = new FileStream(_fullFileName, FileMode.Open, FileAccess.Read))
                {
                    FileSize = (int)fileStream.Length;
                    using (BinaryReader br = new BinaryReader(fileStream))
                    {
                        header.Read(br);
                        if (header.Address == 0)
                        {
                            resData = br.ReadBytes(header.BytesCount);
                            if (header.DataType != DnaCompressionType.SingleByte)
                            {
                                resData = DnaCompression.Decompress(resData, header.DataType);
                            }
                        } else {
                            throw new QualaraException("Bad anyfile type chunk format");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _config.Logger.LogError("Error read chunk file " + _fullFileName, e);
            }

            return resData;
        }

        /// <summary>
        /// Stores the whole array as one record covering 0..data.Length-1 (1000 bytes give 0..999).
        /// It always recreates the file and marks the chunk full.
        /// </summary>
        public bool WriteFile(byte[] data, DnaCompressionType compressionType = DnaCompressionType.Gzip6Compression)
        {
            bool isOk = true;
            Interval interval = new Interval(0, data.Length - 1);

            try
            {
                if (!Directory.Exists(_filePath))
                {
                    Directory.CreateDirectory(_filePath);
                }

                using (FileStream fileStream = new FileStream(_fullFileName, FileMode.Create, FileAccess.Write))
                {
                    IsFull = true;
                    using (BinaryWriter bw = new BinaryWriter(fileStream))
                    {
                        writeIntervalToFile(bw, interval, data, 0, compressionType);
                        FileSize = (int)fileStream.Position;
                    }
                }
            }
            catch (Exception e)
            {
                _config.Logger.LogError("Error write chunk file " + _fullFileName + " interval (" + interval.Start + "x" + interval.End + ")", e);

                isOk = false;
            }

            return isOk;
        }

    }
}
