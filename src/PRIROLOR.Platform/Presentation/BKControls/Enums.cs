namespace PRIROLOR.Platform.Presentation.BKControls
{
	/// <summary>
	/// Summary description for Enums.
	/// </summary>

	public enum BKContentAlignment
	{
	
		/// <summary>
		/// These values are explicit, so the numbers stay fixed if the order changes.
		/// </summary>
		TopLeft= 0,

		TopRight = 1,

		TopCenter = 2,

		MiddleLeft= 3,

		MiddleRight= 4,

		MiddleCenter= 5,

	}

	public enum FlatStyle
	{
		Flat= 0,

		Standard= 1,
	}
}
