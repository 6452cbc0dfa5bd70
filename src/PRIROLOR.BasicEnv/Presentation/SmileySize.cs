namespace PRIROLOR.BasicEnv.Presentation
{
	/// <summary>
	/// Instructs 3DControl to draw smileys according to values. Size of the smiley.
	/// </summary>
	public enum SmileySize
	{
		/// <summary>
		/// None is zero, so a default value draws no smileys.
		/// </summary>
		None = 0,
		Small = 1,
		Large = 2
	}
}
