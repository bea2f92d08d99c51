using System;
using System.IO;
using System.Threading.Tasks;
using NorveRel.Files;
using Xunit;

namespace Garvanor.Tests.NorveRel
{
    /// <summary>
    /// The disk file system deletes folders in the background and waits for those deletes when it
    /// is disposed.
    /// </summary>
    public class DiskFileSystemTests
    {
        [Fact]
        public void ABackgroundDeleteWhoseMoveFailsLeavesNothingForDisposeToWaitFor()
        {
            string root = Path.Combine(Path.GetTempPath(), "dfs-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "tiles"));
            try
            {
                var fileSystem = new DiskFileSystem(root);
                // Named with its trailing separator the folder is its own parent, so moving it
                // aside, into itself, fails.
                Assert.ThrowsAny<IOException>(() => fileSystem.DeleteDirectory("tiles/"));
                Assert.True(Task.Run(() => fileSystem.Dispose()).Wait(5000));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void CreatingAFileInAFolderNotYetThereMakesTheFolder()
        {
            string root = Path.Combine(Path.GetTempPath(), "dfs-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            try
            {
                using (var fileSystem = new DiskFileSystem(root))
                using (var stream = fileSystem.OpenStream("tiles/a.bin", FileMode.Create, FileAccess.Write, FileShare.None))
                    stream.WriteByte(1);
                Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(Path.Combine(root, "tiles", "a.bin")));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }
}
