/*
 * Keeps the largest quant value seen in each 100-nucleotide bucket of a track, on both strands, so
 * a view at any zoom can read maxima without rereading the full-resolution data. Coordinates are
 * split into 64000-nucleotide tiles of 640 buckets each. Until AddBedGraphTileData or
 * SetBinaryData fills a tile, queries use one low-resolution rectangle per tile and strand
 * instead. The bucket values live in QuantTileScalerStorage, which chooses short, float or double
 * arrays from the spread of the value range. They are saved as a MiddleDataHeader followed by two
 * compressed arrays, and QuantTileScalerData carries those bytes plus a completeness flag through
 * the cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Qualara.Cache.Object;
using Qualara.Common;
using Qualara.Common.Axis;
using Qualara.Db;
using NorveRel.Common;

namespace NorveRel.Bed
{
    /// <summary>
    /// A scaler is built either from low-resolution rectangles or from saved bytes. Writers then
    /// serialize on lockObject, while queries read the tile flags and storage without taking the
    /// lock.
    /// </summary>
    public class QuantTileScaler : IDisposable
    {
        /// <summary>
        /// Written into every saved header and required exactly on load: the byte[] constructor
        /// throws on any other version and SetBinaryData ignores the data.
        /// </summary>
        private const int DATA_VERSION = 3;

        /// <summary>
        /// Bucket width in nucleotides. TileLength must be a multiple of it so each tile owns whole
        /// buckets, here 64000 / 100 = 640.
        /// </summary>
        private const int MIDDLE_SCALE_RECOMMENDED = 100;

        public int DataScaleFactor { get; private set; }

        /// <summary>
        /// Tiles with no low-resolution rectangle on either strand count as loaded from
        /// construction, so this turns true once every remaining tile has received detail.
        /// </summary>
        public bool IsDataCompletelyLoaded { get { return (loadedTilesCount == tilesCount); } }

        /// <summary>
        /// Indexed by tile number. After either constructor no entry is null, because tiles without
        /// input get a placeholder rectangle whose value is -1.
        /// </summary>
        IQuantRectangle[] lowResPositiveQuantRectanglesList;
        IQuantRectangle[] lowResNegativeQuantRectanglesList;

        /// <summary>
        /// Ceiling of MaxNucCoords / TileLength. For example, 130000 nucleotides gives 2 whole
        /// tiles plus a remainder of 2000, so 3 tiles.
        /// </summary>
        int tilesCount;

        public int MaxNucCoords { get; private set; }

        public int TileLength { get; private set; }

        /// <summary>
        /// Each rectangle is placed in the tile holding its StartNuc, so a later rectangle in the
        /// same tile replaces an earlier one, and tiles outside the array are skipped. The bounds
        /// use absolute values, so negative-strand values still yield the nonnegative range the
        /// storage constructor requires.
        /// </summary>
        private void ApplyLowResQuantRectangles(IEnumerable<IQuantRectangle> lowResQuantRectangles, IQuantRectangle[] destination)
        {
            foreach (var item in lowResQuantRectangles)
            {
                var tileNumber = item.StartNuc / TileLength;
                if (tileNumber < 0 || tileNumber >= tilesCount) continue;
                destination[tileNumber] = item;

                maxQuantValue = Math.Max(maxQuantValue, Math.Abs(item.Value));
                minQuantValue = Math.Min(minQuantValue, Math.Abs(item.Value));
            }
        }

        /// <summary>
        /// Incremented by the constructor and AddBedGraphTileData, and recounted from scratch by
        /// CollectIsTileLoaded.
        /// </summary>
        int loadedTilesCount = 0;
        QuantTileScalerStorage scalerStorage;

        /// <summary>
        /// One flag per tile. A true flag means queries read bucket detail for that tile instead of
        /// its low-resolution rectangle.
        /// </summary>
        bool[] isTileLoaded;

        /// <summary>
        /// Largest absolute value among the accepted low-resolution rectangles, or the value read
        /// from a header. Together with minQuantValue it fixes the storage type and scale
        /// coefficients.
        /// </summary>
        double maxQuantValue;

        double minQuantValue;

        public bool IsChanged { get { return scalerStorage.IsChanged; } private set { scalerStorage.IsChanged = value; } }

        /// <summary>
        /// Makes concurrent AddBedGraphTileData and SetBinaryData calls apply one at a time.
        /// </summary>
        private object lockObject = new object();

        /// <summary>
        /// Sizes the tiles to cover the larger of mapLength and the last rectangle end, records the
        /// low-resolution rectangles per tile, and creates empty bucket storage sized for all
        /// tiles.
        /// </summary>
        public QuantTileScaler(int mapLength, IEnumerable<IQuantRectangle> lowResPositiveQuantRectangles, IEnumerable<IQuantRectangle> lowResNegativeQuantRectangles)
        {
            DataScaleFactor = MIDDLE_SCALE_RECOMMENDED;

            TileLength = 64000;

            // With the fixed values 64000 and 100 these checks pass. They guard the rule that a
            // tile is positive and spans a whole number of buckets, since (64000 / 100) * 100
            // equals 64000.
            if (TileLength <= 0) throw new ArgumentException("\"tileLength\" must be greater than or equal to zero");
            if (DataScaleFactor <= 0) throw new ArgumentException("\"middleScaleFactor\" must be greater than or equal to zero");
            if (TileLength > (TileLength / DataScaleFactor) * DataScaleFactor) throw new ArgumentException("\"tileLength\" must be divided by \"middleScaleFactor\"");

            // Only the last rectangle's EndNuc is consulted, so each sequence is expected in
            // ascending coordinate order.
            if (lowResPositiveQuantRectangles.Any())
            {
                var lastRect = lowResPositiveQuantRectangles.Last();
                MaxNucCoords = Math.Max(lastRect.EndNuc, MaxNucCoords);
            }
            if (lowResNegativeQuantRectangles.Any())
            {
                var lastRect = lowResNegativeQuantRectangles.Last();
                MaxNucCoords = Math.Max(lastRect.EndNuc, MaxNucCoords);
            }

            // The map length acts as a floor, so tiles exist past the last rectangle up to the end
            // of the map.
            if (MaxNucCoords < mapLength)
            {
                MaxNucCoords = mapLength;
            }

            tilesCount = MaxNucCoords / TileLength;
            if (MaxNucCoords % TileLength > 0) tilesCount++;

            lowResPositiveQuantRectanglesList = new IQuantRectangle[tilesCount];
            lowResNegativeQuantRectanglesList = new IQuantRectangle[tilesCount];

            // Starting from the extreme bounds lets the first accepted rectangle set both the
            // minimum and the maximum.
            if (lowResPositiveQuantRectangles.Any() || lowResNegativeQuantRectangles.Any())
            {
                maxQuantValue = double.MinValue; minQuantValue = double.MaxValue;
                ApplyLowResQuantRectangles(lowResPositiveQuantRectangles.ToList(), lowResPositiveQuantRectanglesList);
                ApplyLowResQuantRectangles(lowResNegativeQuantRectangles.ToList(), lowResNegativeQuantRectanglesList);
            }
            else
            {
                // With no rectangles at all, the storage gets the range 0 to 0.
                maxQuantValue = 0; minQuantValue = 0;
            }

            isTileLoaded = new bool[tilesCount];
            loadedTilesCount = 0;

            // A tile with no low-resolution rectangle on either strand has nothing to refine, so
            // it is marked loaded at once. Its buckets keep their initial empty state.
            for (var i = 0; i < tilesCount; i++)
            {
                if (lowResPositiveQuantRectanglesList[i] == null && lowResNegativeQuantRectanglesList[i] == null)
                {
                    isTileLoaded[i] = true;
                    loadedTilesCount++;
                }
                // The placeholder value -1 is skipped by GetScaledQuants, which requires a value
                // of at least 0, and is clamped to 0 by GetScaledValues.
                if (lowResPositiveQuantRectanglesList[i] == null)
                {
                    var left = i * TileLength;
                    lowResPositiveQuantRectanglesList[i] = new BedRectangle(left, left + TileLength - 1, -1);
                }
                if (lowResNegativeQuantRectanglesList[i] == null)
                {
                    var left = i * TileLength;
                    lowResNegativeQuantRectanglesList[i] = new BedRectangle(left, left + TileLength - 1, -1);
                }
            }

            // One bucket per 100 nucleotides of all tiles plus one spare. For 3 tiles that is
            // 192000 / 100 + 1 = 1921 buckets.
            scalerStorage = new QuantTileScalerStorage(minQuantValue, maxQuantValue, (tilesCount * TileLength) / DataScaleFactor + 1);
        }

        /// <summary>
        /// Restores a scaler from GetBinaryData output. Each tile's low-resolution values are
        /// rebuilt from its own buckets, so unloaded tiles still report a per-tile maximum.
        /// </summary>
        public QuantTileScaler(byte[] binaryData)
        {
            DataScaleFactor = MIDDLE_SCALE_RECOMMENDED;
            TileLength = 64000;

            var header = new MiddleDataHeader(DATA_VERSION);
            using (var ms = new MemoryStream(binaryData))
            {
                if (!header.Read(ms))
                    throw new Exception("QuantTileScaler:binary data is corrupted.");

                // The scale factor must match too, because bucket indexes in the stored arrays are
                // meaningful only at 100 nucleotides per bucket.
                if (header.DataVersion == DATA_VERSION)
                {
                    // ok!
                    if (header.ScaleFactor != DataScaleFactor) throw new Exception("QuantTileScaler:binary data is not valid.");
                }
                else throw new Exception("QuantTileScaler:binary data is not valid.");

                MaxNucCoords = header.MaxNucCoords;
                minQuantValue = header.MinValue;
                maxQuantValue = header.MaxValue;

                // The storage type is recomputed from the saved min and max instead of being taken
                // from StorageType. The same min and max select the same type the writer used, so
                // the array layout read back matches.
                scalerStorage = new QuantTileScalerStorage(minQuantValue,
                    maxQuantValue, header.MiddleLength);
                if (!scalerStorage.Read(ms))
                    throw new Exception("QuantTileScaler:binary data is not valid.");

                tilesCount = MaxNucCoords / TileLength;
                if (MaxNucCoords % TileLength > 0) tilesCount++;

                lowResPositiveQuantRectanglesList = new IQuantRectangle[tilesCount];
                lowResNegativeQuantRectanglesList = new IQuantRectangle[tilesCount];

                isTileLoaded = new bool[tilesCount];

                for (var i = 0; i < tilesCount; i++)
                {
                    var tileLeft = i * TileLength;

                    // Clamping to the last bucket keeps the final tile within the stored array.
                    // For tile 2, this covers buckets 1280 to 1919.
                    var firstTileDataIndex = Math.Max(0, tileLeft / DataScaleFactor);
                    var lastTileDataIndex = Math.Min(scalerStorage.Count - 1,
                        (tileLeft + TileLength - 1) / DataScaleFactor);

                    // For short and float storage, empty buckets read as 0. A tile stored in those
                    // types therefore gets a low-resolution value of at least 0 and is reported by
                    // GetScaledQuants.
                    var lowResPos = -1d;
                    var lowResNeg = -1d;

                    for (var j = firstTileDataIndex; j <= lastTileDataIndex; j++)
                    {
                        lowResPos = Math.Max(lowResPos, scalerStorage.GetData(j, true));
                        lowResNeg = Math.Max(lowResNeg, scalerStorage.GetData(j, false));
                    }

                    lowResPositiveQuantRectanglesList[i] =
                        new BedRectangle(tileLeft, tileLeft + TileLength - 1, lowResPos);
                    lowResNegativeQuantRectanglesList[i] =
                        new BedRectangle(tileLeft, tileLeft + TileLength - 1, lowResNeg);
                }

                // A tile is marked loaded only if some bucket holds a value above 0. All-empty
                // tiles stay unloaded and are served by the rectangles rebuilt above.
                CollectIsTileLoaded();
                // The storage constructor sets IsChanged to true, but freshly loaded data matches
                // what was saved.
                IsChanged = false;
            }
        }

        /// <summary>
        /// Rectangle coordinates are offsets from nucRangeStart, and the whole batch is credited to
        /// the tile containing nucRangeStart. The method returns false when that tile is out of
        /// range or already loaded, or when both lists are null. Otherwise it records the data and
        /// marks the tile loaded.
        /// </summary>
        public bool AddBedGraphTileData(int nucRangeStart
            , IEnumerable<IQuantRectangle> posQuantRectanles, IEnumerable<IQuantRectangle> negQuantRectanles)
        {
            var tileNumber = nucRangeStart / TileLength;
            if (tileNumber < 0 || tileNumber >= tilesCount) return false;

            // The first check avoids taking the lock for tiles already done. The repeat under the
            // lock stops two callers from applying the same tile and counting it twice.
            if (isTileLoaded[tileNumber]) return false;

            if (posQuantRectanles == null && negQuantRectanles == null) return false;

            lock (lockObject)
            {
                if (isTileLoaded[tileNumber]) return false;

                AddValuesToData(nucRangeStart
                    , posQuantRectanles, true);
                AddValuesToData(nucRangeStart
                    , negQuantRectanles, false);

                isTileLoaded[tileNumber] = true;

                loadedTilesCount++;

                IsChanged = true;
            }

            return true;
        }

        /// <summary>
        /// Converts each rectangle to absolute coordinates and raises every bucket it touches to at
        /// least its value. For example, nucStart 64000 with StartNuc 150 and EndNuc 420 covers
        /// buckets 641 through 644. NaN values are skipped, and bucket indexes are clamped to the
        /// storage bounds.
        /// </summary>
        void AddValuesToData(int nucStart, IEnumerable<IQuantRectangle> dataHiRes, bool isPositive)
        {
            if (dataHiRes == null) return;
            foreach (var item in dataHiRes)
            {
                if (double.IsNaN(item.Value)) continue;

                var starti = Math.Max(0, (nucStart + item.StartNuc) / DataScaleFactor);
                var endi = Math.Min(scalerStorage.Count - 1, (nucStart + item.EndNuc) / DataScaleFactor);

                for (var i = starti; i <= endi; i++)
                {
                    scalerStorage.SetDataIfGreate(i, isPositive, item.Value);
                }
            }
        }

        /// <summary>
        /// For the two end tiles, a loaded tile contributes only the buckets inside the range.
        /// Interior tiles, and any unloaded end tile, contribute their per-tile low-resolution
        /// maxima on both strands. For example, the range 1000 to 130500 with tiles 0 and 2 loaded
        /// reads buckets 10 to 639 and 1280 to 1305, plus tile 1's rectangles. The result is never
        /// below 0.
        /// </summary>
        public double GetMaxValue(Interval nucRange)
        {
            var tileNumberLeft = Math.Max(0, nucRange.Left / TileLength);
            var tileNumberRight = Math.Min(tilesCount - 1, nucRange.Right / TileLength);

            // A range lying wholly outside the tiles returns 0.
            if (tileNumberLeft > tilesCount - 1 || tileNumberRight < 0) return 0;

            var value = 0d;

            if (isTileLoaded[tileNumberLeft])
            {
                var firstCoord = Math.Max(0, nucRange.Left / DataScaleFactor);
                var lastCoord = Math.Min(scalerStorage.Count - 1,
                    Math.Min((tileNumberLeft + 1) * TileLength - 1, nucRange.Right) / DataScaleFactor);

                for (var ii = firstCoord; ii <= lastCoord; ii++)
                {
                    value = Math.Max(value, scalerStorage.GetData(ii, true));
                    value = Math.Max(value, scalerStorage.GetData(ii, false));
                }
                // Moves the left bound past the tile just read, so the low-resolution loop below
                // does not count it again.
                tileNumberLeft++;
            }

            // Requiring tileNumberRight >= tileNumberLeft skips this block when the range sat in a
            // single loaded tile that the left block already consumed.
            if (tileNumberRight >= tileNumberLeft && isTileLoaded[tileNumberRight])
            {
                var firstCoord = tileNumberRight * TileLength / DataScaleFactor;
                var lastCoord = Math.Min(scalerStorage.Count - 1,
                    (nucRange.Right) / DataScaleFactor);

                for (var ii = firstCoord; ii <= lastCoord; ii++)
                {
                    value = Math.Max(value, scalerStorage.GetData(ii, true));
                    value = Math.Max(value, scalerStorage.GetData(ii, false));
                }
                tileNumberRight--;
            }

            for (var i = tileNumberLeft; i <= tileNumberRight; i++)
            {
                if (value < lowResPositiveQuantRectanglesList[i].Value)
                {
                    value = lowResPositiveQuantRectanglesList[i].Value;
                }
                if (value < lowResNegativeQuantRectanglesList[i].Value)
                {
                    value = lowResNegativeQuantRectanglesList[i].Value;
                }
            }

            return value;
        }

        /// <summary>
        /// Negative and out-of-range coordinates report false rather than throwing.
        /// </summary>
        public bool IsTileMiddleDataLoaded(int nucCoord)
        {
            var tileNumber = nucCoord / TileLength;

            if (tileNumber < 0) return false;
            if (tileNumber >= tilesCount) return false;

            return isTileLoaded[tileNumber];
        }

        /// <summary>
        /// Splits the range at tile boundaries, clipping each piece to the range. For example,
        /// 60000 to 70000 yields 60000 to 63999 and 64000 to 70000, each sorted by that tile's
        /// loaded flag. Tiles beyond the scaler are left out.
        /// </summary>
        public void DivideIntervalToLoadedAndNotLoaded(Interval nucRange
            , out IList<Interval> loaded, out IList<Interval> notLoaded)
        {
            var tileNumberLeft = Math.Max(0, nucRange.Left / TileLength);
            var tileNumberRight = Math.Min(tilesCount - 1, nucRange.Right / TileLength);

            loaded = new List<Interval>();
            notLoaded = new List<Interval>();

            if (tileNumberLeft > tilesCount - 1 || tileNumberRight < 0) return;

            for (var i = tileNumberLeft; i <= tileNumberRight; i++)
            {
                var start = Math.Max(i * TileLength, nucRange.Left);
                var end = Math.Min(i * TileLength + TileLength - 1, nucRange.Right);

                var interval = new Interval(start, end);

                if (isTileLoaded[i])
                {
                    loaded.Add(interval);
                }
                else
                {
                    notLoaded.Add(interval);
                }
            }
        }

        /// <summary>
        /// Yields whole, tile-aligned intervals covering the range, not clipped to the range or to
        /// the tile count. For example, 70000 to 130000 gives 64000 to 127999 and 128000 to 191999.
        /// </summary>
        public IEnumerable<Interval> GetTilesRanges(Interval nucRange)
        {
            var start = (nucRange.Left / TileLength) * TileLength;
            while (start <= nucRange.Right)
            {
                yield return new Interval(start, start + TileLength - 1);
                start += TileLength;
            }
        }

        #region // saving compressed middle data

        /// <summary>
        /// The layout is the header followed by the positive and then the negative bucket arrays.
        /// The byte[] constructor and SetBinaryData read back in that order. IsChanged is cleared
        /// as part of producing the snapshot.
        /// </summary>
        public byte[] GetBinaryData()
        {
            var header = new MiddleDataHeader(DATA_VERSION);
            header.StorageType = (byte)scalerStorage.Type;
            header.ScaleFactor = DataScaleFactor;
            header.MaxNucCoords = MaxNucCoords;
            header.MaxValue = maxQuantValue;
            header.MinValue = minQuantValue;
            header.MiddleLength = scalerStorage.Count;

            IsChanged = false;

            using (var ms = new MemoryStream())
            {

                header.Write(ms);

                scalerStorage.Write(ms);

                ms.Flush();

                return ms.ToArray();
            }
        }

        /// <summary>
        /// Replaces the bucket contents only when the header matches this scaler's version, storage
        /// type, scale factor and bucket count. Any mismatch, bad marker, short array or exception
        /// leaves the method silently.
        /// </summary>
        public void SetBinaryData(byte[] binaryData)
        {
            var header = new MiddleDataHeader(DATA_VERSION);

            using (var ms = new MemoryStream(binaryData))
            {
                if (!header.Read(ms))
                    return;

                if (header.DataVersion != DATA_VERSION ||
                    header.StorageType != (byte)scalerStorage.Type ||
                    header.ScaleFactor != DataScaleFactor ||
                    header.MiddleLength != scalerStorage.Count)
                    return;

                try
                {
                    lock (lockObject)
                    {
                        if (!scalerStorage.Read(ms)) return;
                        // CollectIsTileLoaded skips tiles already flagged, so loading bytes can
                        // add loaded tiles but never unmark one.
                        CollectIsTileLoaded();
                        IsChanged = false;
                    }
                }
                catch
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Tile i uses buckets i * 640 through i * 640 + 639.
        /// </summary>
        private void CollectIsTileLoaded()
        {
            // This is the number of buckets per tile (640), not the bucket width. The starti and
            // endi window slides by this amount per tile.
            int scaleFactor = TileLength / DataScaleFactor;

            var starti = 0; var endi = scaleFactor - 1;

            loadedTilesCount = 0;

            for (var i = 0; i < tilesCount; i++)
            {
                if (!isTileLoaded[i])
                {
                    for (var j = starti; j <= endi; j++)
                    {
                        // The test is above 0 because empty buckets read as 0 in short and float
                        // storage and as -1 in double storage.
                        if (scalerStorage.GetData(j, true) > 0
                            || scalerStorage.GetData(j, false) > 0)
                        {
                            isTileLoaded[i] = true;
                            break;
                        }
                    }
                }

                if (isTileLoaded[i]) loadedTilesCount++;

                starti += scaleFactor;
                endi += scaleFactor;
            }
        }

        #endregion

        /// <summary>
        /// Yields rectangles whose coordinates are offsets from the clipped range start, so callers
        /// place them relative to that start. Loaded tiles give one rectangle per step, holding the
        /// largest bucket in that step. Unloaded tiles give one rectangle for the part of the tile
        /// in range, holding its low-resolution value.
        /// </summary>
        public IEnumerable<IQuantRectangle> GetScaledQuants(Interval nucRange, int maxQuantsInRange
            , bool isPositive)
        {
            var start = Math.Max(0, nucRange.Left);
            var end = Math.Min(MaxNucCoords - 1, nucRange.Right);
            if (start > end) yield break;

            if (start > MaxNucCoords || end < 0) yield break;

            if (maxQuantsInRange <= 0) yield break;

            // The step is a whole number of buckets and at least one bucket. For example, 1000000
            // nucleotides with at most 1000 quants gives 1000000 / 1000 / 100 = 10 buckets, or
            // 1000 nucleotides.
            int scaledQuantStep = Math.Max(1, (end - start + 1) / maxQuantsInRange / DataScaleFactor) * DataScaleFactor;

            // Aligning to a multiple of the step keeps quant boundaries fixed across calls whose
            // start differs slightly.
            var curPos = (start / scaledQuantStep) * scaledQuantStep;

            while (curPos <= end)
            {
                var tileNumber = curPos / TileLength;

                if (isTileLoaded[tileNumber])
                {
                    int index1 = curPos / DataScaleFactor;
                    // This is the last bucket before the step ends or the range ends. For example,
                    // curPos 0 with step 1000 covers buckets 0 to 9.
                    int index2 = Math.Min(curPos + scaledQuantStep, end) / DataScaleFactor - 1;

                    // When the step would end before its first bucket finishes, as near the range
                    // end, only that one bucket is read, and the walk moves to the next bucket
                    // boundary.
                    if (index1 > index2)
                    {
                        index2 = index1;
                        curPos = (index2 + 1) * DataScaleFactor;
                    }
                    else
                    {
                        curPos += scaledQuantStep;
                    }

                    double quantValue = -1;

                    if (index1 < index2)
                    {
                        for (int i = index1; i <= index2; i++)
                            quantValue = Math.Max(quantValue, scalerStorage.GetData(i, isPositive));
                    }
                    else
                        quantValue = scalerStorage.GetData(index1, isPositive);

                    // Empty buckets read as 0 in short and float storage, so only double storage
                    // drops them here, as -1.
                    if (quantValue >= 0)
                    {
                        var quant = new BedRectangleInt()
                        {
                            StartNuc = Math.Max(index1 * DataScaleFactor - start, 0),
                            EndNuc = Math.Min((index2 + 1) * DataScaleFactor - 1 - start, end - start),
                            Value = quantValue
                        };

                        yield return quant;
                    }
                }
                else
                {
                    // This is the last nucleotide of the tile holding curPos, clipped to the
                    // range. The walk then resumes at the next tile start, or stops at the range
                    // end.
                    var endTile = ((curPos + TileLength) / TileLength) * TileLength - 1;
                    endTile = Math.Min(endTile, end);

                    if (endTile >= start)
                    {
                        double value = isPositive ? lowResPositiveQuantRectanglesList[tileNumber].Value :
                            lowResNegativeQuantRectanglesList[tileNumber].Value;

                        if (value >= 0)
                        {
                            var quant = new BedRectangleInt()
                            {
                                StartNuc = Math.Max(curPos - start, 0),
                                EndNuc = Math.Min(endTile - start, end - start),
                                Value = value
                            };

                            yield return quant;
                        }
                    }

                    curPos = endTile + 1;
                }
            }
        }

        /// <summary>
        /// Fills a fixed number of slots, each holding the largest value over step nucleotides on
        /// one strand. Loaded tiles contribute bucket detail, and unloaded tiles contribute their
        /// low-resolution value. Negative results become 0, and any slot the walk does not reach
        /// stays 0.
        /// </summary>
        public double[] GetScaledValues(Interval nucRange, int valuesCountInRange, bool isPositive)
        {
            if (valuesCountInRange <= 0) return new double[] { };
            var result = new double[valuesCountInRange];
            var start = Math.Max(0, nucRange.Left);
            var end = Math.Min(MaxNucCoords, nucRange.Right);

            if (start > end) return result;

            if (start > MaxNucCoords || end < 0) return result;

            // For example, a range 128000 long read into 640 slots gives a step of 200 nucleotides
            // per slot.
            int step = Math.Max(1, nucRange.Length / valuesCountInRange);

            var resIndex = (start - nucRange.Start) / step;

            for (var i = start; i < end && resIndex < result.Length; i += step)
            {
                var curPos1 = i;
                var curPos2 = i + step - 1;

                var tileNumberL = curPos1 / TileLength;
                // Capping the right tile keeps a step that runs past the last tile from indexing
                // outside the tile arrays.
                var tileNumberR = Math.Min(curPos2 / TileLength, tilesCount - 1);

                double value = 0;
                for (var tileNumber = tileNumberL; tileNumber <= tileNumberR; tileNumber++)
                {
                    if (isTileLoaded[tileNumber])
                    {
                        // These are the bucket indexes of the overlap between the step and this
                        // tile, so a step crossing a tile boundary reads each side from its own
                        // tile's source.
                        int index1 = Math.Max(tileNumber * TileLength, curPos1) / DataScaleFactor;
                        int index2 = Math.Min(tileNumber * TileLength + TileLength - 1, curPos2) / DataScaleFactor;

                        for (int j = index1; j <= index2; j++)
                        {
                            value = Math.Max(value, scalerStorage.GetData(j, isPositive));
                        }
                    }
                    else
                    {
                        // For an unloaded tile, the low-res value is maxed with whatever was
                        // collected so far.
                        value = Math.Max(value, isPositive ? lowResPositiveQuantRectanglesList[tileNumber].Value
                            : lowResNegativeQuantRectanglesList[tileNumber].Value);
                    }
                }

                if (value < 0) value = 0;

                result[resIndex] = value;

                resIndex++;
            }

            return result;
        }
        /// <summary>
        /// There are no resources to release, so Dispose does nothing.
        /// </summary>
        public void Dispose()
        {

        }
    }

    /// <summary>
    /// Holds one array per strand in a single element type. Short and float arrays store value /
    /// coefficient, and GetData multiplies back, so values are quantized. Double arrays store raw
    /// values. SetData and GetData fall back to empty behaviour for indexes outside Count.
    /// </summary>
    class QuantTileScalerStorage
    {
        public QuantTileScalerStorageType Type { get; private set; }

        public int Count { get; private set; }

        public bool IsChanged { get; set; }

        double minValue;

        double maxValue;

        short[] shortDataNegative;
        short[] shortDataPositive;

        float[] floatDataNegative;
        float[] floatDataPositive;

        double[] doubleDataNegative;
        double[] doubleDataPositive;

        /// <summary>
        /// A value equal to maxValue maps to 32767, the top of the short range. floatCoef does the
        /// same for the float range.
        /// </summary>
        double shortCoef;
        double floatCoef;

        /// <summary>
        /// The element type comes from how many decades separate the max and the min, each floored
        /// at 1. For example, min 2 and max 50000 give 4 - 0 = 4 decades, so float. Min 1 and max
        /// 5000 give 3, so short. More than 50 decades gives double. A negative or inverted range
        /// throws.
        /// </summary>
        public QuantTileScalerStorage(double minValue, double maxValue, int count)
        {
            if (minValue < 0 || maxValue < 0 || maxValue < minValue) throw new ArgumentException("\"minValue\" and \"maxValue\" must be greater than or equal to zero");
            this.Count = count;
            this.maxValue = maxValue;
            this.minValue = minValue;
            shortCoef = (double)maxValue / (short.MaxValue);
            floatCoef = (double)maxValue / (float.MaxValue);

            var orders = Math.Floor(Math.Log10(Math.Max(1, maxValue)))
                - Math.Floor(Math.Log10(Math.Max(1, minValue)));

            Type = QuantTileScalerStorageType.USE_SHORT;
            if (orders >= 4)
            {
                Type = QuantTileScalerStorageType.USE_FLOAT;
                if (orders > 50)
                    Type = QuantTileScalerStorageType.USE_DOUBLE;
            }

            switch (Type)
            {
                case QuantTileScalerStorageType.USE_SHORT:
                    shortDataPositive = new short[count];
                    shortDataNegative = new short[count];
                    for (var i = 0; i < count; i++)
                    {
                        // -1 marks an empty bucket. GetData reads any stored value of 1 or less as
                        // 0 for short and float.
                        shortDataPositive[i] = shortDataNegative[i] = -1;
                    }
                    break;
                case QuantTileScalerStorageType.USE_FLOAT:
                    floatDataPositive = new float[count];
                    floatDataNegative = new float[count];
                    for (var i = 0; i < count; i++)
                    {
                        floatDataPositive[i] = floatDataNegative[i] = -1;
                    }
                    break;
                case QuantTileScalerStorageType.USE_DOUBLE:
                    doubleDataPositive = new double[count];
                    doubleDataNegative = new double[count];
                    for (var i = 0; i < count; i++)
                    {
                        doubleDataPositive[i] = doubleDataNegative[i] = -1;
                    }
                    break;
            }

            IsChanged = true;
        }

        public void SetData(int index, bool isPositive, double value)
        {
            if (index < 0 || index >= Count) return;

            IsChanged = true;

            switch (Type)
            {
                case QuantTileScalerStorageType.USE_SHORT:
                    {
                        // The scaled value is floored at 1. For example, with maxValue 32767 the
                        // coefficient is 1, so 1000 stores as 1000, while 0.5 stores as 1 and
                        // later reads back as 0.
                        var v0 = (short)(Math.Max(value / shortCoef, 1));
                        if (isPositive)
                        {
                            shortDataPositive[index] = v0;
                        }
                        else
                        {
                            shortDataNegative[index] = v0;
                        }
                    }
                    break;
                case QuantTileScalerStorageType.USE_FLOAT:
                    {
                        var v0 = (float)(Math.Max(value / floatCoef, 1));
                        if (isPositive)
                        {
                            floatDataPositive[index] = v0;
                        }
                        else
                        {
                            floatDataNegative[index] = v0;
                        }
                    }
                    break;
                case QuantTileScalerStorageType.USE_DOUBLE:
                    {
                        var v0 = value;
                        if (isPositive)
                        {
                            doubleDataPositive[index] = v0;
                        }
                        else
                        {
                            doubleDataNegative[index] = v0;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Out-of-range indexes return -1. Short and float stored values of 1 or less return 0, and
        /// double values are returned unchanged, including the -1 empty mark.
        /// </summary>
        public double GetData(int index, bool isPositive)
        {
            if (index < 0 || index >= Count) return -1;

            switch (Type)
            {
                case QuantTileScalerStorageType.USE_SHORT:
                    {
                        var v0 = isPositive ? shortDataPositive[index] : shortDataNegative[index];
                        if (v0 <= 1) return 0;
                        return (double)(shortCoef * v0);
                    }
                case QuantTileScalerStorageType.USE_FLOAT:
                    {
                        float v0 = isPositive ? floatDataPositive[index] : floatDataNegative[index];
                        if (v0 <= 1) return 0;
                        return (double)(floatCoef * v0);
                    }
                default:
                    {
                        double v0 = isPositive ? doubleDataPositive[index] : doubleDataNegative[index];
                        return v0;
                    }
            }
        }

        /// <summary>
        /// Compares against the decoded value, so a bucket keeps the maximum written to it within
        /// the precision of the storage type.
        /// </summary>
        public void SetDataIfGreate(int index, bool isPositive, double value)
        {
            if (index < 0 || index >= Count) return;

            if (GetData(index, isPositive) < value)
            {
                SetData(index, isPositive, value);
            }
        }

        /// <summary>
        /// Writes the positive array then the negative array, each as its own compressed block.
        /// Read expects the blocks in that order.
        /// </summary>
        public void Write(Stream outStream)
        {
            switch (this.Type)
            {
                case QuantTileScalerStorageType.USE_SHORT:
                    {
                        var slw = new ListCompressorWriter<short>();
                        slw.UniqueFormatData = false;
                        foreach (var item in shortDataPositive)
                        {
                            slw.Add(item);
                        }
                        slw.SaveBinaryData(outStream);

                        slw = new ListCompressorWriter<short>();
                        slw.UniqueFormatData = false;
                        foreach (var item in shortDataNegative)
                        {
                            slw.Add(item);
                        }
                        slw.SaveBinaryData(outStream);
                    }
                    break;
                case QuantTileScalerStorageType.USE_FLOAT:
                    {
                        var slw = new ListCompressorWriter<float>();
                        foreach (var item in floatDataPositive)
                        {
                            slw.Add(item);
                        }
                        slw.SaveBinaryData(outStream);

                        slw = new ListCompressorWriter<float>();
                        foreach (var item in floatDataNegative)
                        {
                            slw.Add(item);
                        }
                        slw.SaveBinaryData(outStream);
                    }
                    break;
                default:
                    {
                        var slw = new ListCompressorWriter<double>();
                        foreach (var item in doubleDataPositive)
                        {
                            slw.Add(item);
                        }
                        slw.SaveBinaryData(outStream);

                        slw = new ListCompressorWriter<double>();
                        foreach (var item in doubleDataNegative)
                        {
                            slw.Add(item);
                        }
                        slw.SaveBinaryData(outStream);
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns false without touching the arrays when either block's length differs from Count.
        /// Otherwise it overwrites both arrays in place. Type is not read from the stream, so the
        /// caller must construct the storage with the type the writer used.
        /// </summary>
        public bool Read(Stream inStream)
        {
            switch (this.Type)
            {
                case QuantTileScalerStorageType.USE_SHORT:
                    {
                        var drPositive = new ListCompressorReader<short>(inStream);
                        var drNegative = new ListCompressorReader<short>(inStream);
                        if (drPositive.Count != Count || drNegative.Count != Count) return false;
                        for (var i = 0; i < Count; i++)
                        {
                            shortDataPositive[i] = drPositive.GetValue(i);
                        }
                        for (var i = 0; i < Count; i++)
                        {
                            shortDataNegative[i] = drNegative.GetValue(i);
                        }
                    }
                    break;
                case QuantTileScalerStorageType.USE_FLOAT:
                    {
                        var drPositive = new ListCompressorReader<float>(inStream);
                        var drNegative = new ListCompressorReader<float>(inStream);
                        if (drPositive.Count != Count || drNegative.Count != Count) return false;
                        for (var i = 0; i < Count; i++)
                        {
                            floatDataPositive[i] = drPositive.GetValue(i);
                        }
                        for (var i = 0; i < Count; i++)
                        {
                            floatDataNegative[i] = drNegative.GetValue(i);
                        }
                    }
                    break;
                default:
                    {
                        var drPositive = new ListCompressorReader<double>(inStream);
                        var drNegative = new ListCompressorReader<double>(inStream);
                        if (drPositive.Count != Count || drNegative.Count != Count) return false;
                        for (var i = 0; i < Count; i++)
                        {
                            doubleDataPositive[i] = drPositive.GetValue(i);
                        }
                        for (var i = 0; i < Count; i++)
                        {
                            doubleDataNegative[i] = drNegative.GetValue(i);
                        }
                    }
                    break;
            }

            return true;
        }
    }

    /// <summary>
    /// A fixed 50-byte header: 4 + 4 + 4 + 1 + 1 + 4 + 8 + 8 + 4 + 4 + 4 + 4. Write and Read must
    /// keep the same field order.
    /// </summary>
    class MiddleDataHeader
    {
        /// <summary>
        /// Read rejects a stream unless its first four bytes equal this marker.
        /// </summary>
        readonly uint HEADER = BitConverter.ToUInt32(new byte[] { (byte)'M', (byte)'i', (byte)'d', (byte)'0' }, 0);

        public int DataVersion { get; private set; }

        public byte StorageType { get; set; }

        public int ScaleFactor { get; set; }

        public int MaxNucCoords { get; set; }

        public double MinValue { get; set; }

        public double MaxValue { get; set; }

        public int MiddleLength { get; set; }

        /// <summary>
        /// The default version is used only when measuring Size.
        /// </summary>
        public MiddleDataHeader(int dataVersion = 1)
        {
            DataVersion = dataVersion;
        }

        /// <summary>
        /// The writer leaves the stream open so storage arrays can follow the header. The return
        /// value is the number of bytes written.
        /// </summary>
        public int Write(Stream outStream)
        {
            long start = outStream.Position;
            using (BinaryWriter bw = new BinaryWriter(outStream, Encoding.ASCII, true))
            {
                Write(bw);
            }
            return (int)(outStream.Position - start);
        }

        public void Write(BinaryWriter bw)
        {
            //0..3 - HEADER
            //4..7 - Data version
            //8..11 - Max Nuc Coords
            //12 - Storage Type
            //13 - empty
            //14..17 - compress scale factor
            //18..25 - min value
            //26..33 - max value
            //34..37 - middle length (storage count)
            //38..41 - empty
            //42..45 - empty
            //46..49 - empty

            bw.Write(HEADER);
            bw.Write(DataVersion);
            bw.Write(MaxNucCoords);
            bw.Write(StorageType);
            bw.Write((byte)0);
            bw.Write(ScaleFactor);
            bw.Write(MinValue);
            bw.Write(MaxValue);
            bw.Write(MiddleLength);

            bw.Write((int)0);
            bw.Write((int)0);
            bw.Write((int)0);
        }

        /// <summary>
        /// Returns false only for a wrong marker. A stream too short for the remaining fields makes
        /// BinaryReader throw instead.
        /// </summary>
        public bool Read(Stream outStream)
        {
            using (BinaryReader br = new BinaryReader(outStream, Encoding.ASCII, true))
            {
                return Read(br);
            }
        }

        public bool Read(BinaryReader br)
        {
            if (br.ReadUInt32() != HEADER) return false;
            DataVersion = br.ReadInt32();
            MaxNucCoords = br.ReadInt32();
            StorageType = br.ReadByte();
            br.ReadByte();
            ScaleFactor = br.ReadInt32();
            MinValue = br.ReadDouble();
            MaxValue = br.ReadDouble();
            MiddleLength = br.ReadInt32();
            br.ReadInt32();
            br.ReadInt32();
            br.ReadInt32();

            return true;
        }


        /// <summary>
        /// Computed once, by writing a header into a scratch stream, and then reused.
        /// </summary>
        private static int _size = -1;

        public static int Size
        {
            get
            {
                if (_size < 0)
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        _size = new MiddleDataHeader().Write(ms);
                    }
                }

                return _size;
            }
        }
    }

    /// <summary>
    /// data structure from the TrackDaoCache
    /// </summary>
    public class QuantTileScalerData : IStreamSerializable, IHasCacheCategory
    {
        /// <summary>
        /// Holds the GetBinaryData output of a QuantTileScaler.
        /// </summary>
        public byte[] Data { get; set; }

        public bool IsDataCompletelyLoaded { get; set; }

        /// <summary>
        /// Empty for the parameterless constructor. The other constructor sets it to the type name
        /// followed by the track id.
        /// </summary>
        string _cacheCategory = "";
        public string CacheCategory { get { return _cacheCategory; } set { _cacheCategory = value; } }

        NumId trackId;

        public QuantTileScalerData()
        {
        }

        public QuantTileScalerData(NumId trackId, byte[] binaryData, bool isDataCompletelyLoaded)
        {
            this.trackId = trackId;

            _cacheCategory = GetType().Name + this.trackId.ToString();

            Data = binaryData;
            IsDataCompletelyLoaded = isDataCompletelyLoaded;
        }

        /// <summary>
        /// The first byte is the flag, and everything after it up to the end of the stream becomes
        /// Data, mirroring WriteBytes. This record must therefore be the last thing in its stream.
        /// An empty stream yields a false flag and empty Data.
        /// </summary>
        public void ReadBytes(Stream inputStream)
        {
            IsDataCompletelyLoaded = inputStream.ReadByte() == 1;
            
            var buffer = new byte[16384];

            using (var ms = new MemoryStream())
            {
                int read;
                while ((read = inputStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                Data = ms.ToArray();
            }
        }

        /// <summary>
        /// Writes one flag byte, 1 or 0, followed by the raw data bytes with no length prefix.
        /// </summary>
        public void WriteBytes(Stream outputStream)
        {
            outputStream.WriteByte(IsDataCompletelyLoaded ? (byte)1 : (byte)0);
            outputStream.Write(Data, 0, Data.Length);
        }
    }
}
