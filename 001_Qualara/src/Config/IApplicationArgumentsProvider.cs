/*
 * Supplies the application's arguments as a name-value collection.
 */
using System.Collections.Specialized;

namespace Qualara.Config
{
    public interface IApplicationArgumentsProvider
    {
        NameValueCollection GetApplicationArguments();
    }
}
