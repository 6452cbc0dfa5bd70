namespace PRIROLOR.BasicEnv.Presentation
{
	/// <summary>
	/// Enumerations shared by the composite views.
	/// </summary>
	public class Enums
	{
		/// <summary>
		/// Direction of a cursor key: UP moves to the next line, DOWN to the previous one.
		/// </summary>
		public enum HardKeyDirection
		{
			UP,
			DOWN
		}
	}
}
