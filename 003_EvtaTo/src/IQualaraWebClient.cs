/*
 * Sends a request of one type and returns the reply as another.
 */
namespace EvtaTo
{
    public interface IQualaraWebClient
    {
        TResponse Send<TResponse, TArg>(TArg request);
    }
}
