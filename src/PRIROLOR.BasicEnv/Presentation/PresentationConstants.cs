namespace PRIROLOR.BasicEnv.Presentation
{
	/// <summary>
	/// Constants shared by the composite views.
	/// </summary>
	public class PresentationConstants
	{
		/// <summary>
		/// Border of the panels and frames of a view: a line on every side.
		/// </summary>
		public const BorderStyle CppBorder = BorderStyle.BorderAll;
	}
}
