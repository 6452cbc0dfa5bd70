/*
 * Wraps a native bar graph control so it can be used from managed code. Each constructor creates
 * the native control under hWndParent and stores its handle in cppControl, which every property
 * and method then passes to a CppExternal call. A zero result from any native call becomes an
 * InvalidOperationException, so callers never get a silent failure. The handle must exist before
 * InitializeInput runs, which is why both constructors create it first.
 */
using System;
using System.Windows.Forms;

namespace PRIROLOR.BasicEnv.Presentation
{
    public class CppEnhancedBarGraph : CppControl
    {
        /// <summary>
        /// hWndParent is read after base(parent) has run, so it holds whatever the base constructor
        /// stored for this form.
        /// </summary>
        public CppEnhancedBarGraph(Form parent)
            : base(parent) {
                // The string selects the native control class to create, and the out argument
                // fills cppControl. A zero result stops construction before InitializeInput is
                // reached.
                if (CppExternal.CppCreateControl(hWndParent, "BasicEnvCppEnhancedBarGraph", out cppControl) == 0) {
                    throw new InvalidOperationException("Could not create C++ Enhanced bar graph control");
                }
                // Runs only once a valid handle is in cppControl, so any input setup it performs
                // can use the native control.
                InitializeInput();
        }

        /// <summary>
        /// Same creation sequence as the Form constructor, but nests the graph inside another
        /// CppControl's window.
        /// </summary>
        public CppEnhancedBarGraph(CppControl parent)
            : base(parent)
        {
            if (CppExternal.CppCreateControl(hWndParent, "BasicEnvCppEnhancedBarGraph", out cppControl) == 0)
            {
                throw new InvalidOperationException("Could not create C++ Enhanced bar graph control");
            }
            InitializeInput();
        }

        /// <summary>
        /// Nothing is cached on the managed side: every get and set crosses into native code, so
        /// reading Value in a loop costs a native call each time.
        /// </summary>
        public short Value {
            get {
                short value;
                if (CppExternal.CppGetValue(cppControl, out value) == 0) {
                    throw new InvalidOperationException("Could get value of C++ Enhanced bar graph control");
                }
                return value;
            }
            set {
                if (CppExternal.CppSetValue(cppControl, value) == 0) {
                    throw new InvalidOperationException("Could set value to C++ Enhanced bar graph control");
                }
            }
        }

        /// <summary>
        /// Uses separate native entry points from Value, so the short and double forms are read and
        /// written through different calls.
        /// </summary>
        public double ValueDouble
        {
            get
            {
                double value;
                if (CppExternal.CppGetValueDouble(cppControl, out value) == 0)
                {
                    throw new InvalidOperationException("Could get value of C++ bar graph control");
                }
                return value;
            }
            set
            {
                if (CppExternal.CppSetValueDouble(cppControl, value) == 0)
                {
                    throw new InvalidOperationException("Could set value to C++ bar graph control");
                }
            }
        }

        /// <summary>
        /// Like the other double properties, the value goes to native code unchanged, and failure
        /// is reported only through the zero result.
        /// </summary>
        public double MaxDeltaSumValue {
            get {
                double value;
                if (CppExternal.CppGetMaxDeltaSumValue(cppControl, out value) == 0) {
                    throw new InvalidOperationException("Could get value of C++ Enhanced bar graph control");
                }
                return value;
            }
            set {
                if (CppExternal.CppSetMaxDeltaSumValue(cppControl, value) == 0) {
                    throw new InvalidOperationException("Could set value to C++ Enhanced bar graph control");
                }
            }
        }

        /// <summary>
        /// No ordering between UpperLimitValue and LowerLimitValue is checked here, so setting a
        /// lower limit above the upper one reaches the native side as is.
        /// </summary>
        public double UpperLimitValue {
            get {
                double value;
                if (CppExternal.CppGetUpperLimitValue(cppControl, out value) == 0) {
                    throw new InvalidOperationException("Could get value of C++ Enhanced bar graph control");
                }
                return value;
            }
            set {
                if (CppExternal.CppSetUpperLimitValue(cppControl, value) == 0) {
                    throw new InvalidOperationException("Could set value to C++ Enhanced bar graph control");
                }
            }
        }

        public double LowerLimitValue {
            get {
                double value;
                if (CppExternal.CppGetLowerLimitValue(cppControl, out value) == 0) {
                    throw new InvalidOperationException("Could get value of C++ Enhanced bar graph control");
                }
                return value;
            }
            set {
                if (CppExternal.CppSetLowerLimitValue(cppControl, value) == 0) {
                    throw new InvalidOperationException("Could set value to C++ Enhanced bar graph control");
                }
            }
        }

        /// <summary>
        /// The Set methods are write-only with no matching getters, so the managed side cannot read
        /// these settings back.
        /// </summary>
        public void SetTotalNumOfBlocks(int numOfBlocks) {
            if (CppExternal.CppSetTotalNumOfBlocks(cppControl, numOfBlocks) == 0) {
                throw new InvalidOperationException("Could set Total Number Of Blocks to C++ Enhanced bar graph control");
            }
        }

        public void SetBlockSpacing(short spacing) {
            if (CppExternal.CppSetBlockSpacing(cppControl, spacing) == 0) {
                throw new InvalidOperationException("Could set Block Spacing to C++ Enhanced bar graph control");
            }
        }

        /// <summary>
        /// Takes a short, while SetTickSpacingDouble below sends a double through its own native
        /// call.
        /// </summary>
        public void SetTickSpacing(short tickSpacing) {
            if (CppExternal.CppSetTickSpacing(cppControl, tickSpacing) == 0) {
                throw new InvalidOperationException("Could set tickSpacing to C++ Enhanced bar graph control");
            }
        }

        public void SetBarGraphRange(int range) {
            if (CppExternal.CppSetBarGraphRange(cppControl, range) == 0) {
                throw new InvalidOperationException("Could set bar graph range to C++ Enhanced bar graph control");
            }
        }

        public void SetTickSpacingDouble(double tickSpacing)
        {
            if (CppExternal.CppSetTickSpacingDouble(cppControl, tickSpacing) == 0)
            {
                throw new InvalidOperationException("Could set tickSpacing to C++ bar graph control");
            }
        }

        /// <summary>
        /// Double counterpart of SetBarGraphRange, sent through a separate native entry point.
        /// </summary>
        public void SetBarGraphRangeDouble(double range)
        {
            if (CppExternal.CppSetBarGraphRangeDouble(cppControl, range) == 0)
            {
                throw new InvalidOperationException("Could set bar graph range to C++ bar graph control");
            }
        }
    }
}
