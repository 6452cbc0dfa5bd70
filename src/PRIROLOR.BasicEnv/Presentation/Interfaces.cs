/*
 * Declares the contracts that presentation controls expose: a five-sided box whose surfaces carry
 * values and measurement arrays, a colour scale, a cursor, a message box, modal containers and
 * controls, a multi-label strip, and row or column navigation. Only signatures are given;
 * BoxSurface, FieldDirection, Appearence and Direction are enums of this namespace.
 */
using System.Drawing;

namespace PRIROLOR.BasicEnv.Presentation
{
	public interface IBox
	{
		float Width { get; set; }
		float Height { get; set; }
		float Length { get; set; }
		/// <summary>
		/// Surfaces gives all surfaces at once, while Front, Left, Right, Top and Back give them by
		/// side; Active and Selected name a side with the BoxSurface enum rather than a surface
		/// object.
		/// </summary>
		IBoxSurface[] Surfaces { get; }
		IBoxSurface Front { get; }
		IBoxSurface Left { get; }
		IBoxSurface Right { get; }
		IBoxSurface Top { get; }
		IBoxSurface Back { get; }
		BoxSurface Active { get; set; }
		BoxSurface Selected { get; set; }
		bool DrawEnable { get; set; }
		/// <summary>
		/// Sets all three float dimensions in one call, next to the separate Width, Height and
		/// Length properties.
		/// </summary>
		void SetDimensions(float width, float height, float length);
		TotalSurfaceMode TotalSurfaceMode { get; set; }
		short NumberOfDecimals { get; set; }
		short AdjustedNumberOfDecimals { get; }
		void UpdateLayout();
	}

	public interface IBoxSurface
	{
		BoxSurface BoxSurface { get; }
		bool HasData { get; set; }
		bool Excluded { get; set; }
		float Value { get; set; }
		/// <summary>
		/// Sets the value together with a FieldDirection (None, Positive, Negative or Mixed) in one
		/// call.
		/// </summary>
		void ValueAndDirection(float value, FieldDirection direction);
		string Text { get; set; }
		/// <summary>
		/// BackColor and TextColor are write-only.
		/// </summary>
		Color BackColor { set; }
		Color TextColor { set; }
		Smiley Smiley { get; set; }
		short PressureZ { get; set; }
		/// <summary>
		/// Most measurement members come in pairs ending in Z and A, both as single shorts and as
		/// short arrays.
		/// </summary>
		short PressureA { get; set; }
		short[] IntensityZ { get; set; }
		short[] IntensityA { get; set; }
		short[] PIA_Index { get; set; }
		short[] PIZ_Index { get; set; }
		short[] PowerZ { get; set; }
		short[] PowerA { get; set; }
		short[] PressureCPBZ { get; set; }
		short[] PressureCPBA { get; set; }
		short[] IntensityCPBZ { get; set; }
		short[] IntensityCPBA { get; set; }
		short[] PICPB_Index { get; set; }
		short[] PowerCPBZ { get; set; }
		short[] PowerCPBA { get; set; }
		short[] StatusCPB { get; set; }
		short StatusBroadbandA { get; set; }
		short StatusBroadbandZ { get; set; }
		CppExternal.StatusCategory[] StatusValues { get; set; }
		CppExternal.StatusCategory StatusValue { get; set; }
	}

	public interface IColorScale
	{
		bool DrawEnable { get; set; }
	}

	public interface ICursor
	{
		Color FrameColor { set; }
		Color FillColor { set; }
		Appearence Appearence { set; }
	}

	public interface IMessageBox
	{
		int Buttons { get; set; }
	}

	public interface IModalContainer
	{
		/// <summary>
		/// A container exposes its current modal control, which can be cancelled and raises Closing
		/// through the OnClosing delegate.
		/// </summary>
		IModalControl ModalControl { get; }
		bool ScreenLocked { get; }
		bool ScreenAllLocked { get; }
		void UserActionInLock();
	}

	public interface IModalControl
	{
		void Cancel();
		event OnClosing Closing;
	}

	public interface IMultiLabel
	{
		short NumberOfLabels { get; set; }
		/// <summary>
		/// Labels are addressed by a short index, set and read one at a time, and SetActive marks
		/// one of them.
		/// </summary>
		void SetLabel(short index, string label);
		string GetLabel(short index);
		Direction Direction { get; set; }
		Style Style { get; set; }
		short WidthInPixels { get; set; }
		short HeightInPixels { get; set; }
		void SetActive(short index);
		Color ActiveTextColor { set; }
		Color ActiveBackColor { set; }
		void SetLocalizedRowAndColumnLabels(string row, string column);
		bool DrawEnable { get; set; }
	}

	public interface IMulticolumn
	{
		bool MoveRight();
		bool MoveLeft();
	}

	public interface IMultiline
	{
		bool MoveDown();
		bool MoveUp();
		bool IsActiveTop { set; }
		bool IsActiveBottom { set; }
		void Return();
		string GetTextLine(int lineNumber, int position);
	}
}
