/*
 * Holds the result of loading features for one line. The result is either a list of features or,
 * when CompressedBytes is set, compressed bytes, and it is tagged with a cache category.
 */
using System;
using System.Collections.Generic;
using Qualara.Cache.Object;
using Qualara.Db;

namespace NorveRel.MultiMap
{
    public class LoadLineFeaturesResult : ICloneable, IHasCacheCategory
    {
        public VarietyLineKey Line { get; set; }
        public IList<ILineFeature> Features { get; set; }

        /// <summary>
        /// Compressed.
        /// </summary>
        public byte[] CompressedBytes { get; set; }
        /// <summary>
        /// The clone is shallow, so the copy shares the same Features list and byte array with the
        /// original.
        /// </summary>
        public object Clone() { return MemberwiseClone(); }

        public bool IsCompressed { get { return CompressedBytes != null; } }

        public string CacheCategory { get; set; }
    }
}
