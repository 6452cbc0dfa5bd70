namespace PRIROLOR.Platform.Utility
{
	#region Using Directives
	using System;
	using System.Runtime.InteropServices;
	#endregion
	
	/// <summary>
	/// The EventsArgs-derived class passed as parameters to an IParameter Setting Change events
	/// </summary>
	[Serializable]
	[Guid("84C32B19-B6A1-4023-A605-A9E26A7DF91B")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComVisible(true)]
	public class ParameterSettingBeforeChangeEventArgs : ParameterBeforeChangeEventArgs, COM.IParameterBeforeChangeEventArgsCOM
	{
		#region State

		/// <summary>
		/// Fail and NewValue are inherited from ParameterBeforeChangeEventArgs, so a handler can
		/// veto a settings change here.
		/// </summary>
		private ParameterSettingChange	partSetting;  // The part of the IParameter which is being changed

		#endregion


		#region Constructor

		/// <summary>
		/// Constructs a new ParameterSettingBeforeChangeEventArgs object
		/// </summary>
		/// <param name="part"> The part of an IParameter which is being changed </param>
		/// <param name="newValue"> The new value of the IParameter </param>
		/// <param name="fail"> Whether to veto the change </param>
		/// <param name="partSetting"> The part of the IParameter Setting which has been changed </param>
		public ParameterSettingBeforeChangeEventArgs(ParameterChange part, object newValue, bool fail, ParameterSettingChange partSetting) : base(part, newValue, fail)
		{
			// Only the setting part is added; the veto state and new value live in the base.
			this.partSetting = partSetting;
		}
		
		#endregion
		

		#region Properties

		/// <summary>
		/// The part of an IParameter setting which allows a change
		/// </summary>
		/// <value>The PartsSettingChange value of the IParameter being changed</value>
		public virtual ParameterSettingChange PartSetting
		{
			// Fixed at construction; Fail remains the only member a handler can change.
			get { return this.partSetting; }
		}
		#endregion
	}
}
