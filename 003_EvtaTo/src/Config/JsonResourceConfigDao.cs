using System.IO;
using System.Linq;
using NorveRel.Config;
using NorveRel.Config.ConfigParser;
using Qualara.Exceptions;

namespace EvtaTo.Config
{
    /// <summary>
    /// Reads the resource configuration file written in the config JSON, from a stream or from
    /// its text, with the given parser (which knows the resource config type codes).
    /// </summary>
    public class JsonResourceConfigDao : IResourceConfigDao
    {
        public ConfigParser<ResourceConfigFile> JsonParser { get; set; }

        /// <summary>
        /// A file that does not parse is thrown as a QualaraException with the parser's messages.
        /// </summary>
        public ResourceConfigFile LoadConfigFile(object input)
        {
            string text;
            if (input is Stream stream)
            {
                using (var reader = new StreamReader(stream))
                    text = reader.ReadToEnd();
            }
            else
            {
                text = input as string;
            }
            var result = (JsonParser ?? new ConfigParser<ResourceConfigFile>()).Parse(text ?? string.Empty);
            if (result.Error)
                throw new QualaraException("Invalid config file: " + string.Join("; ", result.Messages.Select(m => "line " + m.LineNo + ": " + m.Message)));
            return result.Result;
        }
    }
}
