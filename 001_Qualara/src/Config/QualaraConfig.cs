using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Qualara.Config;

namespace Qualara
{
    /// <summary>
    /// The program's configuration: a value by its path, as the provider registered for the
    /// longest prefix of that path reads it (the rest of the path after the prefix and its dot);
    /// with no provider that answers, the section of the application's .config file of that name
    /// (null for a section the file does not hold).
    /// </summary>
    public class QualaraConfig
    {
        public static QualaraConfig Instance { get; } = new QualaraConfig();

        private readonly Dictionary<string, IConfigurationProvider> providers = new Dictionary<string, IConfigurationProvider>();

        public void RegisterProvider(string prefix, IConfigurationProvider provider)
        {
            lock (providers)
            {
                providers[prefix ?? ""] = provider;
            }
        }

        public object this[string path]
        {
            get
            {
                KeyValuePair<string, IConfigurationProvider>[] matching;
                lock (providers)
                {
                    matching = providers.Where(p => p.Key.Length == 0 || path == p.Key || path.StartsWith(p.Key + "."))
                        .OrderByDescending(p => p.Key.Length).ToArray();
                }
                foreach (var p in matching)
                {
                    object value = p.Value.Get(p.Key.Length == 0 ? path : path.Substring(p.Key.Length).TrimStart('.'));
                    if (value != null)
                        return value;
                }
                return ConfigurationManager.GetSection(path);
            }
        }
    }
}
