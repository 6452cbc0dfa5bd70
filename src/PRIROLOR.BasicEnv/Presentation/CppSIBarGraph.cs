/*
 * Wraps the native SI bar graph control created under the class name BasicEnvCppSIBarGraph. The
 * constructors create the native control before calling InitializeInput. Every member forwards to
 * CppExternal with cppControl and converts a zero return into an InvalidOperationException.
 */
namespace PRIROLOR.BasicEnv.Presentation
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	public class CppSIBarGraph : CppControl
	{
		public CppSIBarGraph(Form parent) : base(parent) 
		{
			if (CppExternal.CppCreateControl(hWndParent, "BasicEnvCppSIBarGraph", out cppControl) == 0)
				throw new InvalidOperationException("Could not create C++ SI bar graph control");
			
			InitializeInput();
		}

		public CppSIBarGraph(CppControl parent) : base(parent) 
		{
			if (CppExternal.CppCreateControl(hWndParent, "BasicEnvCppSIBarGraph", out cppControl) == 0)
				throw new InvalidOperationException("Could not create C++ SI bar graph control");
			
			InitializeInput();
		}

		/// <summary>
		/// YMin and YMax read and write the native bounds directly with no local copy, so every get
		/// is a native call. Nothing here keeps YMin below YMax.
		/// </summary>
		public short YMin
		{
			set
			{
				if (CppExternal.CppSetYMin(cppControl, value) == 0)
					throw new InvalidOperationException("Could set YMin to C++ SI bar graph control");
			}
			get
			{
				short retValue;
				if (CppExternal.CppGetYMin(cppControl, out retValue) == 0)
					throw new InvalidOperationException("Could get YMin of C++ SI bar graph control");

				return retValue;
			}
		}

		public short YMax
		{
			set
			{
				if (CppExternal.CppSetYMax(cppControl, value) == 0)
					throw new InvalidOperationException("Could set YMax to C++ SI bar graph control");
			}
			get
			{
				short retValue;
				if (CppExternal.CppGetYMax(cppControl, out retValue) == 0)
					throw new InvalidOperationException("Could get YMax of C++ SI bar graph control");

				return retValue;
			}
		}

		/// <summary>
		/// Sends one short value together with a bool direction flag in a single native call.
		/// </summary>
		public void ValueSI(short value, bool direction)
		{
			if (CppExternal.CppSetValueSI(cppControl, value, direction) == 0)
				throw new InvalidOperationException("Could not set graph of C++ CppSpectrum control");
		}

		public override void SetGraphColors(Color[] colors)
		{
			// Colors are applied by index through SetGraphColor below, which strips alpha with the
			// 0xffffff mask. An empty array changes nothing.
			for (int i = 0; i < colors.Length; i++)
			{
				SetGraphColor(i, colors[i]);
			}
		}

		public void SetGraphColor(int graph, Color color)
		{
			if (CppExternal.CppSetGraphColor(cppControl, graph, color.ToArgb() & 0xffffff) == 0)
				throw new InvalidOperationException("Could not set graph color of C++ SI Bar Graph control");
		}
	}
}
