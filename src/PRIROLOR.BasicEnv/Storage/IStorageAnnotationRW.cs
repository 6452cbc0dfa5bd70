namespace PRIROLOR.BasicEnv.Storage
{

  #region IStorageAnnotation
  /// <summary>
  /// Storage annotation.
  /// </summary>
  public interface IStorageAnnotation
  {
    #region Public constants
    #endregion

    #region Public properties
    /// <summary>
    /// The annotations name.
    /// </summary>
    string Name
    {
      // The group's lookup and removal methods locate annotations by this value. Renaming an
      // annotation after adding it changes how it is found.
      get;
      set;
    }
   
    /// <summary>
    /// The annotations type.
    /// </summary>
    string Type
    {
      // When created through the NewAnnotation overload that takes a group number, Type and
      // Description take default values.
      get;
      set;
    }
   
    /// <summary>
    /// The annotations description.
    /// </summary>
    string Description
    {
      // Description is free text and takes no part in lookup by name.
      get;
      set;
    }
    
    /// <summary>
    /// The annotations value.
    /// </summary>
    string Value
    {
      // The value is held as a string whatever the Type says. Any conversion is left to the
      // caller.
      get;
      set;
    }
    #endregion
  }
  #endregion

  #region IStorageAnnotationCollection
  /// <summary>
  /// Storage annotation collection.
  /// </summary>
  public interface IStorageAnnotationCollection : System.Collections.ICollection
  {
    #region Public Methods
    /// <summary>
    /// Add a new IStorageAnnotation to the container.
    /// </summary>
    /// <param name="Input"> The IStorageAnnotation to add. </param>
    int Add(IStorageAnnotation Input);
    
    /// <summary>
    /// Remove a IStorageAnnotation from the container.
    /// </summary>
    /// <param name="Input"> The IStorageAnnotation to remove. </param>
    void Remove(IStorageAnnotation Input);

    /// <summary>
    /// Get a IStorageAnnotationEnumerator for this object.
    /// </summary>
    IStorageAnnotationEnumerator GetEnumerator();
    #endregion

    #region Public Properties
    /// <summary>
    /// Get or set a IStorageAnnotation specifying an index.
    /// </summary>
    IStorageAnnotation this[ int index] { get; set; }
    #endregion
  }
  #endregion

  #region IStorageAnnotationEnumerator
  /// <summary>
  /// Storage annotation enumerator.
  /// </summary>
  public interface IStorageAnnotationEnumerator : System.Collections.IEnumerator
  {
    #region Public Properties
    /// <summary>
    /// Gets the current IStorageAnnotation of the enumerator.
    /// </summary>
    IStorageAnnotation Current { get; }
    #endregion
  }
  #endregion

  #region IStorageAnnotationGroup
  /// <summary>
  /// Storage annotation group.
  /// </summary>
  public interface IStorageAnnotationGroup : System.IDisposable
  {
    #region Public Methods
    /// <summary>
    /// Makes a new IStorageAnnotation.
    /// </summary>
    /// <param name="name"> The new Annotations name. </param>
    /// <param name="type"> The new Annotations type. </param>
    /// <param name="description"> The new Annotations description. </param>
    /// <param name="val"> The new Annotations value. </param>
    IStorageAnnotation NewAnnotation( string name, string type, string description, string val);
    
    /// <summary>
    /// Loads the annotations from the underlying data source.
    /// </summary>
    void LoadAnnotations();

    /// <summary>
    ///  Saves the annotations to the underlying data source.
    /// </summary>
    /// <param name="ignoreWriteError"> If true, no exception will be thrown. </param>
    void SaveAnnotations( bool ignoreWriteError);

    /// <summary>
    /// Saves the annotations to the underlying data source.
    /// </summary>
    void SaveAnnotations();

    /// <summary>
    /// Opens the underlying medium for disk access.
    /// </summary>
    /// <param name="access"> Disk open access mode. </param>
    string BeginDiskAccess( System.IO.FileAccess access);
    
    /// <summary>
    /// Closes the underlying medium for disk access.
    /// </summary>
    /// <param name="wasModified"> True = Updates the last time written. </param>
    void EndDiskAccess( bool wasModified);
    #endregion
    #region Public properties

    /// <summary>
    /// Gets whether there are any annotations or not.
    /// </summary>
    bool HasAnnotations { get; }

    /// <summary>
    /// Gets the annotation collection.
    /// </summary>
    IStorageAnnotationCollection Annotations { get; }

    /// <summary>
    /// Tries to get an annotation.
    /// </summary>
    /// <param name="name"> Name of the annotation. </param>
    /// <returns> Returns null if not found. </returns>
    IStorageAnnotation GetAnnotation( string name);

    /// <summary>
    /// Gets whether or not any annotations has changed.
    /// </summary>
    bool AnnotationsDirty { get; }

    /// <summary>
    /// Gets the annotations's read only attribute.
    /// </summary>
    bool IsReadOnly { get;}

    #endregion

    #region Public properties (group)

    /// <summary>
    /// Flag indicating if these are annotation groups.
    /// </summary>
    bool IsAnnotationsGroups { get; }

    #region Public Methods

    /// <summary>
    /// Locate an annotation from its name and delete it.
    /// </summary>
    /// <param name="group"> The annotation group. </param>
    /// <param name="name"> The name of the annotation. </param>
    void RemoveAnnotation( int group, string name);

    /// <summary>
    /// Locate an annotation from its name and delete it.
    /// </summary>
    /// <param name="name"> The name of the annotation. </param>
    void RemoveAnnotation( string name);
    
    /// <summary>
    /// Gets an annotation from its name.
    /// Returns null if not found.
    /// </summary>
    /// <param name="group"> The annotation group. </param>
    /// <param name="name"> The name of the annotation. </param>
    IStorageAnnotation GetAnnotation( int group, string name);

    /// <summary>
    /// Makes a new IStorageAnnotation, using default type and description.
    /// </summary>
    /// <param name="group"> The annotation group. </param>
    /// <param name="name"> The new annotations name. </param>
    /// <param name="val"> The new annotations value. </param>
    IStorageAnnotation NewAnnotation( int group, string name, string val);

    /// <summary>
    /// Gets the annotation collection.
    /// </summary>
    /// <param name="group"> The annotation group. </param>
    IStorageAnnotationCollection AnnotationsGroup(int group);

    /// <summary>
    /// Loads the annotation groups from the underlying data source.
    /// </summary>
    void LoadAnnotationsGroups();

    /// <summary>
    /// Saves the annotation groups to the underlying data source.
    /// </summary>
    /// <param name="ignoreWriteError"> If true, no exception will be thrown. </param>
    void SaveAnnotationsGroups(bool ignoreWriteError);

    #endregion

    #endregion
  }
  #endregion
}
