/*
 * Resource access: Count and an index list the RESOURCE_INFO entries, and resources can be added,
 * removed, moved in or out, and queried for state. ErrorCode is the only member typed to report an
 * error.
 */
using PRIROLOR.BasicEnv.Utility;

namespace PRIROLOR.BasicEnv.Application
{
    public interface IPersistentDataResourceManagement
    {
        int Count { get; }
        ResourceManagementClass.RESOURCE_INFO this[int index] { get; }

        bool Valid(string application, int version);

        void Refresh();
        bool AddResource(string ResourceString);
        bool RemoveResource(string app, int version);

        bool MoveResourceIn(string resourceString, string app, int version);
        bool MoveResourceOut(string app, int version);

        ResourceManagementClass.ErrorCodes ErrorCode { get; }
        void CleanUp();

        ResourceManagementClass.MovingLicenseStates ResourceState(string application, int version);


    }
} 
