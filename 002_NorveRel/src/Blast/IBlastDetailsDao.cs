using Qualara.Db;

namespace NorveRel.Blast {
    /// <summary>
    /// BLASTER:  Gets details of a blast result from it's blast ID and blast number,
    /// along with the program, database name, and list of query names.
    /// </summary>  
    public interface IBlastDetailsDao : IDao {
        /// <summary>
        /// A single request object goes in and a single update object comes back.
        /// </summary>
        BlastDetailsUpdate LoadBlastDetails(BlastDetailsRequest request);       
    }
}
