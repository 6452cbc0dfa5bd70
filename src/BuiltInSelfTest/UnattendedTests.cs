/*
 * Builds the unattended suite from five test cases in a fixed order, then disables four of them by
 * name, leaving FrontendTest as the only case not switched off here. Each lookup string must match
 * that test's Name exactly.
 */
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Tools {
    #region UnattendedTests

    internal sealed class UnattendedTests : TestSuite {
        public UnattendedTests() {
            Add(new PowerSuppliesTest());
            Add(new PowerOnOffTest());
            Add(new I2CTest());
            Add(new FrontendTest());
            Add(new FrontendExternalTest());
            this["FrontendExternalTest"].Enabled = false;
            this["Power supplies"].Enabled = false;
            this["Frontend power on/off"].Enabled = false;
            this["I2C Test"].Enabled = false;
        }
        
        public override string Name {
            get { return "Unattended tests"; }
        }

    }

    #endregion
 
}
