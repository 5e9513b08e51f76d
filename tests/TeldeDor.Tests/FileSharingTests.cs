/*
 * Tests FileSystemHelper.NextAvailableFilename and FileSystemObject against real files. xUnit
 * builds a new instance for each test, so each test gets its own temporary folder, which Dispose
 * deletes recursively.
 */
using System;
using System.IO;
using TeldeDor.FileSharing;
using Xunit;

namespace TeldeDor.Tests
{
    public class FileSharingTests : IDisposable
    {
        private readonly DirectoryInfo folder = Directory.CreateTempSubdirectory("teldedor-");

        public void Dispose()
        {
            folder.Delete(true);
        }

        /// <summary>
        /// Writes a file of size zero bytes, replacing any file of that name, and returns its full
        /// path for use as a taken name.
        /// </summary>
        private string Touch(string name, int size = 0)
        {
            string path = Path.Combine(folder.FullName, name);
            File.WriteAllBytes(path, new byte[size]);
            return path;
        }

        [Fact]
        public void NextAvailableFilenameNumbersTakenNamesBeforeTheExtension()
        {
            string free = Path.Combine(folder.FullName, "free.txt");
            // A name that is not taken comes back unchanged.
            Assert.Equal(free, FileSystemHelper.NextAvailableFilename(free));

            string taken = Touch("a.txt");
            Assert.Equal(Path.Combine(folder.FullName, "a (1).txt"), FileSystemHelper.NextAvailableFilename(taken));

            // With "a (1).txt" through "a (5).txt" taken as well, the expected answer moves on to
            // "a (6).txt".
            for (int i = 1; i <= 5; i++) Touch($"a ({i}).txt");
            Assert.Equal(Path.Combine(folder.FullName, "a (6).txt"), FileSystemHelper.NextAvailableFilename(taken));

            // Without an extension the counter goes at the end of the name.
            Assert.Equal(Path.Combine(folder.FullName, "b (1)"), FileSystemHelper.NextAvailableFilename(Touch("b")));
        }

        [Fact]
        public void FileSystemObjectDescribesFilesFoldersAndHiddenNames()
        {
            FileSystemObject file = new FileSystemObject(new FileInfo(Touch("data.bin", 1234)));
            Assert.Equal(FileSystemObjectType.File, file.Type);
            Assert.Equal(1234, file.Size);
            Assert.False(file.Hidden);

            FileSystemObject dir = new FileSystemObject(folder.CreateSubdirectory("sub"));
            Assert.Equal(FileSystemObjectType.Directory, dir.Type);
            // A directory reports size 0.
            Assert.Equal(0, dir.Size);

            // A name starting with a dot counts as hidden.
            Assert.True(new FileSystemObject(new FileInfo(Touch(".hidden"))).Hidden);
        }

        [Fact]
        public void FileSystemObjectOfADriveIsItsRoot()
        {
            // GetPathRoot gives the root, such as "/" or "C:\", and the drive's FullName must
            // equal it.
            string root = Path.GetPathRoot(folder.FullName);

            FileSystemObject drive = new FileSystemObject(new DriveInfo(root));

            Assert.Equal(FileSystemObjectType.Drive, drive.Type);
            Assert.Equal(root, drive.FullName);
        }
    }
}
