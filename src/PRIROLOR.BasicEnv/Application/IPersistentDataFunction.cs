/*
 * A function node that owns three named child sets: sources, receivers and relations. Each set has
 * its own collection and creation method, and sources and receivers also have name generators.
 */
namespace PRIROLOR.BasicEnv.Application
{
    public interface IPersistentDataFunction : IPersistentDataNode, IPersistentDataAnnotationContainer, IPersistentDataLockableObject
    {	    
        IPersistentDataSourceCollection Sources
	    {
		    get;
	    }

	    IPersistentDataSource CreateSource(string sourceName);
	    string GenerateSourceName();
        IPersistentDataReceiverCollection Receivers
	    {
		    get;
	    }

	    IPersistentDataReceiver CreateReceiver(string receiverName);
	    /// <summary>
	    /// This overload ties the new receiver to a source by name, using the same kind of string
	    /// as IPersistentDataReceiver.Source.
	    /// </summary>
	    IPersistentDataReceiver CreateReceiver(string receiverName, string sourceName);
	    string GenerateReceiverName();

        IPersistentDataRelationCollection Relations
	    {
		    get;
	    }
	    IPersistentDataRelation CreateRelationBegin(string relationName);
	    string LastSavedRelation
	    {
		    get;
		    set;
	    }
	    
        bool Buffered
	    {
		    get; set;
	    }
	    int MeasurementCounter
	    {
		    get; set;
	    }

	    IPersistentDataFunction CopyTo(IPersistentDataFunctionProject project);
    }
} // PRIROLOR.BasicEnv.Application
