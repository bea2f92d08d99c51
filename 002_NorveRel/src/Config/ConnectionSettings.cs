/*
 * Reads the ConnectionSettings configuration section once, when the object is built. After a
 * caller picks a connection name, it looks up that connection's element so the file storage path
 * can be read. SetCurrentConnectionName must run before FileStoragePath is read. Otherwise the
 * element is null and the getter throws a QualaraException. When the section is missing or empty,
 * that exception's message also carries a sample XML block for the named connection.
 */
using System.Configuration;
using Qualara.Exceptions;

namespace NorveRel.Config
{
    public class ConnectionSettings
    {
        public const string SECTION_NAME = "ConnectionSettings";
        private readonly ConnectionSettingsSection configSection;
        private string connectionName;
        private ConnectionSettingsSection.ConnectionElement connectionElement;

        public bool IsFileStoragePresent => connectionElement != null;
        public string FileStoragePath
        {
            get
            {
                CheckValidConnectionSettings();
                return connectionElement.FileStorage.Path;
            }
        }

        public ConnectionSettings()
        {
            // The 'as' cast gives null when the section is missing or of another type.
            // SetCurrentConnectionName handles that case through its null-conditional lookup.
            configSection = ConfigurationManager.GetSection(SECTION_NAME) as ConnectionSettingsSection;
        }

        public void SetCurrentConnectionName(string connName)
        {
            connectionName = connName;
            connectionElement = configSection?.GetConnectionSettings(connectionName);
        }

        private void CheckValidConnectionSettings()
        {
            if (connectionElement == null)
            {
                string message = "Can't find settings for connection with name '" + connectionName + "' in config section 'ConnectionSettings'.";
                if (configSection == null || configSection.Collection.Count == 0)
                {
                    message += 
                        System.Environment.NewLine +
                        $"You might be missing config section {typeof(ConnectionSettings)}," +
                        System.Environment.NewLine + 
                    "<ConnectionSettings>\r\n    <Connection Name=\"" + connectionName + "\">\r\n        <FileStorage Path=\"filepath\"/>\r\n    </Connection>\r\n</ConnectionSettings> ";
                }
                throw new QualaraException(message);
            }
        }
    }
}
