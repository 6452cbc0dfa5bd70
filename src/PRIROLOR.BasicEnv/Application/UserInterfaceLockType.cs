namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Reason why the user interface is locked.
	/// </summary>
	public enum UserInterfaceLockType : int
	{
		/// <summary>
		/// Zero means the user interface is not locked.
		/// </summary>
		None = 0,
		User = 1,
		SoundAnnotationInProgress = 2,
		System = 3,
		External = 4,
	}
}
