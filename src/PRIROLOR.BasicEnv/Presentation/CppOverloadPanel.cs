/*
 * Wraps a native "BasicEnvCppOverloadPanel" control. Either constructor creates the control before
 * InitializeInput runs. The methods forward an image ID, value arrays and a mark position to
 * CppExternal, and each throws InvalidOperationException when the native call returns 0.
 */
namespace PRIROLOR.BasicEnv.Presentation {
	using System;
	using System.Windows.Forms;
	
	public class CppOverloadPanel : CppControl {
		public CppOverloadPanel(Form parent) : base(parent) {
			if (CppExternal.CppCreateControl(hWndParent, "BasicEnvCppOverloadPanel", out cppControl) == 0)
				throw new InvalidOperationException( "CppOverloadPanel.InitializeInput: Creating C++ control (CppOverloadPanel) failed." );
			InitializeInput();
		}
		public CppOverloadPanel(CppControl parent) : base(parent) { 
			if (CppExternal.CppCreateControl(hWndParent, "BasicEnvCppOverloadPanel", out cppControl) == 0)
				throw new InvalidOperationException( "CppOverloadPanel.InitializeInput: Creating C++ control (CppOverloadPanel) failed." );
			InitializeInput();
		} 

		public void SetOverloadImage(string imageID) {
			if (CppExternal.CppSetOverloadImage(this.cppControl, imageID) == 0)
				throw new InvalidOperationException("CppOverloadPanel.SetOverloadImage: C++ operation failed.");
		}

		/// <summary>
		/// length goes to the native call separately from the arrays; it is not taken from them.
		/// The second array argument is always null here.
		/// </summary>
		public void SetOverload(int[] xPositions, int[] overload, int length)  {
			if (CppExternal.CppSetValues(this.cppControl, xPositions, null, overload, length)==0)
				throw new InvalidOperationException("CppOverloadPanel.CppSetOverload: C++ operation failed.");
		}

		public void SetMark(int x) {
			if( CppExternal.CppSetMark(this.cppControl, x) == 0 )
				throw new InvalidOperationException("CppOverloadPanel.SetMark: C++ operation failed.");
		}
	}
}
