namespace PRIROLOR.BasicEnv.Storage
{
  /// <summary>
  /// Singleton.
  /// </summary>
  public interface IStorageManager
  {
    #region Public Methods 

    /// <summary>
    /// Gets a media.
    /// </summary>
    /// <param name="name"> Name of the media.</param>
    IStorageMedia GetMedia(string name);
    
    /// <summary>
    /// Registers a media by name.
    /// </summary>
    /// <param name="name"> Name of the media.</param>
    /// <param name="qualifiedTypeName"> Type of the media. </param>
    void RegisterMedia( string name, string qualifiedTypeName);

    /// <summary>
    /// Unregisters a media by name.
    /// </summary>
    /// <param name="name"> Name of the media.</param>
    void UnregisterMedia( string name);
    #endregion

    #region Public properties 

    /// <summary>
    /// Gets a media collection.
    /// </summary>
    IStorageMediaCollection Medias { get;}
    #endregion
  }
}
