/*
 * Implements IMultiMapConnectorDao over the DAOs held by the ChainedDao base. Each method captures
 * its arguments in a lambda over one IMultiMapConnectorDao, passes it to Execute and returns
 * Execute's result as-is.
 */
using System.Collections.Generic;
using Qualara.Db;
using NorveRel.Orth;
using NorveRel.Plate.Link;
using NorveRel.Synteny;

namespace NorveRel.MultiMap
{
public class ChainedMultiMapConnectorDao : ChainedDao<IMultiMapConnectorDao>,
    IMultiMapConnectorDao
{
    public ChainedMultiMapConnectorDao()
    {
    }

    /// <summary>
    /// The params array goes straight to the base constructor in the order given; the parameterless
    /// constructor passes no DAOs at all.
    /// </summary>
    public ChainedMultiMapConnectorDao(params IMultiMapConnectorDao[] daos)
        : base(daos)
    {
    }

    public ICollection<KeyValuePair<VarietyLinePair, CompressedTrackRelationSet>> 
        LoadCompressedLineConnectors(
        ICollection<VarietyLinePair> linePairs, 
        IMultiMapControllerConfig multiMapConfig, 
        bool allowLegacy)
    {
        return Execute(
            d => d.LoadCompressedLineConnectors(linePairs, multiMapConfig, allowLegacy));
    }

    public TrackIdLinkMatrix GetAllowedTrackLinks(
            NumId fromMapId, 
            NumId toMapId)
    {
        return Execute(d => d.GetAllowedTrackLinks(fromMapId, toMapId));
    }

    public IList<SyntenyMapItem> GetSynteny(NumId genomeDnaId, 
        NumId targetOrganismId)
    {
        return Execute(d => d.GetSynteny(genomeDnaId, targetOrganismId));
    }
}
}
