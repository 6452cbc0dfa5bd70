/*
 * Checks the licence manager against an empty licence file in a fresh temporary folder: no
 * licences are counted, no product is valid, and the failed check leaves ErrorCode at
 * UnknownError. The folder is deleted in finally even when an assertion fails.
 */
using System.IO;
using System.Net;
using PRIROLOR.BasicEnv.Utility;
using Xunit;

namespace Tests.Hardware
{
    /// <summary>The licence check (ResourceManagementClass) on an instrument with nothing installed.</summary>
    public class LicenceTests
    {
        [Fact]
        public void NoLicenceIsValidWhenNothingIsInstalled()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "licenses.lic");
            // An empty file rather than a missing one, so the manager reads a file that holds no
            // entries.
            File.WriteAllText(file, "");
            try
            {
                using (var licences = new ResourceManagementClass(file, "123", IPAddress.Loopback))
                {
                    Assert.Equal(0, licences.Count);
                    Assert.False(licences.Valid("BZ7222", 4));
                    Assert.Equal(ResourceManagementClass.ErrorCodes.UnknownError, licences.ErrorCode);
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
