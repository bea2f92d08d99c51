/*
 * Each session operation wraps its ISessionDao call in a lambda and passes it to the inherited
 * Execute, which decides how the call runs over the DAOs given to the constructor.
 */
using System.Collections.Generic;

namespace NorveRel.Session
{
    public class ChainedSessionDao : ChainedDao<ISessionDao>, ISessionDao
    {
        public ChainedSessionDao(params ISessionDao[] daos) : base(daos)
        {

        }
        public bool LogBatch(Qualara.Db.NumId sessionId, IList<ILogItem> batch)
        {
            // The lambda captures the batch list itself, so every DAO it reaches works on the same
            // list.
            return Execute(d => d.LogBatch(sessionId, batch));
        }

        public LicenseSession CreateSession(LicenseToken token)
        {
            return Execute(d => d.CreateSession(token));
        }

        public KeepAliveResult KeepAlive(LicenseToken token)
        {
            return Execute(d => d.KeepAlive(token));
        }

        public bool ReleaseSession(Qualara.Db.NumId sessionId)
        {
            return Execute(d => d.ReleaseSession(sessionId));
        }
        
    }
}
