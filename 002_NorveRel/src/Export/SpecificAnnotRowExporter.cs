/*
 * Exports annotation tracks, loading the method table from the database as a map from each
 * annotation method name to its IsCds flag.
 */
using System.Collections.Generic;
using NorveRel.Export.QueryBuilder;
using JetBrains.Annotations;
using Qualara.Common;
using Qualara.Db;
using Qualara.Threading;
using static NorveRel.CommonModels.Maps;
using NorveRel.Tracks;

namespace NorveRel.Export
{
    /// <summary>
    /// Used to export specific GenericAnnotRowExporter, specific AnnotType
    /// </summary>
    [TrackType(TrackType.ANNOT_TRACK)]
    public class SpecificAnnotRowExporter : AnnotRowExporter
    {
        public override IDictionary<string, bool> LoadMethodTable()
        {
            using (IQualaraDbConnection rsCvs = QualaraDbFactory.OpenConnection(true)) {
                Dictionary<string, bool> annotMethodCdsDict = new Dictionary<string, bool>();
                // Assigning through the indexer means a repeated method name keeps the last IsCds
                // value instead of throwing, as Add would.
                foreach (AnnotMethod annotMethod in AnnotDb.LoadAnnotMethods(rsCvs.Db)) {
                    annotMethodCdsDict[annotMethod.Method] = annotMethod.IsCds;
                }
                return annotMethodCdsDict;
            }
        }
    }
}
