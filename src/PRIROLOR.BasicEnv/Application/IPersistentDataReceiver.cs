/*
 * A receiver node that adds a settable Source string, the same kind of value passed as sourceName
 * to IPersistentDataFunction.CreateReceiver.
 */
namespace PRIROLOR.BasicEnv.Application
{
    public interface IPersistentDataReceiver : IPersistentDataSourceReceiverNode, 
                                               IPersistentDataAnnotationContainer, 
                                               IPersistentDataLockableObject
    {
        string Source
		{
			get; set;
		}
    }
} // PRIROLOR.BasicEnv.Application
