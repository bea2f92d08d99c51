using System.Runtime.Serialization;
using ServiceStack;
namespace EvtaTo.ExportEngine.Web
{
#region Imports

    #endregion

    /// <summary>
    /// Response to a count rows request.
    /// </summary>
    [DataContract]
    public class CountRowsResponse
    {
        #region Public Properties

        /// <summary>
        /// Reponse status for the Web service response.
        /// </summary>
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// Gets or sets the rows count.
        /// </summary>
        /// <value>
        /// The result.
        /// </value>
        [DataMember(Order = 2)]
        public int Result { get; set; }
        #endregion
    }
}
