using Qualara.Db;
using System.ComponentModel;
using Qualara.Common;
using System;

namespace NorveRel.CommonModels
{
    /// <summary>
    /// Stores information about a process/analysis run
    /// </summary>
    public class ProcessRun
    {
        /// <summary>
        /// Id of the run in the database
        /// </summary>
        [ExpectedWidth(15)]
        public NumId RunId { get; set; }
        /// <summary>
        /// Description of the run (assigned by the user when the run is created)
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// This is the time the file was opened. Expected to be a good estimate of the time the analysis was done
        /// </summary>
        public DateTime DateCreated { get; set; }

        /// <summary>
        /// Returns something suitable to present to a user who is selecting a run by name instead of id
        /// </summary>
        [Browsable(false)]
        public string IdDesc
        {
            // Example: RunId 12 with Description "Batch A" gives "[12] Batch A".
            get { return string.Format("[{0}] {1}", RunId, Description); }
        }
    }




    /// <summary>
    /// Information about a gdna batch used to load data into the database
    /// </summary>
    public class GdnaProcessRun : ProcessRun
    {
        /// <summary>
        /// Name of the organism to which the data pertains
        /// </summary>
        [ExpectedWidth(25)]
        public string OrganismName { get; set; }

        /// <summary>
        /// The name is from a column in the file describing the line
        /// </summary>
        public string SourceId { get; set; }

        /// <summary>
        /// Reference to an existing organism
        /// </summary>
        public NumId OrganismId { get; set; }
    }
}
