/*
 * Extends page-entry arguments with two project references and a lock, all public settable fields.
 */
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv.Application
{
    public class ViewerPageEnterArgs : PageEnterArgs
    {
        public IPersistentDataProject ViewerProject;
        public IPersistentDataLock lockObject;
        public IPersistentDataProject OpenProject;
    }
}
