namespace PRIROLOR.BasicEnv.Storage
{
  /// <summary>
  /// An interface for a storage signal group collection.
  /// </summary>
  public interface IStorageSignalGroupCollection : 
    System.Collections.ICollection
  {
    #region Public Methods 

    /// <summary>
    /// Adds a <c>IStorageSignalGroup</c> object to the end of the collection. 
    /// </summary>
    int Add(IStorageSignalGroup obj);
    
    /// <summary>
    /// Removes a <c>IStorageSignalGroup</c> object from the collection. 
    /// </summary>
    void Remove(IStorageSignalGroup obj);
    
    /// <summary>
    /// Returns a collection enumerator for this collection.
    /// </summary>
    IStorageSignalGroupEnumerator GetEnumerator();
    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets an element in the collection.
    /// </summary>
    IStorageSignalGroup this[int index]
    {
      // The setter replaces the element at that index.
      get; set;
    }

    /// <summary>
    /// Gets an element from the collection, specifying its name.
    /// </summary>
    IStorageSignalGroup this[string name]
    {
      // Lookup is by the group's name. In DiskSignalGroup that name can change until the group is
      // locked.
      get;
    }
    #endregion
  }
}
