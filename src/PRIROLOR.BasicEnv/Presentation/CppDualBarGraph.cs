/*
 * Wraps a native dual bar graph control: the constructors create it under the parent window, the
 * two channel properties read and write 16-bit values for channels 0 and 1, and the tick spacing
 * and range setters pass their values through. Any native call returning 0 is raised as
 * InvalidOperationException, so a failed read never returns a value.
 */
using System;


namespace PRIROLOR.BasicEnv.Presentation
{
	public class CppDualBarGraph : CppControl
	{
		public CppDualBarGraph(System.Windows.Forms.Form parent)
			: base(parent)
		{
			if (CppExternal.CppCreateControl(hWndParent, "BasicEnvCppDualBarGraph", out cppControl) == 0)
			{
				throw new System.InvalidOperationException("Could not create C++ dual bar graph control");
			}
			InitializeInput();
		}

		public CppDualBarGraph(CppControl parent) 
			: base(parent)
		{
			if (CppExternal.CppCreateControl(hWndParent, "BasicEnvCppDualBarGraph", out cppControl) == 0)
			{
				throw new System.InvalidOperationException("Could not create C++ dual bar graph control");
			}
			InitializeInput();
		}

		/// <summary>
		/// Channel index 0 on the native control; Ch2Value uses index 1.
		/// </summary>
		public Int16 Ch1Value
		{
			get
			{
				Int16 value;	

				if (CppExternal.CppGetChannelValue(cppControl, 0, out value) == 0)
				{
					throw new System.InvalidOperationException("Could get value of C++ dual bar graph control");
				}

				return value;
			}
			set
			{
				if (CppExternal.CppSetChannelValue(cppControl, 0, value) == 0)
				{
					throw new System.InvalidOperationException("Could set value to C++ dual bar graph control");
				}
			}
		}

		public Int16 Ch2Value
		{
			get
			{
				Int16 value;	

				if (CppExternal.CppGetChannelValue(cppControl, 1, out value) == 0)
				{
					throw new System.InvalidOperationException("Could get value of C++ dual bar graph control");
				}

				return value;
			}
			set
			{
				if (CppExternal.CppSetChannelValue(cppControl, 1, value) == 0)
				{
					throw new System.InvalidOperationException("Could set value to C++ dual bar graph control");
				}
			}
		}

		public void SetTickSpacing(Int16 tickSpacing)
		{
			if (CppExternal.CppSetTickSpacing(cppControl, tickSpacing) == 0)
			{
				throw new System.InvalidOperationException("Could set tickSpacing to C++ bar graph control");
			}
		}

		public void SetBarGraphRange(int range)
		{
			if (CppExternal.CppSetBarGraphRange(cppControl, range) == 0)
			{
				throw new System.InvalidOperationException("Could set bar graph range to C++ bar graph control");
			}
		}
	}
}
