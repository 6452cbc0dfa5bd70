using System;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Storage
{
  /// <summary>
  /// An interface for a storage parameter group.
  /// </summary>
  public interface IStorageParameterGroup
  {
    #region Properties

    /// <summary>
    /// Gets the GroupId.
    /// </summary>
    int GroupId
    {
      // There is no setter: the id is fixed by the implementing group.
      get;
    }
    
    /// <summary>
    /// Gets the Version.
    /// </summary>
    int Version
    {
      // The file's group version is passed to BytesToParameters separately, so data written under
      // another version can still be read.
      get;
      set;
    }
    
    /// <summary>
    /// Gets the Parameter collection.
    /// </summary>
    IParameterCollection Parameters
    {
      // Only the collection reference is read-only. Its parameters are linked through ConnectTo
      // and DisconnectFrom.
      get;
    }

    /// <summary>
    /// Connects the group to a group of parameters.
    /// </summary>
    /// <param name="collectionToConnectTo"> Collection to connect to. </param>
    void ConnectTo(IParameterCollection collectionToConnectTo);

    /// <summary>
    /// Disconnects the group from a group of parameters.
    /// </summary>
    /// <param name="collection"> Collection to disconnect from. </param>
    void DisconnectFrom(IParameterCollection collection);
    #endregion
    #region Public Methods 

    /// <summary>
    /// Converts parameters to bytes.
    /// </summary>
    /// <param name="byteRepresentations"> Byte representations. </param>
    /// <return>
    /// Returns the parameter group length
    /// </return>
    int ParametersToBytes( out byte[][] byteRepresentations);

    /// <summary>
    /// Converts bytes to parameters.
    /// </summary>
    /// <param name="byteRepresentation"> Byte representation. </param>
    /// <param name="length"> Length. </param>
    /// <param name="groupVersionInFile"> The group version in the file. </param>
    void BytesToParameters( byte[] byteRepresentation, int length, int groupVersionInFile);
    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the GroupRead property.
    /// </summary>
    bool GroupRead
    {
      get;
      set;
    }
    #endregion
  }
}
