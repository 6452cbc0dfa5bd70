/*
 * License access: Count and an index list the LICENSE_INFO entries, Valid checks an application
 * and version pair, and install or removal return success as a bool.
 */
using PRIROLOR.BasicEnv.Utility;

namespace PRIROLOR.BasicEnv.Application
{
    public interface IPersistentDataLicenseManagement
    {
        int Count { get; }
        LicenseManagementClass.LICENSE_INFO this[int index] { get; }

        bool Valid(string application, int version);

        void Refresh();
        bool InstallLicense(string licenseString);
        bool RemoveLicense(string app, int version);

    }
} 
