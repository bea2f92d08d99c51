using System.IO.IsolatedStorage;

namespace Qualara.IO
{
    public static class IOUtils
    {
        /// <summary>
        /// The user's isolated storage of this program.
        /// </summary>
        public static IsolatedStorageFile GetIsolatedFileStorage()
        {
            return IsolatedStorageFile.GetUserStoreForAssembly();
        }
    }
}
