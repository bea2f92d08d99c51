/*
 * Immutable set of values: a genome DNA id and its length, a start and an end, plus an optional
 * storage type and storage config value that stay null unless given.
 */
using Qualara.Db;

namespace NorveRel.Export
{
    public struct LoadAnnotSequenceInfo
    {
        public readonly NumId GenomeDnaId;
        public readonly int GenomeDnaLength;
        public readonly int Start;
        public readonly int End;
        public readonly string StorageType;
        public readonly string StorageConfigValue;

        public LoadAnnotSequenceInfo(NumId genomeDnaId, int genomeDnaLength, int start, int end, string storageType = null, string storageConfigValue = null)
        {
            GenomeDnaId = genomeDnaId;
            GenomeDnaLength = genomeDnaLength;
            Start = start;
            End = end;
            StorageType = storageType;
            StorageConfigValue = storageConfigValue;
        }

    }
    
}
