/*
 * Loads, stores and deletes sequence metadata by genome DNA id, and loads the storage
 * configuration for an optional storage id.
 */
using Qualara.Db;
using NorveRel.CommonModels;

namespace NorveRel.Sequence
{
    public interface ISequenceMetadataDao : IDao
    {
        SequenceMetadata LoadSequenceMetadata(NumId genomeDnaId);
        void StoreSequenceMetadata(SequenceMetadata metadata);
        bool DeleteSequenceMetadata(NumId genomeDnaId);
        SequenceStorageConfig LoadSequenceStorageConfig(NumId? storageId);
    }
}
