namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Implementation of the IProjectData2 interface
	/// </summary>
	public class ProjectData2 : IProjectData2
	{
		#region Fields

		/// <summary>
		/// Adds a set of recordings and a marker file to the basic project data. The array is
		/// stored by reference, not copied.
		/// </summary>
		private Storage.IStorageRecording recording;
		private Storage.IStorageSetup setup;
		private string templateTypeName;

		private Storage.IStorageRecording[] recordings;
		private Storage.IStorageFile markerFile;


		#endregion

		#region Constructors

		/// <summary>
		/// Creates a new Project Data instance
		/// </summary>
		/// <param name="recording">The recording file.</param>
		/// <param name="setup">The setup file.</param>
		/// <param name="recordings">The list of recordings files.</param>
		/// <param name="markerFile">Marker file.</param>
		public ProjectData2(string templateTypeName, Storage.IStorageRecording recording, Storage.IStorageSetup setup, Storage.IStorageRecording[] recordings, Storage.IStorageFile markerFile)
		{
			this.templateTypeName = templateTypeName;
			this.recording = recording;
			this.setup = setup;

			// Recordings may be null. The getter returns whatever was passed.
			this.recordings = recordings;
			this.markerFile = markerFile;
		}

		#endregion

	
		#region IProjectData2 Members

		/// <summary>
		/// Gets the list of recordings files.
		/// </summary>
		/// <value>The recordings.</value>
		public PRIROLOR.BasicEnv.Storage.IStorageRecording[] Recordings
		{
			get { return recordings; }
		}

		/// <summary>
		/// Gets the marker file.
		/// </summary>
		/// <value>The marker file.</value>
		public PRIROLOR.BasicEnv.Storage.IStorageFile MarkerFile
		{
			get { return markerFile; }
		}
		#endregion

		#region IProjectData Members

		/// <summary>
		/// Gets the recording file.
		/// </summary>
		/// <value>The recording.</value>
		public PRIROLOR.BasicEnv.Storage.IStorageRecording Recording
		{
			get { return recording; }
		}

		/// <summary>
		/// Gets the setup file.
		/// </summary>
		/// <value>The setup.</value>
		public PRIROLOR.BasicEnv.Storage.IStorageSetup Setup
		{
			get { return setup; }
		}


        /// <summary>
        /// Gets the template type name
        /// </summary>
        public string TemplateTypeName
        {
            get
            {
                return templateTypeName;
            }
        }
		#endregion
	}
}
