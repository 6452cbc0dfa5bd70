namespace PRIROLOR.BasicEnv.Tools {
    #region TestCase

    /// <summary>
    /// The entry a TestSuite holds for each test: it runs the wrapped ITestCaseImpl and carries
    /// the Enabled flag, which starts true.
    /// </summary>
    internal sealed class TestCase : ITestCase {
        private ITestCaseImpl impl;
        private bool enabled = true;

        public TestCase(ITestCaseImpl impl) {
            this.impl = impl;
        }

        public void Run(ITestReport testReport, AbortCallback abortCallback) {
            impl.Run(testReport, abortCallback);
        }

        public string Name {
            get { return impl.Name; }
        }

        public bool Enabled {
            get { return enabled; }
            set { enabled = value; }
        }
    } //TestCase

    #endregion
}
