namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Handler for events raised when the persistent data has changed.
    /// </summary>
    public delegate void PersistentDataChangedEventHandler(PersistentDataObjectType objectType, object changedObject, object eventType, string oldFullPath, object userObject);
}
