/*
 * Describes a track's compressed data block, which is cloneable and size-aware. It compresses and
 * decompresses, validates its compressed header and reports its block type.
 */
using System;
using Qualara.Common;
using Qualara.Db;
using NorveRel.Marker;

namespace NorveRel.CompressedDataBlock {
    public interface ICompressedDataBlock : IEquatable<ICompressedDataBlock>, ISizeAware, ICloneable {
        NumId TrackId { get; set; }
        byte[] CompressedData { get; set; }

        void Compress();
        void Decompress();
        void ValidateCompressedHeader();

        CompressedDataBlockType GetBlockType();
    }
}
