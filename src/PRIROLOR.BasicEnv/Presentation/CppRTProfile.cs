/*
 * Wraps the native real-time profile control created under the class name BasicEnvCppRTProfile.
 * The constructors create the native control under hWndParent and then call InitializeInput. Each
 * member forwards one CppExternal call with cppControl and throws InvalidOperationException when
 * it returns zero. Unlike the plain profile wrapper, point values here are addressed to a numbered
 * graph and each graph can carry regression figures.
 */
namespace PRIROLOR.BasicEnv.Presentation
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	public class CppRTProfile : CppControl
	{
		public CppRTProfile(Form parent) : base(parent) 
		{
			if (CppExternal.CppCreateControl(hWndParent, "BasicEnvCppRTProfile", out cppControl) == 0)
				throw new InvalidOperationException("Could not create C++ RTprofile control");
			
			InitializeInput();
		}

		public CppRTProfile(CppControl parent) : base(parent) 
		{
			if (CppExternal.CppCreateControl(hWndParent, "BasicEnvCppRTProfile", out cppControl) == 0)
				throw new InvalidOperationException("Could not create C++ RTprofile control");
			
			InitializeInput();
		}

		/// <summary>
		/// nr selects which graph receives the point arrays, sent through CppSetValues2 rather than
		/// CppSetValues. The length is not checked against the arrays here.
		/// </summary>
		public void SetValues(int nr, int[] xPositions, int[] yPositions, int[] overload, int length)
		{
			if (CppExternal.CppSetValues2(cppControl, nr, xPositions, yPositions, overload, length) == 0)
				throw new InvalidOperationException("Could not set values of C++ RTprofile control");
		}

		public void ResetGraph (int graphNo)
		{
			if (CppExternal.CppResetGraph(cppControl, graphNo)
				== 0) {
				throw new InvalidOperationException("Could not reset values of C++ profile control");
			}
		}


		/// <summary>
		/// Correlation and curvature arrive as ready-made strings, so formatting them is the
		/// caller's job. The four bounds are shorts, which limits them to -32768..32767.
		/// </summary>
		public void SetRegressionValues(int graphNo, string RTCorrelation, short RTXStart, short RTXStop, short RTYStart, short RTYStop, string RTCurvature)
		{
			if (CppExternal.CppSetRegressionValues(cppControl, graphNo, RTCorrelation, RTXStart, RTXStop, RTYStart, RTYStop, RTCurvature) == 0)
				throw new InvalidOperationException("Could not set regression values of C++ RTprofile control");
		}

		/// <summary>
		/// This sends replacement correlation and curvature strings for one graph but no bounds.
		/// </summary>
		public void ResetRegressionValues(int graphNo, string RTCorrelation, string RTCurvature)
		{
			if (CppExternal.CppResetRegressionValues(cppControl, graphNo, RTCorrelation, RTCurvature) == 0)
				throw new InvalidOperationException("Could not Reset regression values of C++ RTprofile control");
		}
		
		public int Points
		{
			get
			{
				int retValue;
				if (CppExternal.CppGetPoints(cppControl, out retValue) == 0)
					throw new InvalidOperationException("Could not get points of C++ profile control");

				return retValue;
			}
		}

		public void SetGraphColor(int graph, Color color)
		{
			// Masking with 0xffffff drops the alpha byte, so only RGB reaches the native side.
			if (CppExternal.CppSetGraphColor(cppControl, graph, color.ToArgb() & 0xffffff) == 0)
				throw new InvalidOperationException("Could not set graph color of C++ RTprofile control");
		}

		public override void SetGraphColors(Color[] colors)
		{
			// The graph number equals the array index, and an empty array sets nothing.
			for (int i = 0; i < colors.Length; i++)
			{
				SetGraphColor(i, colors[i]);
			}
		}

		public void NewMarker(int x1, int x2, int y)
		{
			if (CppExternal.CppNewMarker(cppControl, x1,x2,y)==0)
				throw new InvalidOperationException("CppProfile.NewMarker: C++ operation failed.");
		}

		public void IncreaseMarker(int x2)
		{
			if (CppExternal.CppIncreaseMarker(cppControl, x2)==0)
				throw new InvalidOperationException("CppProfile.IncreaseMarker: C++ operation failed.");
		}

		
		/// <summary>
		/// Clicks do nothing on this control.
		/// </summary>
		public override void PerformClick () {}

		
		public void ReDraw()
		{
			if (CppExternal.CppRedraw(cppControl) == 0)
				throw new InvalidOperationException("Could not redraw C++ RTprofile control");
		}

		public short BarValue
		{
			get
			{
				short retValue;
				if (CppExternal.CppGetValue(cppControl, out retValue) == 0)
					throw new InvalidOperationException("Could not get value of C++ profile control");

				return retValue;
			}
			set
			{
				if (CppExternal.CppSetValue(cppControl, value) == 0)
					throw new InvalidOperationException("Could not set value of C++ profile control");
			}
		}

	}
}
