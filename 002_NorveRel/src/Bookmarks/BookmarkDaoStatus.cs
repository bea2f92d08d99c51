namespace NorveRel.Bookmarks
{
    /// <summary>
    /// Different data access objects usually expose same interface and perform largely the same tasks;
    /// however, sometimes it is not possible to use them interchangeably:
    /// In particular, there are RO (read-only) and RW (read-write) DAO implementations;
    /// While the goal of read-only DAO is to perform (a second/third hop) read-only operations,
    /// the read-write instance is used by web service to run the primary operations. 
    /// 
    /// To make sure webservice does not try to perform write operations in RO DAO,
    /// which will fail due to insufficient database write permissions, the client tools use
    /// this simple interface to request DAO status and do whatever is appropriate.
    /// </summary>
    public class BookmarkDaoStatus
    {
        /// <summary>
        /// Server side (web service in CRS/CAS database): Server status:
        /// <br/>Read-only DAO returns **false** as it provides read-only access (implies 'ReadOnly').
        /// <br/>Read-write DAO returns 'true' as it provides access with ALL rights (implies NOT 'ReadOnly').
        /// 
        /// Client side (all desktop tools and browsers): Available tables:
        /// <br/>For read-only DAO means that database tables EXIST!
        /// <br/>For read-write DAO means that tables exist AND current connection has RW privileges.
        /// </summary>
        public bool Available { get; set; }
    }
}
