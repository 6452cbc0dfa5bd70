/*
 * Wraps a native C++ spectrum control in a .NET class. Each constructor asks CppExternal to create
 * the control under the parent window handle and keeps the returned handle in cppControl. Every
 * method or property after that passes this handle to exactly one CppExternal call. A zero return
 * from any of these calls becomes an InvalidOperationException, so callers see a failure as an
 * exception rather than as a status code. The file also declares an EventArgs subclass that
 * carries an operation string.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace PRIROLOR.BasicEnv.Presentation
{
	public class CppFFTSpectrum : CppControl
	{
		public CppFFTSpectrum(Form parent)
			: base(parent)
		{
			// The native control must exist before InitializeInput runs. If creation returns zero,
			// the constructor throws and InitializeInput is never reached.
			if (CppExternal.CppCreateControl(hWndParent, "BasicEnvCppFFTSpectrum", out cppControl) == 0)
				throw new InvalidOperationException("Could not create C++ FFT spectrum control");
			InitializeInput();
		}

		/// <summary>
		/// Follows the same creation sequence as the Form overload; only the parent passed to the
		/// base constructor differs.
		/// </summary>
		public CppFFTSpectrum(CppControl parent)
			: base(parent)
		{
			if (CppExternal.CppCreateControl(hWndParent, "BasicEnvCppFFTSpectrum", out cppControl) == 0)
				throw new InvalidOperationException("Could not create C++ FFT spectrum control");
			InitializeInput();
		}

		public void SetGraph(short[] graph, byte graphNumber)
		{
			if (CppExternal.CppSetFFTGraph(cppControl, graph, graphNumber) == 0)
				throw new InvalidOperationException("Could not set graph of C++ CppFFTSpectrum control");
		}

		public void EnableDisableDrawingOfToleranceWindows(bool enable)
		{
			if (CppExternal.CppEnableDisableDrawingOfToleranceWindows(cppControl, enable) == 0)
				throw new InvalidOperationException("Could not enable disable draw of C++ CppFFTSpectrum control");
		}

		public void DrawCursor(bool isMainCursorOn, short position)
		{
			if (CppExternal.CppDrawCursor(cppControl, isMainCursorOn, position) == 0)
				throw new InvalidOperationException("Could not set cursor of C++ CppFFTSpectrum control");
		}

		public void DrawTones(short[] tonePixelPosition, int toneCount, bool isToneOn)
		{
			if (CppExternal.CppDrawTones(cppControl, tonePixelPosition, toneCount, isToneOn) == 0)
				throw new InvalidOperationException("Could not set Tones of C++ CppFFTSpectrum control");
		}

		public void DrawCriticalBandLine(short cbStart, short cbEnd, short cbLevel)
		{
			if (CppExternal.CppDrawCriticalBand(cppControl, cbStart, cbEnd, cbLevel) == 0)
				throw new InvalidOperationException("Could not draw critical band line for the selected tone");
		}

		/// <summary>
		/// Overloads DrawCursor by taking an array of positions, which goes to a separate native
		/// entry point instead of the single-position call.
		/// </summary>
		public void DrawCursor(short[] positions)
		{
			if (CppExternal.CppDrawMultipleCursors(cppControl, positions) == 0)
				throw new InvalidOperationException("Could not set cursor of C++ CppFFTSpectrum control");
		}

		public void DrawToleranceWindow(short windowIndex, bool windowOn, short windowStartX, short windowStartY, short windowEndX, short windowEndY, string windowCaption)
		{
			if (CppExternal.CppDrawToleranceWindow(cppControl, windowIndex, windowOn, windowStartX,
												   windowStartY, windowEndX, windowEndY, windowCaption) == 0)
				throw new InvalidOperationException("Could not set tolerance window of C++ CppFFTSpectrum control");
		}

		public void ResetToleranceWindows()
		{
			if (CppExternal.CppResetToleranceWindows(cppControl) == 0)
				throw new InvalidOperationException("Could not reset tolerance window of C++ CppFFTSpectrum control");
		}

		/// <summary>
		/// Write-only property; true is passed as a fixed second argument, and the assigned value
		/// follows it.
		/// </summary>
		public bool ActiveMainCursor
		{
			set
			{
				if (CppExternal.CppSetActiveFFTCursor(cppControl, true, value) == 0)
					throw new InvalidOperationException("Could not set main cursor active of C++ CppFFTSpectrum control");
			}
		}

		public bool ResetAuxillaryCursor
		{
			set
			{
				if (CppExternal.CppResetFFTAuxCursor(cppControl, value) == 0)
					throw new InvalidOperationException("Could not set auxiliary cursor of C++ CppFFTSpectrum control");
			}
		}

		public void SetGraphColor(int graph, Color color)
		{
			// ToArgb puts alpha in the top byte, and the mask clears it so only the RGB bits reach
			// the native side. For example, opaque red 0xFFFF0000 is sent as 0x00FF0000.
			if (CppExternal.CppSetGraphColor(cppControl, graph, color.ToArgb() & 0x00FFFFFF) == 0)
				throw new InvalidOperationException("Could not set graph color of C++ CppFFTSpectrum control");
		}

		public override void SetGraphColors(Color[] colors)
		{
			// The array index is used as the graph number, so colors[0] goes to graph 0. An empty
			// array changes nothing. If one call throws, the graphs before it keep their new
			// colors.
			for (int i = 0; i < colors.Length; i++)
				SetGraphColor(i, colors[i]);
		}

		public void DisplayStylusDragLine(short x1, short y1, short x2, short y, bool firstDraw)
		{
			if (CppExternal.CppDisplayStylusDragLine(cppControl, x1, y1, x2, y, firstDraw) == 0)
				throw new InvalidOperationException("Could not draw line on stylus drag of C++ CppFFTSpectrum control");
		}

		public void ClearStylusDragLine(short x1, short y1, short x2, short y2)
		{
			if (CppExternal.CppClearStylusDragLine(cppControl, x1, y1, x2, y2) == 0)
				throw new InvalidOperationException("Could not clear line on stylus drag of C++ CppFFTSpectrum control");
		}

		public float DisplayResolution
		{
			set
			{
				// Single and float name the same type, so the value is passed on unchanged.
				Single fl = value;
				if (CppExternal.CppCalculateWidth(cppControl, fl) == 0)
					throw new InvalidOperationException("Could not calculate spectrum line width");
			}
		}

		public int MainCursor
		{
			get
			{
				int pos;
				if (CppExternal.CppGetMainCursor(cppControl, out pos) == 0)
					throw new InvalidOperationException("Could not get cursor of C++ CppSpectrum control");

				return pos;
			}
		}

		public int[] AuxillaryCursor
		{
			get
			{
				// The native call fills this buffer, which the caller allocates with ten slots.
				// Each read of the property returns a new array.
				int[] auxCursor = new int[10];
				if (CppExternal.CppGetFFTAuxCursor(cppControl, auxCursor) == 0)
					throw new InvalidOperationException("Could not get cursor of C++ CppSpectrum control");

				return auxCursor;
			}
		}
	}

	public class ExpandCompressArgs : EventArgs
	{
		/// <summary>
		/// Set only by the constructor and read through GetOperation, so the value is fixed for
		/// each instance.
		/// </summary>
		private string operation;

		//ctor
		public ExpandCompressArgs(string operation)
		{
			this.operation = operation;
		}

		public string GetOperation()
		{
			return operation;
		}
	}
}
