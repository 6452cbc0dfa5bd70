namespace PRIROLOR.BasicEnv.Application {
  using System;

  using PRIROLOR.BasicEnv.Hardware;

  ///<summary>
  /// OutputsEnhancedLogging saveguards existing compatibility for clients.
  /// OutputsEnhancedLogging derives from OutputsLogging.
  ///</summary>
  public class OutputsEnhancedLogging : OutputsLogging {

    #region private variables
    bool disposed = false;
    bool initialize = true;
    #endregion

    #region constructor
    ///<summary>
    /// Default constructor.
    ///</summary>
    public OutputsEnhancedLogging() {
    } // OutputsEnhancedLogging constructor
    #endregion
      
    #region public methods
    ///<summary>
    /// Initialize the OutputsData.
    ///</summary>
    internal override void Initialize() {
        base.Initialize();
        // The base class is initialized on every call; the flag only guards this class's own
        // one-time work, so any later call returns here.
        if (!initialize) return;
        initialize = false;
    } // Initialize
    #endregion

    #region destructor
    /// <summary>
    /// The finalizer passes false, so only the base cleanup runs on this path and the disposed flag
    /// stays unchanged.
    /// </summary>
    ~OutputsEnhancedLogging() {
      Dispose(false);
    } // destructor
    #endregion

    #region overrides
    ///<summary>
    /// Cleanup all associated objects.
    ///</summary>
    public override void Dispose() {
      // Suppressing finalization first means a Dispose(false) from the finalizer never follows
      // this explicit Dispose(true).
      GC.SuppressFinalize(this);
      Dispose(true);
    } // Dispose

    ///<summary>
    /// Cleanup all associated objects.
    ///</summary>
    ///<param name="disposing">true if disposing.</param>
    protected override void Dispose(bool disposing) {
      // Base cleanup runs first, on both the explicit and the finalizer path.
      base.Dispose(disposing);
      if (disposing) {
        disposed = true;
      }    
      
    } // Dispose
    #endregion
  } // class OutputsEnhancedLogging
} // namespace PRIROLOR.BasicEnv.Application
