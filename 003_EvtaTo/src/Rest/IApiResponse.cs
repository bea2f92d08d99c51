using ServiceStack;

namespace EvtaTo.Rest
{
    /// <summary>
    /// A response of the API server. A ResponseStatus with an ErrorCode means the server failed
    /// the request; the web DAOs throw it as a <see cref="QualaraApiException"/>.
    /// </summary>
    public interface IApiResponse
    {
        ResponseStatus ResponseStatus { get; }
    }
}
