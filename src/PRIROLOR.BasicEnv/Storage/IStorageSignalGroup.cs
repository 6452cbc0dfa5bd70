using System;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;


namespace PRIROLOR.BasicEnv.Storage
{
  /// <summary>
  /// Storage signal group.
  /// </summary>
  [Capability("Modify", false)]
  [Capability("Seek", false)]
  public interface IStorageSignalGroup : ISignalGroup, ICapability, System.IDisposable
  {
    #region Public Methods

    /// <summary>
    /// Opens the signal group.
    /// </summary>
    void Open();

    /// <summary>
    /// Creates the signal group.
    /// </summary>
    void Create();

    /// <summary>
    /// Closes the signal group.
    /// </summary>
    void Close();

    /// <summary>
    /// Reads signal group.
    /// </summary>
    /// <param name="ptrs"> Pointers. </param>
    /// <param name="count"> Count. </param>
    int Read(IntPtr[] ptrs, int count);
    
    /// <summary>
    /// Writes signal group.
    /// </summary>
    /// <param name="ptrs"> Pointers. </param>
    /// <param name="count"> Count. </param>
    void Write(IntPtr[] ptrs, int count);

    #endregion

    #region Public properties

    /// <summary>
    /// Gets the open recording.
    /// </summary>
    IStorageOpenRecording OpenRecording { get;}

    /// <summary>
    /// Gets or sets the maximum number of records.
    /// </summary>
    int MaxNumberOfRecords { get; set; }

    /// <summary>
    /// Gets the Eof property, which indicates if the end of the 
    /// signal group has been reached.
    /// </summary>
    /// <value>True if the end has been reached, otherwise false. </value>
    bool Eof { get;}

    /// <summary>
    /// Creates a signal.
    /// </summary>
    /// <param name="name"> Name of the signal. </param>
    IStorageSignal CreateSignal( String name);

    /// <summary>
    /// Gets a signal.
    /// </summary>
    /// <param name="name"> Name of the signal. </param>
    IStorageSignal GetSignal( String name);

    /// <summary>
    /// Gets and sets the data type for the signal group.
    /// </summary>
    DataType DataType
    {
      // DiskSignalGroup rejects changes once locked with InvalidOperationException. Its byte
      // counts per sample are derived from this type.
      get;
      set;
    }

    /// <summary>
    /// Gets and sets the dimensions for the signal group.
    /// </summary>
    int[] Dimensions
    {
      // In DiskSignalGroup, an empty array means scalar samples. Null is stored as empty, and the
      // array is cloned on set.
      get;
      set;
    }

    /// <summary>
    /// Gets and sets the name for the signal group.
    /// </summary>
    new string Name
    {
      // The new modifier adds a setter. In DiskSignalGroup the name also decides the data file
      // name.
      get;
      set;
    }
    #endregion

  }
}
