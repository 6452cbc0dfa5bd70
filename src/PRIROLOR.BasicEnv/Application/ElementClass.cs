/*
 * Lists the kinds of user-interface element that receive a style, numbered without gaps from Form
 * at 0 to Box at 33.
 */
namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Classes of user interface elements that get a style.
	/// </summary>
	public enum ElementClass : int
	{
		Form = 0,
		Frame = 1,
		Status = 2,
		Button = 3,
		Link = 4,
		Spectrum = 5,
		Profile = 6,
		Decay = 7,
		BarGraph = 8,
		DropDown = 9,
		InputPanel = 10,
		MessageBox = 11,
		TreeView = 12,
		Tab = 13,
		ValuePanel = 14,
		ScrollBar = 15,
		Login = 16,
		HelpPanel = 17,
		MiniMsgBox = 18,
		LoggingOverview = 19,
		RoomOverview = 20,
		MeasurementList = 21,
		Table = 22,
		FFTSpectrum = 23,
		cursorSelectionPanel = 24,
		ToolBarPanel = 25,
		CppCameraView = 26,
		MeasurementListMultiColumn = 27,
		DualBarGraph = 28,
		Surface = 29,
		EnhancedBarGraph = 30,
		ToleranceValuePanel = 31,
		SIBarGraph = 32,
		/// <summary>
		/// Box is the highest value, 33, so the enum has 34 members; a class appended after it
		/// would take 34.
		/// </summary>
		Box = 33,
	}
}
