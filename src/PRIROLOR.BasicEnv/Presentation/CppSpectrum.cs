/*
 * Wraps the native spectrum control created under the class name BasicEnvCppSpectrum. The
 * constructors create it under hWndParent and then call InitializeInput. Every later member passes
 * cppControl to one CppExternal function and throws InvalidOperationException when that returns
 * zero. Graph data, curves, lines, tones and serial-measurement icons are pushed as arrays, while
 * the cursor and the line lookup read values back through out parameters.
 */
namespace PRIROLOR.BasicEnv.Presentation
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	public class CppSpectrum : CppControl
	{
		public CppSpectrum(Form parent) : base(parent) 
		{
			if (CppExternal.CppCreateControl(hWndParent, "BasicEnvCppSpectrum", out cppControl) == 0)
				throw new InvalidOperationException("Could not create C++ spectrum control");
			
			InitializeInput();
		}


		public CppSpectrum(CppControl parent) : base(parent) 
		{
			if (CppExternal.CppCreateControl(hWndParent, "BasicEnvCppSpectrum", out cppControl) == 0)
				throw new InvalidOperationException("Could not create C++ spectrum control");
			
			InitializeInput();
		}

		/// <summary>
		/// The graph data and its broadband values go to the graph numbered graphNumber in one
		/// call.
		/// </summary>
		public void SetGraph(int[] graph, int[] broadBands, int graphNumber)
		{
			if (CppExternal.CppSetGraph(cppControl, graph, broadBands, graphNumber) == 0)
				throw new InvalidOperationException("Could not set graph of C++ CppSpectrum control");
		}

		/// <summary>
		/// This overload also sends per-value and per-broadband direction flags, routed to
		/// CppSetGraphSI instead of CppSetGraph.
		/// </summary>
		public void SetGraph(int[] graph, int[] broadBands, bool[] directionValues, bool[] bbDirections, int graphNumber){
			if (CppExternal.CppSetGraphSI(cppControl, graph, broadBands, directionValues, bbDirections, graphNumber) == 0)
				throw new InvalidOperationException("Could not set graph of C++ CppSpectrum control");
		}

		/// <summary>
		/// The length is passed as given and is not checked against the array here.
		/// </summary>
		public void SetSerialMeasureIcons(short[] hasSerialMeasureIcon, int length){
			string garbage = "s";
			if (CppExternal.CppSetSerialMeasureIcons(cppControl, hasSerialMeasureIcon, length, garbage) == 0){
				throw new InvalidOperationException("Could not set serial measurement icons of C++ CppSpectrum control");
			}
		}

		/// <summary>
		/// Clears one graph by number through the same CppResetGraph used by the profile controls'
		/// ResetGraph.
		/// </summary>
		public void ReSetGraph(int graphNumber){
			if (CppExternal.CppResetGraph(cppControl, graphNumber) == 0)
				throw new InvalidOperationException("Could not reset graph of C++ CppSpectrum control");
		}

		public int Cursor 
		{
			get
			{
				int retValue;
				if (CppExternal.CppGetCursor(cppControl, out retValue) == 0)
					throw new InvalidOperationException("Could not get cursor of C++ CppSpectrum control");

				return retValue;
			}
			set
			{
				if (CppExternal.CppSetCursor(cppControl, value) == 0)
					throw new InvalidOperationException("Could not set cursor of C++ CppSpectrum control");
			}
		}

		public bool ActiveCursor
		{
			set
			{
				if (CppExternal.CppSetActiveCursor(cppControl, value) == 0)
					throw new InvalidOperationException("Could not set active cursor of C++ CppSpectrum control");
			}

		}

		public void SetGraphColor(int graph, Color color)
		{
			// The 0xffffff mask drops alpha, so only RGB is sent; for example, Color.Blue becomes
			// 0x0000FF.
			if (CppExternal.CppSetGraphColor(cppControl, graph, color.ToArgb() & 0xffffff) == 0)
				throw new InvalidOperationException("Could not set graph color of C++ CppSpectrum control");
		}

		public override void SetGraphColors(Color[] colors)
		{
			for (int i = 0; i < colors.Length; i++)
			{
				SetGraphColor(i, colors[i]);
			}
		}

		public void ReDraw()
		{
			if (CppExternal.CppRedraw(cppControl) == 0)
				throw new InvalidOperationException("Could not perform redraw of C++ CppSpectrum control");
		}

		public void SetDrawCurve(bool enableCurve, int[] graph, int[] visibleValue, int graphNumber)
		{
			// enableCurve travels with the data in the same call, so switching the curve on or off
			// also resends graph and visibleValue.
			if (CppExternal.CppSetDrawCurve(cppControl, enableCurve, graph, visibleValue, graphNumber) == 0)
				throw new InvalidOperationException("Could not set DrawCurve of C++ CppSpectrum control");
		}
		/// <summary>
		/// This works like SetDrawCurve with upper and lower limit curves added. ResetNoiseCurve
		/// below takes no graph number.
		/// </summary>
		public void SetDrawCurveNoise(bool enableCurve, int[] graph, int[] upperLimitCurve, int[] lowerLimitCurve, int[] visibleValue, int graphNumber)
		{
			if (CppExternal.CppSetDrawCurveNoise(cppControl, enableCurve, graph, upperLimitCurve, lowerLimitCurve, visibleValue, graphNumber) == 0)
				throw new InvalidOperationException("Could not set DrawCurveNoise of C++ CppSpectrum control");
		}
		public void ResetNoiseCurve()
		{
			if (CppExternal.CppResetNoiseCurve(cppControl) == 0)
				throw new InvalidOperationException("Could not call ResetNoiseCurve of C++ CppSpectrum control");
		}

		/// <summary>
		/// All three counts are set together in one call.
		/// </summary>
		public void SetLines(int spectrumLines, int lineSpacing, int broadbandLines)
		{
			if (CppExternal.CppSetLines(cppControl, spectrumLines, lineSpacing, broadbandLines) == 0)
				throw new InvalidOperationException("Could not set lines of C++ CppSpectrum control");
		}
		
		/// <summary>
		/// The native control answers for the given position through the out parameter, which is
		/// returned only after a nonzero result.
		/// </summary>
		public int GetLine(int position)
		{
			int retValue;
			if (CppExternal.CppGetLine(cppControl, position, out retValue) == 0)
				throw new InvalidOperationException("Could not get line of C++ CppSpectrum control");

			return retValue;
		}
		
		/// <summary>
		/// Unlike the other members, this goes through DllCppSetNumberOfTones and passes the array
		/// without a length.
		/// </summary>
		public void SetNumberOfTones(short[] toneResult){
			if (CppExternal.DllCppSetNumberOfTones(cppControl, toneResult) == 0)
				throw new InvalidOperationException("Could not get line of C++ CppSpectrum control");
		}
		
		public override void PerformClick () {}
	}
}
