/*
 * Configuration section whose default collection of rule elements converts into a StorageMapping.
 */
using System.Configuration;
using System.Linq;

namespace NorveRel.Storage
{
    public class StorageMappingSection : ConfigurationSection
    {
        public const string DefaultName = "StorageMapping";

        [ConfigurationProperty("", IsRequired = true, IsDefaultCollection = true)]
        public StorageMappingCollection Collection
        {
            get { return (StorageMappingCollection) this[""]; }
            set { this[""] = value; }
        }

        public static StorageMappingSection GetFrom(Configuration configuration, string sectionName = DefaultName)
        {
            // Null when the section is absent or has another type.
            return configuration.GetSection(sectionName) as StorageMappingSection;
        }

        public StorageMapping GetMapping()
        {
            // The copy keeps the configured order, and that order matters because
            // StorageMapping.Map uses the first matching rule.
            var listOfElements = new ConfigurationElement[Collection.Count];
            Collection.CopyTo(listOfElements, 0);
            return new StorageMapping(
                listOfElements.Cast<StorageMappingElement>()
                    .Select(e => new StorageMapping.Rule(e.SequenceType, e.StorageConfig, e.ReplaceWith)));
        }
    }
}
