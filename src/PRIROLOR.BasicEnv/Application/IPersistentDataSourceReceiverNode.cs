/*
 * The node base that IPersistentDataReceiver builds on: a read-only Name, a settable Location,
 * Delete and a temporary flag.
 */
namespace PRIROLOR.BasicEnv.Application
{
    public interface IPersistentDataSourceReceiverNode : IPersistentDataAnnotationContainer, 
                                                         IPersistentDataLockableObject
	{
        string Name 
		{
			get;
		}
		
        string Location
		{
			get;  set;
		}

        void Delete();

        bool Temporary
		{
			get; set;
		}
	}
} // PRIROLOR.BasicEnv.Application
