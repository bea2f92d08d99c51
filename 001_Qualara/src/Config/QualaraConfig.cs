using System.Configuration;

namespace Qualara
{
    /// <summary>
    /// The program's configuration: each section of the application's .config file, by its
    /// name, as its section handler reads it (null for a section the file does not hold).
    /// </summary>
    public class QualaraConfig
    {
        public static QualaraConfig Instance { get; } = new QualaraConfig();

        public object this[string sectionName] => ConfigurationManager.GetSection(sectionName);
    }
}
