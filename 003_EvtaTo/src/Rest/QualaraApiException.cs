using Qualara.Exceptions;
using ServiceStack;

namespace EvtaTo.Rest{
    /// <summary>
    /// Represents an exception object which is resulted from a request to REST service.
    /// </summary>
    public class QualaraApiException : QualaraException{
        /// <summary>
        /// Response status object contained in a web response.
        /// </summary>
        public readonly ResponseStatus ResponseStatus;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="status">web service response</param>
        public QualaraApiException(ResponseStatus status) : base(status.Message){
            // status must not be null, because the base constructor call dereferences it before
            // this line runs.
            ResponseStatus = status;
        }
    }
}
