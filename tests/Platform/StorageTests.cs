using System;
using PRIROLOR.Platform.Storage;
using Xunit;

namespace Tests.Platform
{
    /// <summary>The storage manager and the DiskInstaller program that registers its media.</summary>
    public class StorageTests
    {
        [Fact]
        public void InstalledMediaAreFoundByName()
        {
            DiskInstaller.Install();

            // A new manager reads the registrations back, as the next start of the program does.
            var manager = new StorageManager();
            Assert.IsType<DiskMedia>(manager.GetMedia("Disk"));
            IStorageMedia folderMedia = manager.GetMedia("DiskFolder");
            Assert.IsType<DiskFolderMedia>(folderMedia);
            Assert.Equal("DiskFolder", folderMedia.Name);
            Assert.ThrowsAny<ArgumentException>(() => manager.GetMedia("NoSuchMedia"));
        }
    }
}
