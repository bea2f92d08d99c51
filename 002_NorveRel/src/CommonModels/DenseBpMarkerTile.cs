/*
 * Holds one tile of base-pair marker intervals in one of two forms: a live list or a byte block
 * made by MarkerCompressor, so only one form needs to stay in memory. Compress and Decompress each
 * skip work when the other form already exists and by default drop the form they read from. Clone
 * is a shallow copy, so the clone shares the same list or array as its source.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NorveRel.Marker;

namespace NorveRel.CommonModels
{
    public class DenseBpMarkerTile : ICloneable
    {
        public const int TILE_SIZE_NUCS = 1500000;

        public int StartPos { get; set; }
        public int EndPos { get; set; }
        public IList<LightMarkerIntervalModel> Markers { get; set; }
        public byte[] CompressedBlock { get; set; }

        public bool IsCompressed
        {
            // Calling Compress(false) keeps both forms, which leaves this false even though a
            // block exists.
            get { return CompressedBlock != null && Markers == null; }
        }


        public void Compress(bool discardRawData = true)
        {
            if (Markers == null)
            {
                return;
            }
            // A block built earlier is reused rather than rebuilt, so CompressedBlock must be
            // cleared before recompressing changed Markers.
            if (CompressedBlock == null)
            {
                using (var outputStream = new MemoryStream())
                {

                    MarkerCompressor.CompressBpMappings(outputStream,
                        new List<IBpMarkerIntervalModel>(Markers), MarkerCompressor.CompressionMethod.AUTO, false);
                    outputStream.Flush();
                    CompressedBlock = outputStream.ToArray();
                }
            }
            if (discardRawData)
            {
                Markers = null;
            }
        }

        public void Decompress(bool discardCompressedData = true)
        {
            if (CompressedBlock == null)
            {
                return;
            }
            // Markers that are already present are kept, and the block is not decoded over them.
            if (Markers == null)
            {
                using (var inputStream = new MemoryStream(CompressedBlock))
                {
                    var markerIntervals = MarkerCompressor.DecompressBpMappings(inputStream);
                    Markers = new List<LightMarkerIntervalModel>();
                    foreach (var interval in markerIntervals)
                    {
                        // `as` yields null for a decoded interval of another type, so such an
                        // entry becomes a null item rather than throwing.
                        Markers.Add(interval as LightMarkerIntervalModel);
                    }
                }
            }

            if (discardCompressedData)
            {
                // time to garbage-collect it
                CompressedBlock = null;
            }
        }

        public object Clone()
        {
            return MemberwiseClone();
        }

    }
}
