/*
 * Loads resource config files and preference files through typed DAOs, opening the named file
 * through a file source and passing on the first file stream it yields.
 */
using System;
using System.IO;
using Qualara.IO;

namespace NorveRel.Config
{
	public abstract class ResourceConfigDaoImpl<T> : IResourceConfigDao {
        protected abstract ResourceConfigFile LoadConfigFile(T input);

        /// <summary>
        /// Casts the untyped input to T, so an input of the wrong type throws InvalidCastException.
        /// </summary>
        public ResourceConfigFile LoadConfigFile(object input)
        {
            return LoadConfigFile((T) input);
        }
    }

    public static class ResourceConfigDaoExtensions {

        public static ResourceConfigFile LoadConfigFile<T>(this T dao, string fileName) where T : ResourceConfigDaoImpl<Stream>
        {
            using (var fileSource = FileSourceFactory.GetFileSource(fileName))
            {
                // Moves to the first file before reading CurrentFileStream. The file source is
                // disposed when loading returns, so the DAO must finish reading before then.
                fileSource.NextFile();
                return dao.LoadConfigFile(fileSource.CurrentFileStream);
            }
        }

        public static ResourceConfigPrefs LoadPrefs(IResourceConfigPrefsDao dao, string fileName)
        {
            using (var fileSource = FileSourceFactory.GetFileSource(fileName))
            {
                fileSource.NextFile();
                return dao.LoadPrefs(fileSource.CurrentFileStream);
            }
        }

        /// <summary>
        /// Deletes any existing file first and ignores failures. This matters because OpenWrite
        /// does not truncate, so writing over a longer old file would leave its trailing bytes.
        /// </summary>
        public static void SavePrefs(IResourceConfigPrefsDao dao, string fileName, ResourceConfigPrefs prefs) {

            try
            {
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
            }
            catch (Exception ) {  }

            using (var fs = File.OpenWrite(fileName))
            {
                dao.SavePrefs(fs, prefs);
                fs.Flush();
            }
        }
    }
}
