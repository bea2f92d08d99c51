using System;
using Qualara.DataStore;

namespace NorveRel.Storage
{
	/// <summary>
	/// How to store data
	/// </summary>
    public class StorageInfo : IEquatable<StorageInfo>, IItemKey
    {
		/// <summary>
		/// Gets or sets the type of the storage.
		/// </summary>
		/// <value>
		/// The type of the storage.
		/// </value>
        public StorageType StorageType { get; set; }

		/// <summary>
		/// Gets or sets the storage configuration.
		/// </summary>
		/// <value>
		/// The storage configuration.
		/// </value>
        public string StorageConfig { get; set; }

        /// <summary>
        /// Equality uses both the type and the config string, compared ordinally. This matches
        /// GetHashCode, so instances work as dictionary keys.
        /// </summary>
        public bool Equals(StorageInfo other)
        {
            return other != null
                && Equals(StorageType, other.StorageType)
                && Equals(StorageConfig, other.StorageConfig);
        }

        public override bool Equals(object obj)
        {
            var other = obj as StorageInfo;
            return other != null && Equals(other);
        }

        /// <summary>
        /// A null config hashes to 0. The multiplier 397 mixes the type hash into the config hash.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = StorageType.GetHashCode();
            hash = (hash*397) ^ (StorageConfig?.GetHashCode() ?? 0);
            return hash;
        }

        /// <summary>
        /// For example, Filesystem with config C:\data gives "storage:Filesystem@C:\data".
        /// </summary>
        public string ToKeyString()
        {
            return string.Format("storage:{0}@{1}", StorageType, StorageConfig);
        }

        public override string ToString()
        {
            return ToKeyString();
        }

        public StorageInfo()
        {
        }

        public StorageInfo(StorageType storageType, string storageConfig = null)
        {
            StorageType = storageType;
            StorageConfig = storageConfig;
        }
    }
}
