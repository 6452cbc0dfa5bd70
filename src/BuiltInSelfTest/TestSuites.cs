namespace PRIROLOR.BasicEnv.Tools {
    #region TestSuites

    /// <summary>
    /// The public way to the test suites of this library. Each get builds a new suite, so each
    /// caller keeps its own Enabled choices.
    /// </summary>
    public sealed class TestSuites {
        private TestSuites() {
        }

        public static ITestSuite UnattendedTests {
            get { return new UnattendedTests(); }
        }

        public static ITestSuite ManualTests {
            get { return new ManualTests(); }
        }
    } //TestSuites

    #endregion
}
