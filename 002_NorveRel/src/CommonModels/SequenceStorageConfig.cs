/*
 * Describes one storage location for a sequence: id, type, configuration text and priority. Copy
 * returns a shallow memberwise copy.
 */
using Qualara.Db;
using NorveRel.Storage;

namespace NorveRel.CommonModels
{
    public class SequenceStorageConfig
    {
        public NumId StorageId { get; set; }
        public StorageType StorageType { get; set; }
        public string ConfigValue { get; set; }
        public int Priority { get; set; }

        public SequenceStorageConfig Copy()
        {
            return (SequenceStorageConfig)MemberwiseClone();
        }
    }
}
