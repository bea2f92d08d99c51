using System.Collections.Generic;

using Qualara.Db;

using NorveRel.Common;

namespace NorveRel.Mappings
{
    public interface IMappingsWriterDao : IDao
    {
        /// <summary>
        /// Rebuilds the mapping index as a separate step from the inserts.
        /// </summary>
        void RebuildMappingIndex();

        /// <summary>
        /// Create a new MappingMethod record in the Methods lookup table or returns an
        /// existing one based on the parameters. Either case, the records Method string
        /// is returned at the end of this method.
        /// </summary>
        /// <param name="mappingMethod"></param>
        /// <param name="analysisType"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        string InsertOrSelectMappingMethod(
            string mappingMethod,
            string analysisType = null,
            string description = null);

        /// <summary>
        /// endPos is nullable, so a mapping can have a start only, and addMode defaults to
        /// AddMode.AddAnyway.
        /// </summary>
        NumId InsertMarkerMapping(NumId trackId, NumId markerId, string displayName, string analysis, double startPos, double? endPos, AddMode addMode = AddMode.AddAnyway);

        /// <summary>
        /// Same shape as InsertMarkerMapping, plus a nullable lod and a lodCode string.
        /// </summary>
        NumId InsertQtlMapping(NumId trackId, NumId qtlId, string displayName, string analysis, double startPos, double? endPos, double? lod, string lodCode, AddMode addMode = AddMode.AddAnyway);

        /// <summary>
        /// addMode defaults to AddAnyway here as well.
        /// </summary>
        void InsertMappingQualifier(NumId mappingId, string qualifierName, string qualifierValue, AddMode addMode = AddMode.AddAnyway);

        int DeleteMappings(IList<NumId> mappingIds);

        /// <summary>
        /// If there is an open bulk dao command, commit it.
        /// </summary>
        void CommitInsertedRecords();

        /// <summary>
        /// Checks whether any bulk commands need to be executed at all.
        /// </summary>
        /// <returns>True if any mapping commands are ready to be executed.</returns>
        bool IsBulkCommandNeedToBeExecuted();
    }
}
