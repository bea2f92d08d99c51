/*
 * Extends the annotation data access contract with per-annotation qualifier lookup and detail
 * loading.
 */
using System.Collections.Generic;
using Qualara.Db;
using NorveRel.CommonModels;

namespace NorveRel.Annot {
    public interface IAnnotDaoInternal : IAnnotDao, IDao {
        IDictionary<string, string> GetQualifiers(NumId annotId);

        AnnotDetails GetAnnotDetails(NumId annotId, NumId? mapId = null);
    }
}
