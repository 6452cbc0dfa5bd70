namespace PRIROLOR.BasicEnv.Presentation
{
	/// <summary>
	/// Style values that the input panels share.
	/// </summary>
	public class MasterStyles
	{
		/// <summary>
		/// Border of an input control and its keys: a line on every side.
		/// </summary>
		public const BorderStyle ControlBorderStyle = BorderStyle.BorderAll;
	}
}
