/*
 * Implements IQualifierDao by wrapping the IQualifierDao instances given to the constructor and
 * sending every query through the base class's Execute. Each method wraps the same call on a
 * single dao in a lambda and passes the constant 5 along, so how the daos are tried is decided by
 * ChainedDao.
 */
using System.Collections.Generic;

using Qualara.Db;

using NorveRel.Common;

namespace NorveRel.Qualifier
{
    public class ChainedQualifierDao : ChainedDao<IQualifierDao>, IQualifierDao
    {
        public ChainedQualifierDao(params IQualifierDao[] daos)
            : base(daos) { }

        public IList<OrganismConfigRow> LoadOrganismConfig()
        {
            return Execute(d => d.LoadOrganismConfig(), 5);
        }

        public IList<QualifierContent> GetMapQualifiers(NumId mapId)
        {
            return Execute(d => d.GetMapQualifiers(mapId), 5);
        }

        public QualifierTabConfig LoadQualifierTabsInfo()
        {
            return Execute(d => d.LoadQualifierTabsInfo(), 5);
        }

        public IDictionary<string, CommonModels.QualifierInfo> GetQualifierInfos(IList<string> qualNames, QualifierTables? filterType)
        {
            return Execute(d => d.GetQualifierInfos(qualNames, filterType), 5);
        }
    }
}
