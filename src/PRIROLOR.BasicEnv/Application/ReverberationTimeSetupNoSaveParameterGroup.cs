// [End4]
using System;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Holds parameters the user can change. Parameters are not auto-saved by Front-end. This means that Model has to save and load.
	/// </summary>
	public class ReverberationTimeSetupNoSaveParameterGroup : ModelParameterGroup, global::System.IDisposable
	{
		// View layer uses these names so that it knows which parameter is which
		/// <summary>
		/// Measurement position index (selected)
		/// </summary>
		public const string RelationSelectorName = "RelationSelector";
		/// <summary>
		/// View mode on screen, normal or table view
		/// </summary>
		public const string ViewModeName = "ViewMode";
		/// <summary>
		/// Source position index (selected)
		/// </summary>
		public const string FrequencySelectorName = "FrequencySelector";
		/// <summary>
		/// Currently open project
		/// </summary>
		public const string WorkingProjectName = "WorkingProject";
        /// <summary>
        /// Control locked for positions
        /// </summary>
        public const string RelationLockedName = "RelationLocked";
        /// <summary>
        /// Control selected rt parameter
        /// </summary>
        public const string SelectedRTParameterName = "SelectedRTParameter";
        /// <summary>
        /// Control selected rt reference parameter
        /// </summary>
        public const string SelectedRTRefParameterName = "SelectedRTRefParameter";
        /// <summary>
        /// Acquired RT-Data for display
        /// </summary>
        public const string RTDataAvailableName = "RTDataAvailable";
        #region IDisposable Members

        /// <summary>
        /// Release all unmanaged objects
        /// </summary>
        /// <param name="disposing">True if disposing finalizer</param>
        protected override void Dispose(bool disposing)
        {
            // Only forwards to the base class; the group holds no resources of its own to release.
            base.Dispose(disposing);
        }

        #endregion

        readonly object[] booleanList = new object[] { false, true };

        /// <summary>
		/// Constructor
		/// </summary>
		/// <param name="lm">Localization manager. Each parameter group is annotated by name of parameter</param>
        public ReverberationTimeSetupNoSaveParameterGroup(ILocalizationManager lm)
            : base(lm)
		{
			// GroupId and Version are both -1 because nothing in this group is saved, so there is
			// no stored setup to match or upgrade.
			GroupId = -1;
			Version = -1;

			IParameter p = null;

            // A single empty entry is the allowed-value list for the position selector.
            string[] empty = new string[] {""};
            p = ParameterFactory.CreateScalarParameter(RelationSelectorName, ParameterDataType.String, empty);
            Parameters.Add(p);
            lm.Localize(p, p.Name);

            p = ParameterFactory.CreateScalarParameter(ViewModeName, ParameterDataType.Enum, new object[] { ViewMode.Map, ViewMode.Table });
            lm.Localize(p, p.Name);
            Parameters.Add(p);
            p.DefaultValue = ViewMode.Map;

            // The frequency selector offers the same list as the generator setup and defaults to
            // its first entry, so that list must never be empty.
            p = ParameterFactory.CreateScalarParameter(FrequencySelectorName, ParameterDataType.String, GeneratorSetupParameterGroup.FrequencyList);
            lm.Localize(p, p.Name);
            Parameters.Add(p);
            p.DefaultValue = GeneratorSetupParameterGroup.FrequencyList[0];

            // The working project is created through CreateParameter rather than
            // CreateScalarParameter and is not localized, so it has no display name.
            p = ParameterFactory.CreateParameter(WorkingProjectName, ParameterDataType.Object, 0, true);
            Parameters.Add(p);

            // The value is set directly as well as passed to the factory, so the lock starts off
            // whatever the factory does with its argument.
            p = ParameterFactory.CreateScalarParameter(RelationLockedName, ParameterDataType.Boolean, false);
            p.ValueBoolean = false;
            Parameters.Add(p);
            
            // Both RT selectors use rtRefParamNames as their list, including the plain RT
            // parameter, and both start on its first entry.
            p = ParameterFactory.CreateScalarParameter(SelectedRTParameterName, ParameterDataType.String, ReverberationTimeSetupParameterGroup.rtRefParamNames);
            Parameters.Add(p);
            p.DefaultValue = ReverberationTimeSetupParameterGroup.rtRefParamNames[0];

            p = ParameterFactory.CreateScalarParameter(SelectedRTRefParameterName, ParameterDataType.String, ReverberationTimeSetupParameterGroup.rtRefParamNames);
            Parameters.Add(p);
            p.DefaultValue = ReverberationTimeSetupParameterGroup.rtRefParamNames[0];

            p = ParameterFactory.CreateScalarParameter(RTDataAvailableName, ParameterDataType.Boolean, false);
            p.ValueBoolean = false;
            // AlwaysUpdate is set only on the data-available flag, so writing false again after
            // false still reaches the view.
            p.AlwaysUpdate = true;
            Parameters.Add(p);
		}

		/// <summary>
		/// Not used here as nothing saved in here
		/// </summary>
		/// <param name="savedVersion">Saved version</param>
		protected override void SetupLoaded(int savedVersion)
		{
		}

		/// <summary>
		/// Destructor
		/// </summary>
		~ReverberationTimeSetupNoSaveParameterGroup()
		{
			// The finalizer passes false so the base class releases only what it owns without
			// touching other managed objects.
			Dispose(false);
		}
	}
}
