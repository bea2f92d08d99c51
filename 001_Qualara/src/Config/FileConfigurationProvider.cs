using System.IO;

namespace Qualara.Config
{
    /// <summary>
    /// A configuration provider over a configuration of type T read from a file. The file is read
    /// when the configuration is first needed, and again after FileName changes.
    /// </summary>
    public abstract class FileConfigurationProvider<T> : IConfigurationProvider where T : class
    {
        private string fileName;
        private T fileConfiguration;

        protected FileConfigurationProvider(string fileName)
        {
            this.fileName = fileName;
        }

        /// <summary>
        /// The file the configuration is read from; null when none is set yet.
        /// </summary>
        public string FileName
        {
            get => fileName;
            set
            {
                if (fileName == value)
                    return;
                fileName = value;
                fileConfiguration = null;
            }
        }

        /// <summary>
        /// The configuration read from FileName, or null when no file name is set.
        /// </summary>
        public T FileConfiguration
        {
            get
            {
                if (fileConfiguration == null && fileName != null)
                    fileConfiguration = LoadFile(fileName);
                return fileConfiguration;
            }
            protected set => fileConfiguration = value;
        }

        /// <summary>
        /// Replaces the configuration with one read from the stream.
        /// </summary>
        public void Load(Stream stream)
        {
            fileConfiguration = LoadFile(stream);
        }

        protected abstract T LoadFile(string fileName);

        protected abstract T LoadFile(Stream stream);

        protected abstract object DoGet(string path, bool lenient = true);

        protected abstract bool DoSet(string path, object value);

        public object Get(string path, bool lenient = true) => DoGet(path, lenient);

        public bool Set(string path, object value) => DoSet(path, value);

        public abstract bool Save();
    }
}
