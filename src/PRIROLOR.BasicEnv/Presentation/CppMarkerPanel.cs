/*
 * Wraps a native marker panel created under the class name BasicEnvCppMarkerPanel. Markers are
 * positions handed straight to the native side, and each method throws InvalidOperationException
 * when its native call returns 0.
 */
using System;

namespace PRIROLOR.BasicEnv.Presentation
{
    public class CppMarkerPanel : CppControl
    {
        public CppMarkerPanel(System.Windows.Forms.Form parent) : base(parent)
        {
            if (CppExternal.CppCreateControl(hWndParent, "BasicEnvCppMarkerPanel", out cppControl) == 0)
                throw new InvalidOperationException("CppMarker.InitializeInput: Creating C++ control (CppMarkerPanel) failed.");
            InitializeInput();
        }

        public CppMarkerPanel(CppControl parent) : base(parent)
        {
            if (CppExternal.CppCreateControl(hWndParent, "BasicEnvCppMarkerPanel", out cppControl) == 0)
                throw new InvalidOperationException("CppMarkerPanel.InitializeInput: Creating C++ control (CppMarkerPanel) failed.");
            InitializeInput();
        }

        public void ResetMarkers()
        {
            // Null arrays with a count of 0 empty the marker list.
            if (CppExternal.CppSetValues(cppControl, null, null, null, 0) == 0)
                throw new InvalidOperationException("CppMarker: Could not set the values of a C++ marker");
        }

        public void SetMarkers(int[] newLeft, int[] newRight)
        {
            // The count comes from newLeft alone, so newRight is expected to hold as many entries;
            // a null newLeft throws NullReferenceException before the native call.
            if (CppExternal.CppSetValues(cppControl, newLeft, newRight, null,newLeft.Length) == 0)
                throw new InvalidOperationException("CppMarker.SetMarkers: C++ operation failed.");
        }

        public void NewMarker(int x1, int x2)
        {
            // Adds one marker given by the pair x1, x2.
            if (CppExternal.CppNewMarker(cppControl, x1, x2, 0) == 0)
               throw new InvalidOperationException("CppMarker.NewMarker: C++ operation failed.");
        }

        public void DeleteMarker(int x)
        {
            if (CppExternal.CppIncreaseMarker(cppControl, x) == 0)
               throw new InvalidOperationException("CppMarker.DeleteMarker: C++ operation failed.");
        }

        /// <summary>
        /// Passes the single position to the native control.
        /// </summary>
        public void IncreaseMarker(int x2)
        {
            if (CppExternal.CppIncreaseMarker(cppControl, x2) == 0)
               throw new InvalidOperationException("CppMarker.IncreaseMarker: C++ operation failed.");
        }
    }
}
