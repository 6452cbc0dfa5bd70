namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// A source point of a function; receivers name it in their Source property.
    /// </summary>
    public interface IPersistentDataSource : IPersistentDataSourceReceiverNode, 
                                             IPersistentDataAnnotationContainer, 
                                             IPersistentDataLockableObject
    {
    }
} // PRIROLOR.BasicEnv.Application
