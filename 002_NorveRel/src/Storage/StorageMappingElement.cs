/*
 * One mapping rule as read from configuration; both attributes must be present.
 */
using System.Configuration;

namespace NorveRel.Storage
{
    public class StorageMappingElement : ConfigurationElement
    {
        /// <summary>
        /// Not a configuration attribute; only the collection sets it, from the child tag name.
        /// </summary>
        public StorageType SequenceType { get; set; }

        [ConfigurationProperty("StorageConfig", IsRequired=true)]
        public string StorageConfig
        {
            get { return (string)this["StorageConfig"]; }
            set { this["StorageConfig"] = value; }
        }

        [ConfigurationProperty("ReplaceWith", IsRequired=true)]
        public string ReplaceWith
        {
            get { return (string)this["ReplaceWith"]; }
            set { this["ReplaceWith"] = value; }
        }
    }
}
