using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// The EventArgs-derived class passed as parameters to IParameter ParameterSettingChange events
	/// </summary>
	[Serializable]
	[Guid("988786C0-EDFD-493f-8B84-056E2658EF72")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComVisible(true)]
	public class ParameterSettingEventArgs : ParameterEventArgs, PRIROLOR.Platform.Utility.COM.IParameterEventArgsCOM
	{
		#region State

		/// <summary>
		/// The setting part is added to the base part; the base NewValue stays null.
		/// </summary>
		private ParameterSettingChange			partSetting;		// The part of the Parameter which is being changed

		#endregion


		#region Constructor

		/// <summary>
		/// Constructs a ParameterSettingEventArgs object
		/// </summary>
		/// <param name="part"> The part of an IParameter which is being changed </param>
		public ParameterSettingEventArgs(ParameterChange part, ParameterSettingChange partSetting) : base(part)
		{
			// No validation is done on partSetting; any enum value, including undefined ones, is
			// kept.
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
			// Read-only; the vetoable counterpart is ParameterSettingBeforeChangeEventArgs.
			get { return this.partSetting; }
		}
		#endregion
	}
}
