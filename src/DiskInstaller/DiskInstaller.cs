/*
 * Registers two storage media types under the names "Disk" and "DiskFolder" on a new
 * StorageManager, each as a type-name string; Main runs this and shows any exception's message in
 * a message box.
 */
using System;
using System.Windows.Forms;

namespace PRIROLOR.Platform.Storage
{
    public class DiskInstaller
    {
        public static void Install()
        {
            StorageManager xManager = new StorageManager();
            string xMediaType;

            // register disk media
            xMediaType = typeof(DiskMedia).FullName + ", " + typeof(DiskMedia).Assembly.FullName;
            xManager.RegisterMedia("Disk", xMediaType);

            // register disk folder media
            xMediaType = typeof(DiskFolderMedia).FullName + ", " + typeof(DiskFolderMedia).Assembly.FullName;
            xManager.RegisterMedia("DiskFolder", xMediaType);
        }

        private static void Main()
        {
            try
            {
                Install();
            }
            catch (Exception e)
            {
                MessageBox.Show("Installation failed:\n" + e.Message);
            }
        }
    }
}
