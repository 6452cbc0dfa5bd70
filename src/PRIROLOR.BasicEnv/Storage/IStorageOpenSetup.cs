namespace PRIROLOR.BasicEnv.Storage
{
  /// <summary>
  /// Storage open setup.
  /// </summary>
  public interface IStorageOpenSetup : IStorageOpenFile
  {
    #region Public Methods 

    /// <summary>
    /// Configures the setup creation.
    /// </summary>
    void CreateEnd();

    /// <summary>
    /// Adds the groupToAdd.
    /// </summary>
    /// <param name="groupToAdd"> Group to add. </param>
    void AddGroup( IStorageParameterGroup groupToAdd);

    /// <summary>
    /// Reads the setup groups from the setup file.
    /// </summary>
    void ReadFromStorageSetup();

    /// <summary>
    /// Reads the setup groups that added after creation from the setup file.
    /// </summary>
    void ReadFromStorageSetupReadOnlyAddedGroups();

    /// <summary>
    /// Writes the setup groups to the setup file.
    /// </summary>
    void WriteToStorageSetup();
    #endregion

    #region Public properties 

    /// <summary>
    /// Gets the group collection.
    /// </summary>
    System.Collections.ArrayList Groups {get;}
    #endregion

  }
}
