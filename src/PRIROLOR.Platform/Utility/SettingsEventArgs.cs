using System;
using System.Runtime.InteropServices;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// Event argument for adding and removing setting 
	/// </summary>
	[Serializable]
	[ComVisible(false)]
	public class SettingsEventArgs : System.EventArgs
	{
		#region State

		// The settings action
		private SettingAction action;
		// The setting type
		private SettingType settingType;
		// The setting source
		private SettingSource settingSource; 
		#endregion


		#region Public Properties

		#region Action
		/// <summary>
		/// The settings action
		/// </summary>
		/// <value> The settings action </value>
		public virtual SettingAction Action
		{
			// All three values are fixed at construction, and there is no Fail flag, so these args
			// only report a change.
			get { return this.action; }
		}
		#endregion
        
		#region SettingType
		/// <summary>
		/// The setting type
		/// </summary>
		/// <value> The setting type </value>
		public virtual SettingType SettingType
		{
			get { return this.settingType; }
		}
		#endregion
        
		#region SettingSource
		/// <summary>
		/// The setting source
		/// </summary>
		/// <value> The setting source </value>
		public virtual SettingSource SettingSource
		{
			get { return this.settingSource; }
		}

		#endregion
        
		#endregion


		#region Constructors

		/// <summary>
		/// Constructs a new SettingsEventArgs object
		/// </summary>
		/// <param name="action"> The SettingAction </param>
		public SettingsEventArgs(SettingAction action, SettingType settingType, SettingSource settingSource) 
		{
			// The enum values are stored unvalidated; undefined values pass through unchanged.
			this.action = action;
			this.settingType = settingType;
			this.settingSource = settingSource;
		}

		#endregion
	}
}
