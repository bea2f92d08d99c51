namespace NorveRel.Blast {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Qualara.Db;
    using NorveRel.UserSettings;
    using IdType = System.Int32;

    /// <summary>WebDAO interface for the BLAST RESULT object
    /// </summary>
    public interface IBlastResultsDao : IDao, IUserSettingsStorage {
        /// <summary>Loads a list of blast results.
        /// </summary>
        /// <returns></returns>
        IList<BlastResultMeta> LoadBlastResultsList();

        /// <summary>Saves the BLAST RESULT entity
        /// </summary>
        /// <param name="item">BLAST RESULT  model with data</param>
        /// <returns>True if succeed; False - otherwise</returns>
        bool SaveResult(BlastResultMeta item, string data);
        /// <summary>
        /// This saves item and removes the result named itemNameToRemove in one call. Results are
        /// addressed by name, as in RemoveResult.
        /// </summary>
        bool SaveResultAndRemoveOther(BlastResultMeta item, string data, string itemNameToRemove);
        /// <summary>Updates the BLAST RESULT entity
        /// </summary>
        /// <param name="meta">BLAST RESULT  model with data</param>
        /// <returns>True if succeed; False - otherwise</returns>
        bool UpdateResult(BlastResultMeta meta);

        /// <summary>Removes the BLAST RESULT entity
        /// </summary>
        /// <param name="itemName">BLAST RESULT  name</param>
        /// <returns>True if succeed; False - otherwise</returns>
        bool RemoveResult(string itemName);

        /// <summary>Loads the BLAST RESULT  entity
        /// </summary>
        /// <param name="bsr">BLAST RESULT  metadata</param>
        /// <returns>BLAST RESULT  model</returns>
        BlastResultData LoadBlastResult(
            BlastResultMeta bsr);

        /// <summary>
        /// It returns plain string text, whereas LoadBlastResult returns a BlastResultData model
        /// for the same metadata.
        /// </summary>
        string LoadRawBlastResults(BlastResultMeta bsr);
    }
}
