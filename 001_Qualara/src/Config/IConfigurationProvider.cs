namespace Qualara.Config
{
    public interface IConfigurationProvider
    {
        /// <summary>
        /// Gets within the internal config dictionary
        /// If not found returns null.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="lenient"></param>
        /// <returns></returns>
        object Get(string path, bool lenient = true);
        /// <summary>
        /// Returns false when the value could not be set.
        /// </summary>
        bool Set(string path, object value);
        /// <summary>
        /// Saves settings to the persistent storage.
        /// </summary>
        /// <returns></returns>
        bool Save();
    }
}
