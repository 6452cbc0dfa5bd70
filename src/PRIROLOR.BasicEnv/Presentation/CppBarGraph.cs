/*
 * Wraps a native bar graph control of class BasicEnvCppBarGraph and exposes its single short
 * value, reading and writing it straight through CppExternal with no managed cache.
 */
using System;
using System.Windows.Forms;

namespace PRIROLOR.BasicEnv.Presentation
{
	public class CppBarGraph : CppControl
	{
		/// <summary>
		/// The two constructors differ only in the parent type they hand to the base class.
		/// </summary>
		public CppBarGraph(Form parent) : base(parent)
		{
			// Create graph
			if (CppExternal.CppCreateControl(this.hWndParent, "BasicEnvCppBarGraph", out this.cppControl) == 0)
				throw new InvalidOperationException("Could not create C++ bar graph control");

			InitializeInput();
		}

		public CppBarGraph(CppControl parent) : base(parent)
		{
			// Create graph
			if (CppExternal.CppCreateControl(hWndParent, "BasicEnvCppBarGraph", out this.cppControl) == 0)
				throw new InvalidOperationException("Could not create C++ bar graph control");

			InitializeInput();
		}

		public short Value
		{
			// Each read queries the native control; a zero return throws instead of returning a
			// default.
			get
			{
				short value;
				if (CppExternal.CppGetValue(this.cppControl, out value) == 0)
					throw new InvalidOperationException("Could get value of C++ bar graph control");

				return value;
			}
			set
			{
				if (CppExternal.CppSetValue(this.cppControl, value) == 0)
					throw new InvalidOperationException("Could set value to C++ bar graph control");
			}
		}
	}
}
