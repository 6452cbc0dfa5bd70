namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// The supported annotation types
	/// </summary>
	public enum PersistentDataAnnotationType : int
	{
        /// <summary>
        /// Unknown annotation
        /// </summary>
        None = -1,
        /// <summary>
		/// Sound annotation
		/// </summary>
		Sound = 0,
		/// <summary>
		/// Text annotation
		/// </summary>
		Text = 1,
        /// <summary>
        /// Sound recording
        /// </summary>
        SoundRec = 2,
        /// <summary>
		/// Image annotation
		/// </summary>
		Image = 3,
        /// <summary>
        /// User defined annotation
        /// </summary>
        UserDefined = 4,
        /// <summary>
        /// Thumbnail annotation
        /// </summary>
        Thumbnail = 5,
        /// <summary>
        /// Event annotation of a logging
        /// </summary>
        Event = 6,
        /// <summary>
        /// Automatic 5 second annotation of a logging
        /// </summary>
        Auto5Secs = 7,
        /// <summary>
        /// Automatic 10 second annotation of a logging
        /// </summary>
        Auto10Secs = 8,
        /// <summary>
        /// Automatic 20 second annotation of a logging
        /// </summary>
        Auto20Secs = 9
	}
}
