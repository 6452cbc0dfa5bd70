namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Implementation of the IProjectData interface
	/// </summary>
	public class ProjectData : IProjectData
	{
		#region Fields

		/// <summary>
		/// Immutable holder for one project's recording, setup and template type name.
		/// </summary>
		private Storage.IStorageRecording recording;
		private Storage.IStorageSetup setup;
		private string templateTypeName;
		#endregion

		#region Constructors

		/// <summary>
		/// Creates a new Project Data instance
		/// </summary>
		/// <param name="recording">The recording file</param>
		/// <param name="setup">The setup file</param>
		public ProjectData(string templateTypeName, Storage.IStorageRecording recording, Storage.IStorageSetup setup)
		{
			// Values are stored as given. Null is not checked.
			this.templateTypeName = templateTypeName;
			this.recording = recording;
			this.setup = setup;
		}
		#endregion

		#region Properties		
	
		/// <summary>
		/// Gets the recording file
		/// </summary>
		public virtual Storage.IStorageRecording Recording
		{
			get
			{
				return recording;
			}
		}

		/// <summary>
		/// Gets the setup file
		/// </summary>
		public virtual Storage.IStorageSetup Setup
		{
			get
			{
				return setup;
			}
		}

        /// <summary>
        /// Gets the template type name
        /// </summary>
        public virtual string TemplateTypeName
        {
            get
            {
                return templateTypeName;
            }
        }
 		#endregion
	}
}
