using System.Drawing;
using System.Windows.Forms;



namespace PRIROLOR.BasicEnv.Presentation
{
	#region enum SegmentState
	/// <summary>
	/// These are the possible segment states.
	/// </summary>
	public enum SegmentState : int
	{
		/// <summary>
		/// Unmeasured.
		/// </summary>
		Unmeasured = 0,
		/// <summary>
		/// Measuring.
		/// </summary>
		Measuring = 1,
		/// <summary>
		/// Measured.
		/// </summary>
		Measured = 2,
		/// <summary>
		/// Saved.
		/// </summary>
		Saved = 3,
		/// <summary>
		/// Active.
		/// </summary>
		Active = 4,
		/// <summary>
		/// Excluded.
		/// </summary>
		Excluded = 5
	}
	#endregion // enum SegmentState


	#region enum ToolBarSelection
	/// <summary>
	/// These are the possible tool bar selections.
	/// </summary>
	public enum ToolBarSelection : int
	{
		/// <summary>
		/// Undefined selection.
		/// </summary>
		Undefined = 0,
		/// <summary>
		/// LeftTop.
		/// </summary>
		LeftTop = 1,
		/// <summary>
		/// RightBottom.
		/// </summary>
		RightBottom = 2,
		/// <summary>
		/// CursorLeft.
		/// </summary>
		CursorLeft = 3,
		/// <summary>
		/// CursorRight.
		/// </summary>
		CursorRight = 4,
		/// <summary>
		/// CursorUp.
		/// </summary>
		CursorUp = 5,
		/// <summary>
		/// CursorDown.
		/// </summary>
		CursorDown = 6,		
		/// <summary>
		/// SaveImage.
		/// </summary>
		SaveImage = 7,		
		/// <summary>
		/// Reject.
		/// </summary>
		RejectImage = 8
	}
	#endregion // ToolBarSelection


	#region struct Colors
	/// <summary>The struct for the colors of one surface graph in the system.
	/// </summary>
	public struct Colors
	{
		/// <summary>
		/// Colour of the graph background. It is the one field that has no matching SegmentState.
		/// </summary>
		public Color back;
		/// <summary>
		/// The fields from unmeasured to excluded follow SegmentState in order, values 0 to 5. Keep
		/// them aligned when a state is added.
		/// </summary>
		public Color unmeasured;
		public Color measuring;
		public Color measured;
		public Color saved;
		public Color active;
		public Color excluded;
	}
	#endregion // Colors

}
