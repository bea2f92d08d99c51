/*
 * Base for provider extensions: each one reports the provider name it serves.
 */
namespace Qualara.Db
{
    public interface IQualaraDbExtension
    {
        string ProviderName { get; }
    }
}
