/*
 * Describes one named database connection given in JSON parameters. The Provider setter stores the
 * full name from GetFullProviderName, so the getter returns that name rather than the value
 * assigned.
 */
using System.ComponentModel;
namespace NorveRel.CommandLine
{
    public class DbToolConnection
    {
        /// <summary>
        /// Backing field for Provider, holding the converted provider name.
        /// </summary>
        private string providerName;
        [Description("Name of the connection")]
        [ParameterSampleValue("\"db1\"")]
        public string Name { get; set; }

        [Description("Encoded connection string")]
        [ParameterSampleValue("\"<connection string here>\"")]
        public string ConnectionString { get; set; }

        [Description("Provider name for the database connection: either 'Oracle' or 'MySql'")]
        [ParameterSampleValue("\"Oracle\"")]
        public string Provider
        {
            get { return providerName; }
            set
            {
                providerName = Qualara.IO.CommandLineParserDb.GetFullProviderName(value);
            }
        }
    }
}
