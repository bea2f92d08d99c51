/*
 * Synteny data access. It returns synteny items for a genome DNA against a target organism and
 * target organisms for a map. It returns distinct qualifiers and ortholog rows for map-set tracks,
 * and sample qualifier values for a set of annotation ids. It also loads partial gene coordinates
 * and filters annotation ids down to CDS annotations.
 */
using EvvoLia.Annotation;
using Qualara.Db;
using System.Collections.Generic;

namespace NorveRel.Synteny
{
    public interface ISyntenyDao: IDao
    {
        IList<SyntenyMapItem> GetSynteny(NumId genomeDnaId, NumId targetOrganismId);
        IEnumerable<KeyValuePair<NumId, string>> GetTargetOrganisms(NumId mapId);
        IList<string> GetDistinctQualifiers(NumId mapSetId, string trackName);
        IList<OrthologRow> GetOrthologRows(NumId mapSetId1, string trackName1, NumId mapSetId2, string trackName2, int rowCount);
        /// <summary>
        /// The result is keyed by NumId, one entry for each annotation id that has a value.
        /// </summary>
        IDictionary<NumId, string> GetQualifierSampleValuesForList(ICollection<NumId> annotIds, string qualifierName);
        ICollection<GeneCoords> LoadPartialGeneCoords(ICollection<NumId> annotIds);
        ICollection<NumId> FilterCdsAnnots(ICollection<NumId> annotIds);
    }
}
