/*
 * Cloneable object tied to a map set id that can compress and decompress itself.
 */
using System;
using Qualara.Db;

namespace NorveRel
{
    public interface IDiskCacheCompatible : ICloneable
    {
        NumId MapSetId { get; }

        void Compress();
        void Decompress();
    }
}
