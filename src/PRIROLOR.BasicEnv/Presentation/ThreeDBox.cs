/*
 * Declares the enums shared by the presentation controls, such as box sides, field kinds and
 * directions, colour schemes, border flags and text alignment.
 */
using System.Windows.Forms;

namespace PRIROLOR.BasicEnv.Presentation
{
	#region Enumerated types
	/// <summary>
	/// Undefined is -1, outside the 0 to 4 range used by the five sides.
	/// </summary>
	public enum BoxSurface {
		Undefined = -1,
		Front = 0, 
		Left = 1, 
		Back = 2, 
		Right =3,
		Top = 4
	}
	public enum FieldType 
	{
		None=0,
		Scalar=1,
		Gradient=2
	}
	public enum FieldDirection   
	{
		None=0,
		Positive=1,
		Negative=2,
		Mixed=3
	}

	public enum AutoScale
	{
		Off=0,
		Always=1
	}
	public enum Appearence
	{
		Undefined=0,
		Transparent=1,
		Blended=2,
		Opaque=3
	}
	public enum DynamicRange 
	{
		Undefined=0,
		OneDB,
		TwoDB,
		FiveDB,
		TenDB,
		TwentyDB,
		FourtyDB,
		SixtyDB,
		EightyDB,
		HundredDB
	}
	public enum ColorScheme 
	{
		Indoor=0,
		Night=1,
		Outdoor=2,
		Alhambra=3,
		Arcade=4,
		/// <summary>
		/// Count is 5, the number of schemes declared before it.
		/// </summary>
		Count=5
	}
	public enum ColorScaleScheme
	{
		None=0,
		MultiColor=1,
		RedBlue=2,
		BlueRed=3
	}
	/// <summary>
	/// Left, right, top and bottom are single bits that can be combined; BorderAll is 65535, all
	/// low 16 bits set, so it covers each of them.
	/// </summary>
	public enum BorderStyle
	{
		BorderNone=0,
		BorderLeft=1,
		BorderRight=2,
		BorderTop=4,
		BorderBottom=8,
		BorderAll=65535
	}
	public enum CppTextAlign
	{
		BottomCenter=0,
		BottomLeft=1,
		BottomRight=2,
		MiddleCenter=3,
		MiddleLeft=4,
		MiddleRight=5,
		TopCenter=6,
		TopLeft=7,
		TopRight=8
	}
	public enum Direction
	{
		Undefined=0,
		Horizontal=1,
		Vertical=2
	}
	public enum FormatType
	{
		Eng=1,
		Sci=2,
		Fix=3
	}
	#endregion
}
