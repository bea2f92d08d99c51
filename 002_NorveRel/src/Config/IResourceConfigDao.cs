using System.IO;

namespace NorveRel.Config {
    /// <summary>
    /// Should parse a resource configuration file from some generic object
    /// </summary>
    public interface IResourceConfigDao {
        /// <summary>
        /// input is an untyped object.
        /// </summary>
        ResourceConfigFile LoadConfigFile(object input);
    }

    public interface IResourceConfigPrefsDao {
        /// <summary>
        /// Load and save both work on a caller-supplied stream.
        /// </summary>
        ResourceConfigPrefs LoadPrefs(Stream inputStream);

        void SavePrefs(Stream outputStream, ResourceConfigPrefs prefs);
    }
}
